/*
 * Turns a UI drag into at most one swipe per drag. A swipe counts when the pointer moves farther
 * than swipeThreshold times the screen's longer side within 0.33 seconds of the drag starting. The
 * movement is classed as left, right, up, down or diagonal and passed to onSwipe together with the
 * normalised vector. Once a swipe fires or the time runs out, the rest of the drag is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SwipeEventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	
    private const float SWIPE_TIME = 0.33f;

	[Tooltip("Swipe threshold distance in screen percentage.")]
    public float swipeThreshold = 0.1f;		// Distance in percentage of screen

    private Vector2 startPos;
    private float startTime;
    private bool swiping;

    public SwipeEvent onSwipe = new SwipeEvent();

    public void OnBeginDrag(PointerEventData eventData) {
        swiping = true;
        startPos = eventData.position;
        startTime = Time.time;
    }

    public void OnDrag(PointerEventData eventData) {
        if (!swiping) {
            return;
        }

        if (Time.time - startTime < SWIPE_TIME) {
            Vector2 swipeDir = eventData.position - startPos;
            // Example: a threshold of 0.1 on a 1920x1080 screen requires more than 192 pixels;
            // comparing squared lengths avoids a square root.
            float threshold = swipeThreshold * Mathf.Max(Screen.width, Screen.height);
            if (swipeDir.sqrMagnitude > threshold * threshold) {
                HandleSwipe(swipeDir);
                // Keeps the drag from also counting as a click when the pointer is released.
                eventData.eligibleForClick = false;
            }
        } else {
            swiping = false;
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        swiping = false;
    }

    private void HandleSwipe(Vector2 dir) {
        SwipeDirection swipeDir = SwipeDirection.DIAGONAL;
        dir.Normalize();

        // An absolute x below 0.333 on a unit vector means the swipe is within about 19.5 degrees
        // of vertical, and likewise for y; anything in between stays DIAGONAL.
        bool straightX = Mathf.Abs(dir.x) < 0.333f;
        bool straightY = Mathf.Abs(dir.y) < 0.333f;
        if (straightY) {
            if (dir.x < 0) {
                swipeDir = SwipeDirection.LEFT;
            } else if (dir.x > 0) {
                swipeDir = SwipeDirection.RIGHT;
            }
        } else if (straightX) {
            if (dir.y < 0) {
                swipeDir = SwipeDirection.DOWN;
            } else if (dir.y > 0) {
                swipeDir = SwipeDirection.UP;
            }
        }

        if (onSwipe != null) {
            onSwipe.Invoke(swipeDir, dir);
        }
        swiping = false;
    }
}
