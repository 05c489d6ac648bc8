/*
 * Detects a double click on a UI element. Each click is timed in unscaled real time, and a second
 * click within clickTime of the first fires doubleClickEvent and clears the count.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonDoubleClick : MonoBehaviour, IPointerClickHandler
{
    public float elapsedTime;
    private int clicks;
    public float clickTime = 0.5f;
    public DoubleClickEvent doubleClickEvent;

    [System.Serializable]
    public class DoubleClickEvent : UnityEvent { }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        var currentTime = Time.realtimeSinceStartup;

        // A click more than clickTime after the recorded first one starts a new sequence. For
        // example, clicks at 10.0 and 10.7 with a clickTime of 0.5 leave 10.7 as the new first
        // click.
        if (currentTime - this.elapsedTime > this.clickTime)
        {
            this.elapsedTime = 0;
            this.clicks = 0;
        }

        if (this.clicks <= 0)
        {
            this.elapsedTime = currentTime;
        }

        this.clicks++;

        if (this.clicks >= 2)
        {
            this.clicks = 0;
            this.elapsedTime = 0;
            this.doubleClickEvent.Invoke();
        }
    }
}
