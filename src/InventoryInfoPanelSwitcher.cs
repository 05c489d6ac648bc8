/*
 * Chooses which inventory detail panels are visible for the selected tab. SwitchTab turns the tab
 * into card-panel and avatar-panel flags, and ShowHideObjects applies them and also closes the
 * wearable equip popup.
 */
using UnityEngine;

public class InventoryInfoPanelSwitcher : MonoBehaviour
{
	public GameObject cardRelated;
	public GameObject avatarRelated;
	public GameObject colorChooser;

	public GameObject wearableEquipPopup;

	internal void ShowHideObjects(bool showCardRelated, bool showAvatarRelated)
	{
		cardRelated.SetActive(showCardRelated);
		avatarRelated.SetActive(showAvatarRelated);

		wearableEquipPopup.SetActive(false);
	}

	public void SwitchTab(BaseInventory.InventoryTab tab)
	{
		// Cards, and any tab not listed, show the card panel; Pets hides the color chooser, while
		// Wearables leaves its state as it was.
		bool showCard = true;
		bool showAvatar = false;

		switch (tab)
		{
			case BaseInventory.InventoryTab.Cards:
			default:
				{
					showCard = true;
					showAvatar = false;
					colorChooser.SetActive(false);
					break;
				}
			case BaseInventory.InventoryTab.Wearables:
				{
					showCard = false;
					showAvatar = true;
					break;
				}
			case BaseInventory.InventoryTab.Pets:
				{
					showCard = false;
					showAvatar = true;
					colorChooser.SetActive(false);
					break;
				}
		}

		ShowHideObjects(showCard, showAvatar);
	}
}
