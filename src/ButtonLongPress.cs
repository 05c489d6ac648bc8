/*
 * Raises longPressEvent once a pointer has stayed down on this object for longer than
 * longPressTime seconds. Releasing the pointer or moving it off the object cancels the hold. When
 * the event fires, the Button on the same object is made non-interactable and counting stops until
 * the next pointer down.
 */
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ButtonLongPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {

    [SerializeField]
    private float longPressTime = 1.5f;
    private float pressedTime = 0f;
    private bool pressed = false;

    [System.Serializable] public class LongPressEvent : UnityEvent {}
    public LongPressEvent longPressEvent;

    public void OnPointerDown(PointerEventData eventData) {
        pressedTime = 0;
        pressed = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        pressed = false;
    }

    public void OnPointerExit(PointerEventData eventData) {
        pressed = false;
    }

    void Update() {
        if (pressed) {
            // Unscaled time keeps the hold timer running even when Time.timeScale is zero, such as
            // during a pause.
            pressedTime += Time.unscaledDeltaTime;
            if (pressedTime > longPressTime) {
                GetComponent<Button>().interactable = false;
                pressed = false;
                longPressEvent.Invoke();
            }
        }
    }

    public void ClearListeners() {
        longPressEvent.RemoveAllListeners();
    }

}
