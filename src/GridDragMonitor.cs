/*
 * Forwards mouse click, down and up events received on this object to a GridDragUpdater.
 */
using UnityEngine;
using QuateVia.game;

public class GridDragMonitor : MonoBehaviour
{
	public GridDragUpdater dragUpdater;

	void Awake()
	{
		gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClicked);
		gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
		gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
	}

	void Start()
	{
		if (dragUpdater == null)
		{
			// When none is assigned, it searches under the root transform in Start; if nothing is
			// found, the handlers below do nothing.
			dragUpdater = transform.root.GetComponentInChildren<GridDragUpdater>();
		}
	}

	void HandleMouseClicked(MouseClickedEvent e)
	{
		if (dragUpdater != null)
		{
			dragUpdater.HandleMouseClicked(e);
		}
	}

	void HandleMouseUp(MouseUpEvent e)
	{
		if (dragUpdater != null)
		{
			dragUpdater.HandleMouseUp(e);
		}
	}

	void HandleMouseDown(MouseDownEvent e)
	{
		if (dragUpdater != null)
		{
			dragUpdater.HandleMouseDown(e);
		}
	}
}
