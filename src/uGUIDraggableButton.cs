/*
 * A Button that can also be dragged: on drag start it records the pointer's offset from its
 * position, follows the pointer in the parent's local space, and fires drag-begin and drop events.
 * Clicks are ignored while a drag is active.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// Usage: Use this instead of the regular button class in order to enable the button to be draggable
public class uGUIDraggableButton : Button, IBeginDragHandler, IDragHandler, IEndDragHandler {
	
	public bool dragEnabled = true;
	/// <summary>
	/// True only between an accepted drag start and its end, and gates movement, the drop event and
	/// clicks.
	/// </summary>
	bool dragON = false;

	public RectTransform rectParent;
	Vector2 dragOffset;
	
	private UnityEvent _onDrop = new UnityEvent ();

	public UnityEvent OnDrop {
		get {
			return _onDrop;
		}
		set {
			_onDrop = value;
		}
	}

	private UnityEvent _onDragBegin = new UnityEvent ();

	public UnityEvent OnDragBegin {
		get {
			return _onDragBegin;
		}
		set {
			_onDragBegin = value;
		}
	}

	private RectTransform _transform ;
	private Camera mainCam;
	protected override void Start(){
		base.Start();
		_transform = GetComponent<RectTransform>();
		mainCam = Camera.main;
	}



	override public void OnPointerClick( PointerEventData eventData ) {
		if(dragON) return;
		base.OnPointerClick( eventData );
	}

	public void OnBeginDrag(PointerEventData eventData){
		if(dragEnabled && IsInteractable()){
			if(rectParent == null){
				rectParent = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
			}
			if(OnDragBegin != null){
				OnDragBegin.Invoke();
			}
			Vector2 curPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectParent, eventData.position, mainCam, out curPos);
			// Keeping this offset stops the button jumping under the pointer; grabbed 10 units
			// right of its position, it stays 10 units left of the pointer while dragged.
			dragOffset = curPos - (Vector2)_transform.localPosition;
			// Being the last sibling draws it above its siblings while dragged.
			_transform.SetAsLastSibling();
			dragON = true;
		}
	}
	
	public void OnDrag(PointerEventData eventData){
		if(dragON){
			Vector2 curPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectParent, eventData.position, mainCam, out curPos);
			_transform.localPosition = curPos - dragOffset;
		}
	}
	
	public void OnEndDrag(PointerEventData eventData){
		if(dragON){
			dragON = false;
			
			if(OnDrop != null){
				OnDrop.Invoke();
			}
		}
	}
}
