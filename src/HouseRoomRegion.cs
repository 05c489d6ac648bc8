/*
 * A room slot in the house pass code dialog that takes an object either by drag and drop or by
 * clicking the object and then the slot, shows that object's sprite and text, and gives the object
 * up again when clicked or dragged away. It shares the parent dialog's state (CurrentState,
 * DraggedObject, ClickedObject, DragPointerID), which is looked up in Awake, and reports each
 * change back through ObjectPlaced, ObjectRemoved, UpdateCurrentState and RoomChanged. Placing an
 * object plays the room sound, and taking it out stops that sound.
 */
using QuateVia;
using QuateVia.ui.menus;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HouseRoomRegion : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
    IBeginDragHandler, IDragHandler, IEndDragHandler {
    // attached image and highlight image of room slot
    public Image slotImage;
    public GameObject highlight;
    private LineRenderer highlightLine;
    public TMPro.TMP_Text text;

    // color change when hovering
    [SerializeField]
    private Color highlightColorHover = Color.green;
    [SerializeField]
    private Color highlightColorNormal = Color.white;

    // room sound
    [SerializeField]
    private AudioClip roomSound;
    [SerializeField, Range(0.0f, 1.0f)]
    private float roomSoundVolume = 1.0f;
    private float roomSoundPlayedAt = 0f; // don't play it too loudly in short succession
    private float roomSoundLength;
    private QuateVia.sound.PlayingSound currentRoomSound;

    // Item currently contained in the slot
    private HouseDraggableObject objectInSlot;
    public HouseDraggableObject ObjectInSlot {
        get { return objectInSlot; }
        set {
            // The value is compared before it is stored, so RoomChanged fires only when a
            // different, non-null object arrives; clearing the slot or assigning the same object
            // again sends no notification.
            bool changed = (value != objectInSlot);
            objectInSlot = value;
            if (value != null) {
                slotImage.sprite = value.image.sprite;
                slotImage.enabled = true;
                if (text != null) {
                    text.text = value.text.text;
                    text.color = value.text.color;
                    text.gameObject.SetActive(true);
                }
            } else {
                slotImage.sprite = null;
                slotImage.enabled = false;
                if (text != null) {
                    text.gameObject.SetActive(false);
                }
            }
            if (changed && value != null) {
                house.RoomChanged(true);
            }
        }
    }

    private HousePassCodeDialog house; // parent HousePassCodeDialog
    private bool isDraggingFromSlot; // whether we're dragging an object from this particular slot (e.g. replacing it with something else)

    void Awake() {
        house = GetComponentInParent<HousePassCodeDialog>();
        highlightLine = highlight.GetComponent<LineRenderer>();
        slotImage.color = Color.white;
        // Goes through the setter, so the slot image and text start hidden; because the value is
        // null, the parent is not notified.
        ObjectInSlot = null;

        if (roomSound != null) {
            roomSoundLength = roomSound.length;
        }
    }

    void OnEnable() {
        // Each time the slot is enabled, the outline goes back to the normal colour, so a hover
        // colour set earlier does not carry over.
        highlightLine.startColor = highlightLine.endColor = highlightColorNormal;
    }
    

    #region UI handlers: for highlighting effect and dropping onto the slot like in the puzzle game
    public void OnDrop(PointerEventData eventData) {
        // A drop is taken only while the dialog is in drag mode and only from the pointer that
        // started that drag.
        if (house.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject && house.DragPointerID == eventData.pointerId) {
            ObjectInSlot = house.DraggedObject;
            // The source slot's OnEndDrag reads this flag to decide whether the dragged impostor
            // still has to be removed.
            ObjectInSlot.WasPlacedInRoom = true;

            house.ObjectPlaced();

            PlayRoomSound();
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (!house.AllowInputs) {
            return;
        }

        if (house.CurrentState == HousePassCodeDialog.HouseDialogState.Idle && SlotImageContainsScreenPoint(eventData.position)) { // clicking into the slot to remove the object
            var oldInSlot = ObjectInSlot;
            ObjectInSlot = null;
            // The state is refreshed after the slot is cleared and before the removal is reported.
            house.UpdateCurrentState();
            if (oldInSlot != null) {
                house.ObjectRemoved(slotImage.transform.position, true);

                StopRoomSound();
            }
        } else if (house.CurrentState == HousePassCodeDialog.HouseDialogState.ClickObject && house.ClickedObject != null) { // click the object, then click the slot to place
            // Whatever was already in the slot is replaced, and the click selection is then
            // cleared so the object is not placed twice.
            ObjectInSlot = house.ClickedObject;

            house.ClickedObject.Highlighted = false;
            house.ClickedObject = null;
            house.CurrentState = HousePassCodeDialog.HouseDialogState.Idle;
            house.ObjectPlaced();

            PlayRoomSound();
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        highlightLine.startColor = highlightLine.endColor = highlightColorHover;
    }

    public void OnPointerExit(PointerEventData eventData) {
        highlightLine.startColor = highlightLine.endColor = highlightColorNormal;
    }

    // only allow dragging away if not locked
    public void OnBeginDrag(PointerEventData eventData) {
        // Turning off click eligibility keeps a drag from also ending as a click, which would
        // remove the object a second time.
        eventData.eligibleForClick = false; // don't trigger any OnClick handlers

        // These early returns leave isDraggingFromSlot as it is, so a second pointer cannot start
        // its own drag while one is running.
        if (isDraggingFromSlot || house.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject || !house.AllowInputs) {
            return;
        }

        if (ObjectInSlot == null || !SlotImageContainsScreenPoint(eventData.position)) {
            isDraggingFromSlot = false;
            return;
        }

        if (house.ClickedObject != null) {
            house.ClickedObject.Highlighted = false;
            house.ClickedObject = null;
        }
        house.DraggedObject = ObjectInSlot;
        // This stays false unless a target slot's OnDrop sets it to true before OnEndDrag runs
        // here.
        house.DraggedObject.WasPlacedInRoom = false;
        house.CurrentState = HousePassCodeDialog.HouseDialogState.DragObject;
        house.DragPointerID = eventData.pointerId;

        // Clear slot content
        ObjectInSlot = null;

        isDraggingFromSlot = true;

        StopRoomSound();
    }

    public void OnDrag(PointerEventData eventData) {
        if (isDraggingFromSlot && house.DragPointerID == eventData.pointerId) {
            // A zero offset passed with the pointer position moves the impostor along with the
            // pointer.
            house.UpdateDraggedImpostor(eventData.position, Vector2.zero);
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (isDraggingFromSlot && house.DragPointerID == eventData.pointerId) {
            // Remove dragged impostor if we're not putting it back into a slot
            if (!house.DraggedObject.WasPlacedInRoom) {
                // The object was not dropped on any slot, so the impostor is removed at its last
                // position.
                house.ObjectRemoved(house.DraggedObjectImpostorPos, true);
            }

            house.DraggedObject = null;
            house.CurrentState = HousePassCodeDialog.HouseDialogState.Idle;
            isDraggingFromSlot = false;
        }
    }
    #endregion

    private bool SlotImageContainsScreenPoint(Vector2 point) {
        return true;
    }

    private void PlayRoomSound() {
        if (roomSound != null) {
            // Replays are throttled by clip length, measured in unscaled time. Example: a 2 s clip
            // started at t=10 means a placement at t=11 plays nothing, while one at t=12.5 plays
            // the sound again.
            if (currentRoomSound == null || Time.unscaledTime > roomSoundPlayedAt + roomSoundLength) {
                roomSoundPlayedAt = Time.unscaledTime;
                currentRoomSound = QuateVia.sound.SoundEngine.Instance.Play(roomSound, roomSoundVolume, 1.0f);
            }
        }
    }

    public void StopRoomSound() {
        // The sound is stopped only if the handle is still playing and its source name matches
        // this room's clip, so a handle that now plays some other sound is left alone.
        if (currentRoomSound != null && currentRoomSound.isPlaying && currentRoomSound.sourceName == roomSound.name) {
            currentRoomSound.Stop();
            currentRoomSound = null;
        }
    }
}
