/*
 * Handles the shop choice dialog. OpenShop reads the ShopButton on the clicked object, passes its
 * inventory prefab to ShopScreen, advances that shop's progress, then saves and zooms into the
 * shop scene from the avatar's position. CancelShop instead adds the card with SHOP_CARD_ID to the
 * player profile and returns input to the map.
 */
using QuateVia.treasure;
using UnityEngine;

namespace QuateVia.adventuremap
{
	public class ChooseShopDialog : MonoBehaviour
	{
		public const int SHOP_CARD_ID = 371354957;
		
		public void OpenShop (GameObject shopButton)
		{
		  if (AdventureMapLevelSelector.HasInstance) {
			global::ShopButton button = shopButton.GetComponent<global::ShopButton>();
			if (button == null) {
			  Debug.LogError($"No ShopButton-component on {shopButton}");
			  return;
			}
			// Assigned before the null check, so a missing prefab also clears
			// ShopScreen.shopInventory.
			global::ShopScreen.shopInventory = button.shopInventoryPrefab;
			if (button.shopInventoryPrefab == null) {
			  Debug.LogWarning($"Shop inventory not set for {shopButton}", shopButton);
			  return;
			}
			string inventoryName = button.shopInventoryPrefab.name;
			global::ShopInventory.AdvanceShopProgress(inventoryName);
			AdventureMapLevelSelector.Instance.SaveAndChangeScene(
				global::SceneName.ShopScreen, allowCancel: false, zoomTransition: true, zoomTarget: AvatarNavigator.Instance.transform.position);
		}
		// The early returns above skip this, so the dialog stays open when the button or its
		// inventory is missing.
		gameObject.SetActive(false);
	}

		public void CancelShop()
		{
			var card = QuateVia.game.CardsMap.Instance.GetCard(SHOP_CARD_ID);
			TreasureCard.AddCardToPlayerProfile(card, false);
			gameObject.SetActive(false);
			AdventureMapLevelSelector.Instance.EnableInputs = true;
		}
  
  }
}
