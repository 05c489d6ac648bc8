using System;
using UnityEngine;
using QuateVia.game;

/// <summary>
/// Scrolls a grid sideways while the pointer is held down on it. GridDragMonitor forwards the
/// mouse events of the grid's objects here.
/// </summary>
public class GridDragUpdater : MonoBehaviour
{
	public Grid grid;

	/// <summary>
	/// Camera that renders the grid; the main camera when not set.
	/// </summary>
	public Camera dragCamera;

	public event Action<GridDragUpdater> TouchStartedListeners;

	private bool dragging;
	private Vector3 lastPointerPosition;

	public bool IsDragging
	{
		get { return dragging; }
	}

	public void HandleMouseDown(MouseDownEvent e)
	{
		dragging = true;
		lastPointerPosition = PointerWorldPosition();
		if (TouchStartedListeners != null)
		{
			TouchStartedListeners(this);
		}
	}

	public void HandleMouseUp(MouseUpEvent e)
	{
		dragging = false;
	}

	public void HandleMouseClicked(MouseClickedEvent e)
	{
		dragging = false;
	}

	void Update()
	{
		if (dragging && grid != null)
		{
			Vector3 pointerPosition = PointerWorldPosition();
			// Only the horizontal move scrolls the grid; the grid notifies its observers of the new
			// offset on its next update.
			grid.anchorOffset += new Vector3(pointerPosition.x - lastPointerPosition.x, 0f, 0f);
			lastPointerPosition = pointerPosition;
		}
	}

	private Vector3 PointerWorldPosition()
	{
		Camera cam = dragCamera != null ? dragCamera : Camera.main;
		return cam.ScreenToWorldPoint(Input.mousePosition);
	}
}
