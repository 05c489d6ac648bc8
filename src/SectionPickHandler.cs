/*
 * Passes the screen position of each pointer click on this object to the listeners of clickEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SectionPickHandler : MonoBehaviour, IPointerClickHandler
{
	/// <summary>
	/// Serializable so that the Inspector can show listeners and let you assign them.
	/// </summary>
	[System.Serializable] public class SectionPickEvent : UnityEvent<Vector2> {}

	public SectionPickEvent clickEvent = new SectionPickEvent();

	// Called with screen position of click
	public void OnPointerClick(PointerEventData eventData)
	{
		clickEvent.Invoke(eventData.position);
	}
}
