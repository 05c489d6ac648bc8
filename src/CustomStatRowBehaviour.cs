using QuateVia;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;

//Abstract base class for the rows shown on empty state and player stats behaviours for extending.
public abstract class CustomStatRowBehaviour : MonoBehaviour {
	[SerializeField] private TouchTooltipTrigger tooltip;

	public abstract void PopulateWithData(PlayerManagerExpandedElement.CustomStatRow statRow);

	/// <summary>
	/// Does nothing when no tooltip object is assigned; an empty tip hides the tooltip.
	/// </summary>
	public virtual void SetTooltip(string tip) {
		//If there is no tooltip object, do nothing
		if ( tooltip != null ) {
			if ( string.IsNullOrEmpty(tip) ) {
				//If the tip string is empty, disable tooltips
				tooltip.gameObject.SetActive(false);
			} else {
				//If the tip string has content, populate and enable tooltips
				tooltip.gameObject.SetActive(true);
				tooltip.tooltipText = tip;
			}
		}
	}
}
