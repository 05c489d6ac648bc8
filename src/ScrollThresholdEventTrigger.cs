/*
 * Fires onScrollOverThreshold whenever the ScrollRect's normalised position on the chosen axis
 * moves more than scrollThreshold from where it last fired. The listener is added on enable and
 * removed on disable. When mobileOnly is set, neither happens off mobile.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollThresholdEventTrigger : MonoBehaviour {

    [Tooltip("How much we need to scroll before invoking the event")]
	public float scrollThreshold;
	public bool horizontal;
    public bool mobileOnly;

    public UnityEvent onScrollOverThreshold = new UnityEvent();

	/// <summary>
	/// Starts at 0 and changes only when the event fires; with a threshold of 0.1, a move to 0.05
	/// does nothing, while 0.12 fires and sets the next trigger above 0.22 or below 0.02.
	/// </summary>
	private float prevScroll;
	private ScrollRect rect;

	// Use this for initialization
	void OnEnable () {
		rect = GetComponent<ScrollRect> ();
		if (rect != null) {
            if (QuateVia.Game.IsMobile || !mobileOnly)
            {
                rect.onValueChanged.AddListener(OnScroll);
            }
		}
	}

	void OnDisable () {
		if (rect != null) {
            if (QuateVia.Game.IsMobile || !mobileOnly)
            {
                rect.onValueChanged.RemoveListener(OnScroll);
                // rect is cleared only when a listener was actually removed.
                rect = null;
            }
		}
	}

	void OnScroll(Vector2 scrollPos){
		if (rect == null) {
			return;
		}
		float scroll = horizontal ? rect.horizontalNormalizedPosition : rect.verticalNormalizedPosition;
		float change = Mathf.Abs(scroll-prevScroll);
		if (change > scrollThreshold) {
			onScrollOverThreshold.Invoke ();
			prevScroll = scroll;
		}
	}
}
