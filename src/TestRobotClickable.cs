/*
 * Lets the test robot find and press a UI control under this object. IsClickable reports whether
 * an event dispatcher, button or color slider among its children is enabled, active and usable.
 * Click triggers the first one found, in that order, directly rather than through a pointer event.
 * Subclasses can override both.
 */
using UnityEngine.UI;
using UnityEngine;
using QuateVia;

/// <summary>
/// Some UI items need special treatment when clicked. This is a base class for those kind of items.
/// </summary>
public class TestRobotClickable : MonoBehaviour
{
    public float ClickProbability = 1f;

    public virtual bool IsClickable
    {
        get
        {
            var dispatcher = this.gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
            var button = this.gameObject.GetComponentInChildrenRecursive<Button>();
            var colorSlider = this.gameObject.GetComponentInChildrenRecursive<ColorSlider>();

            // Any one of the three controls being usable is enough.
            if ((dispatcher != null && dispatcher.enabled &&  dispatcher.gameObject.activeInHierarchy && dispatcher.IsClickable()) ||
                (button != null && button.enabled && button.gameObject.activeInHierarchy && button.IsInteractable()) ||
                (colorSlider != null && colorSlider.gameObject.activeInHierarchy && colorSlider.enabled))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public virtual bool Click()
    {
        // Click does not consult IsClickable; it takes the first dispatcher, button or slider
        // found, whatever its state.
        var dispatcher = this.gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
        if (dispatcher != null)
        {
            dispatcher.NotifyMouseClicked();
            return true;
        }
        var button = this.gameObject.GetComponentInChildrenRecursive<Button>();
        if (button != null)
        {
            button.onClick.Invoke();
            return true;
        }
        var colorSlider = this.gameObject.GetComponentInChildrenRecursive<ColorSlider>();
        if (colorSlider != null)
        {
            // A slider is clicked by picking a random position between 0 and 1.
            colorSlider.PickColor(RandRange.RandFloat(0f, 1f));
            return true;
        }
        return false;
    }
}
