/*
 * Shows the objects tied to the chosen inventory tab and hides the rest. SwitchTab maps a tab to
 * card or avatar visibility and hands it to ShowHideObjects.
 */
using UnityEngine;

public class InventoryInfoPanel : MonoBehaviour
{
	public GameObject[] cardRelated;

	public GameObject[] avatarRelated;

	public GameObject colorChooser;

	internal void ShowHideObjects(bool showCardRelated, bool showAvatarRelated)
	{
		// Unassigned or destroyed entries fail Unity's bool check and are skipped.
		foreach (var go in cardRelated)
			if (go)
				go.SetActive(showCardRelated);

		foreach (var go in avatarRelated)
			if (go)
				go.SetActive(showAvatarRelated);
	}

	public void SwitchTab(BaseInventory.InventoryTab tab)
	{
		bool cards = true, wearables = false;
		switch (tab)
		{
			case BaseInventory.InventoryTab.Cards:
			// Any tab other than Wearables is treated as Cards and also hides the color chooser.
			// Wearables leaves the chooser as it was.
			default:
				cards = true;
				wearables = false;
				colorChooser.SetActive(false);
				break;
			case BaseInventory.InventoryTab.Wearables:
				cards = false;
				wearables = true;
				break;
		}
		ShowHideObjects(cards, wearables);
	}
}
