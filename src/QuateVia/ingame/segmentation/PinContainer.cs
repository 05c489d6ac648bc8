using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace QuateVia.ingame.segmentation
{
	public class PinContainer : Selectable, IBeginDragHandler, IDragHandler
	{
		public Pin pinPrefab;
		Pin draggedPin;
		
		public SegmentationTask segmentationModule;
		
		public ParticleSystem particles;
		
		void Update() {
			
			// The particles show only while the container accepts input.
			particles.gameObject.SetActive(IsInteractable());
			
		}
		
		public void OnBeginDrag (PointerEventData eventData)
		{
			if (!IsInteractable()) return;
			
			// Each drag on an interactable container spawns a new pin under the container's parent.
			draggedPin = Instantiate(pinPrefab);
			draggedPin.transform.SetParent(transform.parent, false);
			
			draggedPin.segmentationModule = segmentationModule;
			
			draggedPin.containerPosition = transform.position;
			
			EventSystem.current.SetSelectedGameObject(draggedPin.gameObject);
			
			// Hand control of pin dragging over to pin itself. Pin needs to implement OnDragX handlers for this to work.
			eventData.selectedObject = draggedPin.gameObject;
			// Redirecting pointerDrag makes the EventSystem send the rest of this drag to the pin
			// instead of the container.
			eventData.pointerDrag = draggedPin.gameObject;
			
			eventData.Use();
		}
		
		/// <summary>
		/// Left empty. Unity only begins a drag on objects that implement IDragHandler.
		/// </summary>
		public void OnDrag (PointerEventData eventData)
		{
		}
		
	}
}
