using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;
using QuateVia.player;

namespace QuateVia.avatar.items {
	/// <summary>
	/// A card that dresses the player's avatar in its items. Using it puts the items on, taking off
	/// what the player wears in the same slots, or takes them off when all of them are already on.
	/// The worn item IDs are kept in the player's avatar settings; an active player avatar shows the
	/// change at once.
	/// </summary>
	public class WearableItemCard : BaseCardBehaviour
	{
		public List<WearableItem> itemDefinitions = new List<WearableItem>();

		/// <summary>
		/// True when the last Use put the items on, false when it took them off.
		/// </summary>
		public bool WasEquippedOnUse { get; private set; }

		public override bool CanUse() {
			return PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.avatarSettings != null;
		}

		public override bool Use() {
			if (!CanUse())
				return false;

			PlayerAvatarSettings settings = PlayerHandler.CurrentPlayer.avatarSettings;
			GameObject avatarObject = PlayerAvatar.FindActivePlayerAvatar();
			PlayerAvatar avatar = avatarObject != null ? avatarObject.GetComponent<PlayerAvatar>() : null;

			WasEquippedOnUse = !HasItemsEquipped(settings);
			if (WasEquippedOnUse) {
				// Items worn in the slots that this card's items use come off first (the list is
				// null while the player has never worn an item).
				foreach (int itemID in new List<int>(settings.GetEquippedItems() ?? new List<int>())) {
					GameObject wornPrefab = WearableItems.CheckIDExists(itemID) ? WearableItems.Instance.GetPrefab(itemID) : null;
					WearableItem worn = wornPrefab != null ? wornPrefab.GetComponent<WearableItem>() : null;
					if (worn != null && UsesSlots(worn.UsedSlots))
						settings.UnEquipItem(itemID);
				}
				foreach (WearableItem item in itemDefinitions) {
					settings.EquipItem(item.prefabID);
					if (avatar != null)
						avatar.WearItem(item.gameObject, false);
				}
			} else {
				foreach (WearableItem item in itemDefinitions) {
					settings.UnEquipItem(item.prefabID);
					if (avatar != null)
						avatar.UnWearItem(item.slot, false);
				}
			}
			return true;
		}

		/// <summary>
		/// True only when the card has items and every one of them is worn.
		/// </summary>
		public bool HasItemsEquipped(PlayerAvatarSettings settings) {
			if (itemDefinitions.Count == 0)
				return false;
			foreach (WearableItem item in itemDefinitions) {
				if (!settings.IsEquipped(item.prefabID))
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when any of the card's items uses any of the given slots.
		/// </summary>
		public bool UsesSlots(AvatarSlot slots) {
			foreach (WearableItem item in itemDefinitions) {
				if ((item.UsedSlots & slots) != 0)
					return true;
			}
			return false;
		}

		public override CardPermanentType GetPermanentType() {
			return CardPermanentType.PERMANENT;
		}

		public override CardCategory GetCategory() {
			return CardCategory.WEARABLE;
		}
	}
}
