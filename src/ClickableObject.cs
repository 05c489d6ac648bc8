/*
 * Forwards mouse clicks on this object as an OnClick message to the event's sender. Disabled works
 * by toggling the object's EventDispatcher, with a local flag as the fallback.
 */
using QuateVia;
using QuateVia.game;
using UnityEngine;

[DisallowMultipleComponent]
public class ClickableObject : MonoBehaviour
{
	private bool disabled;

	public bool Disabled
	{
		get
		{
			EventDispatcher component = base.gameObject.GetComponent<EventDispatcher>();
			if (component != null)
			{
				return !component.enabled;
			}
			return disabled;
		}
		set
		{
			EventDispatcher component = base.gameObject.GetComponent<EventDispatcher>();
			if (component != null)
			{
				component.enabled = !value;
			}
			disabled = value;
		}
	}

	private void Start()
	{
		base.gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClick);
		EventDispatcher component = base.gameObject.GetComponent<EventDispatcher>();
		if (component != null)
		{
			// Applies the flag stored by the setter, so a Disabled value set before Start still
			// takes effect.
			component.enabled = !disabled;
		}
	}

	private static void HandleMouseClick(MouseEvent e)
	{
		e.sender.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}
