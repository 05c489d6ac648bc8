using QuateVia.levelselector.map;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class MapShopPawn : MapSpritePawn {
		public ShopInventory shopInventoryPrefab;

		/// <summary>
		/// Opens the shop screen with this pawn's inventory; with no inventory set it only logs an
		/// error and opens nothing.
		/// </summary>
		override public void Activate() {
			Debug.Log("Starting shop \"" + name + "\"");

			if (shopInventoryPrefab == null) {
				Debug.LogError("Unable to start shop \"" + name + "\" since shop inventory isn't set.");
			} else {
				Player player = PlayerHandler.CurrentPlayer;
				int levelsPlayedOverall = player.playedLevels.GetTimesPassed();
				// Defaults to -1 so a first visit, with zero levels passed, still counts as older
				// than the current total.
				int levelsAtWhenShopOpened = player.progress.GetSetting(ProgressID.levelsPlayedWhenVisitedShopScreen, -1);

				if (levelsAtWhenShopOpened < levelsPlayedOverall) {
					// Remember current levels played count for the shop
					// so that the map will know to hide the pawn
					// until player plays a game again.
					player.progress.SetSetting(ProgressID.levelsPlayedWhenVisitedShopScreen, levelsPlayedOverall, DataChangeImportance.Normal);
				}
				// The inventory is handed over through a static field, so it must be set before
				// the module is activated.
				ShopScreen.shopInventory = shopInventoryPrefab;
				Game.Instance.ActivateModule(SceneName.ShopScreen);
			}
		}
	}
}
