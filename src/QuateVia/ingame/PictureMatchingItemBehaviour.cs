/*
 * Colours a selected picture-matching item green if its item is a target and red if it is not.
 * Clicking an item switches off the item grid layout.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ingame;
using QuateVia.game;

namespace QuateVia.ingame
{
	public class PictureMatchingItemBehaviour : BaseItemBehaviour
	{
		[SerializeField] private GridLayoutGroup itemGrid;
		[SerializeField] private Color correctColor = Color.green;
		[SerializeField] private Color wrongColor = Color.red;

		internal override void ItemClicked(BaseEvent e)
		{
			base.ItemClicked(e);
			// Disable scale for better looks as we in addition color it:
			itemGrid.enabled = false;
		}

		protected override void MarkSelectedItem(BaseTrialObject trialObject)
		{
			// Objects without an Item are left uncoloured.
			if (trialObject != null && trialObject.Item != null)
			{
				Image image = trialObject.GetComponent<Image>();
				image.color = (trialObject.Item.isTarget) ? correctColor : wrongColor;
			}
		}
	}
}
