/*
 * Lets a pointer drag spin the avatar about its up axis and lets a click switch automatic rotation
 * on or off. The dragging flag links the handlers: a drag start turns the auto rotator off, a drag
 * end puts it back to the remembered toggle state, and clicks arriving mid-drag are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AvatarDragRotation : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler {

    public Transform avatarTransform;
    public bool autorotationEnabled = true;
    public AutoRotation autoRotator;

    bool dragging;

    public void OnDrag(PointerEventData eventData) {

        // The rotation is half a degree per pixel, against the drag direction: a delta.x of +10
        // turns the avatar by -5 degrees.
        avatarTransform.Rotate( Vector3.up, -eventData.delta.x * 0.5f);

    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) {
        dragging = true;

        if (autoRotator != null) {
            autoRotator.enabled = false;
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        dragging = false;

        if (autoRotator != null) {
            // This restores the user's toggle choice instead of always re-enabling the rotator.
            autoRotator.enabled = autorotationEnabled;
        }
    }

    public void OnPointerClick(PointerEventData eventData) {

        // This keeps a click that arrives while a drag is still active from flipping the setting.
        if (!dragging) {
            autorotationEnabled = !autorotationEnabled;
            if (autoRotator != null) {
                autoRotator.enabled = autorotationEnabled;
            }
        }
    }
}
