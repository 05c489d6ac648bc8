/*
 * Makes a UI button draggable on behalf of a HousePassCodeDialog, which holds the shared drag
 * state. A pointer press records where inside the rectangle it landed. Starting a drag claims the
 * dialog's DragObject state and pointer ID, and moves the highlight from any clicked object to
 * this one. Each drag event from that pointer passes the position and offset to the dialog's
 * impostor. Ending the drag returns the object through ObjectRemoved unless WasPlacedInRoom was
 * set meanwhile, then sets the dialog back to Idle. House must be assigned before any pointer
 * event arrives.
 */
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Holds component for a draggable object, functionality mostly handled in HousePassCodeDialog

[RequireComponent(typeof(Button))]
public class HouseDraggableObject : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    /// <summary>
    /// Read from the hierarchy, so reordering siblings changes this value.
    /// </summary>
    public int Index
    {
        get { return transform.GetSiblingIndex(); }
    }    

    public Image image;
    [SerializeField] private Image highlight;
    public TMP_Text text;    

    internal HousePassCodeDialog House { get; set; }    

    public bool Highlighted
    {
        get { return highlight.gameObject.activeSelf; }
        set
        {
            highlight.gameObject.SetActive(value);
        }
    }
    public bool WasPlacedInRoom { get; set; }

    private Vector2 dragOffset;

    private RectTransform rectParent;

    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>(); 
        Highlighted = false;
    }

	public void OnBeginDrag(PointerEventData eventData)
    {
        // Cleared first, even on the early returns, so releasing after a drag does not also fire
        // the button's click.
        eventData.eligibleForClick = false;

        // A second touch starting a drag is ignored, and the first drag keeps the shared state.
        if (House.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject)
        {
            // Already dragging (multi-touch)
            return;
        }

        // Object is not interactable
        if (!button.IsInteractable())
        {
            return;
        }

        House.DraggedObject = this;
        House.CurrentState = HousePassCodeDialog.HouseDialogState.DragObject;
        // Stored so OnDrag and OnEndDrag ignore events from any other pointer.
        House.DragPointerID = eventData.pointerId;
        Highlighted = true;
        // Reset on each drag start; only if something sets it true before the drag ends is the
        // object not returned.
        WasPlacedInRoom = false;

        // So second click does not remove highlight
        if (House.ClickedObject != null)
        {
            House.ClickedObject.Highlighted = false;
            House.ClickedObject = null;
        }

        if (rectParent == null)
        {
            rectParent = transform.parent as RectTransform;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Computed on press, so the offset is ready before OnBeginDrag and OnDrag use it.
        transform.AsRectTransform().MouseToPointInRectangle(House.GUICam, out dragOffset);
    }

	public void OnDrag(PointerEventData eventData)
    {
        HousePassCodeDialog.HouseDialogState state = House.CurrentState;

        if (state == HousePassCodeDialog.HouseDialogState.DragObject)
        {
            int pointerID = eventData.pointerId;

            if (House.DragPointerID == pointerID) 
            {
                House.UpdateDraggedImpostor(eventData.position, dragOffset);
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (House.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject)
        {
            int pointerID = eventData.pointerId;

            if (House.DragPointerID == pointerID)
            {
                // Fail-safe return if the object was not placed in a room
                if (!WasPlacedInRoom)
                {
                    House.ObjectRemoved(House.DraggedObjectImpostorPos, true);
                }

                House.DraggedObject = null;
                House.CurrentState = HousePassCodeDialog.HouseDialogState.Idle;
                Highlighted = false;
            }
        }
    }

    public void SetLetterText(string letter, Color letterColor)
    {
        if (text != null)
        {
            text.text = letter;
            text.color = letterColor;
        }
    }
}
