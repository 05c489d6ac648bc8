/*
 * Raises onLongPress once per press when a pointer stays down on this element for longer than
 * durationThreshold seconds, checked every frame in Update. With cancelOnPointerClick, each new
 * press fires onCancel first. Leaving after a long press has fired also fires onCancel. When
 * mobileOnly is set, neither event fires unless Game.IsMobile.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class LongPressEventTrigger : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	public bool mobileOnly;

	bool isPointerDown = false;
	bool longPressTriggered = false;
	float timePressStarted;

	[Tooltip("How long must pointer be down on this object to trigger a long press")]
	public float durationThreshold = 1f;

	public UnityEvent onLongPress = new UnityEvent();
	public UnityEvent onCancel = new UnityEvent();

	public bool cancelOnPointerClick = true;
	public bool cancelOnPointerExit = true;

	private void Update()
	{
		if (isPointerDown && !longPressTriggered)
		{
			// The comparison is strict: with a threshold of 1, a press at time 5.0 fires on the
			// first frame after 6.0.
			if (Time.time - timePressStarted > durationThreshold)
			{
				longPressTriggered = true;
				if (Game.IsMobile || !mobileOnly)
				{
					onLongPress.Invoke();
				}
			}
		}
	}



	public void OnPointerDown(PointerEventData eventData)
	{
		if (cancelOnPointerClick)
		{
			Cancel();
		}

		timePressStarted = Time.time;
		isPointerDown = true;
		longPressTriggered = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		isPointerDown = false;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Exit only cancels a press whose long press has already fired; leaving earlier just stops
		// the timer.
		if (longPressTriggered && cancelOnPointerExit) //Cancel if pointer exits while updating
		{
			Cancel();
		}

		isPointerDown = false;

	}

	void Cancel()
	{
		if (Game.IsMobile || !mobileOnly)
		{
			onCancel.Invoke();
		}
		longPressTriggered = false;
	}

}
