/*
 * Passes pointer clicks on this UI object to an inspector event along with the click count, for
 * example 2 for a double click.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PointerClickEvent : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		if (this.onPointerClick != null)
		{
			this.onPointerClick.Invoke(eventData.clickCount);
		}
	}

	public PointerClickEvent.ClickEvent onPointerClick = new PointerClickEvent.ClickEvent();

	/// <summary>
	/// A concrete serializable subclass lets the inspector show the int-typed event.
	/// </summary>
	[Serializable]
	public class ClickEvent : UnityEvent<int>
	{
	}
}
