/*
 * Base UI component that shows one alert: subclasses fill it from the alert, and the icon setter
 * does nothing unless overridden.
 */
using UnityEngine;

namespace QuateVia.player.alerts
{
	public abstract class CustomAlertBehaviour : MonoBehaviour
	{
		[SerializeField]
		private TouchTooltipTrigger tooltip;

		public abstract void PopulateWithAlert(Alert alert);

		public virtual void SetIcon(Sprite icon, Color iconColor)
		{
		}

		public virtual void SetTooltip(string tip)
		{
			if (tooltip != null)
			{
				// Empty text hides the tooltip object instead of showing a blank tip.
				if (string.IsNullOrEmpty(tip))
				{
					tooltip.gameObject.SetActive(value: false);
					return;
				}
				tooltip.gameObject.SetActive(value: true);
				tooltip.tooltipText = tip;
			}
		}
	}
}
