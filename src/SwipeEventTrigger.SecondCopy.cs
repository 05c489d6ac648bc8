/*
 * Turns a fast drag into a swipe event. The drag must go farther than swipeThreshold times the
 * larger screen side within 0.33 seconds of starting. The first drag update past that distance
 * fires onSwipe with a direction class and the normalized vector. It also clears the swiping flag,
 * so one drag yields at most one swipe. Running out of time or ending the drag clears the flag
 * too.
 */
using UnityEngine;
using UnityEngine.EventSystems;


[System.Serializable] public class SwipeEvent : UnityEngine.Events.UnityEvent<SwipeDirection, Vector2> {}


public class SwipeEventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Tooltip("Swipe threshold distance in screen percentage.")]
    public float swipeThreshold = 0.1f;
    

    public SwipeEvent onSwipe = new SwipeEvent();


    const float SWIPE_TIME = 0.33f; 

    Vector2 startPos;
    float startTime;
    bool swiping = false;


    // Drag event
    public void OnBeginDrag(PointerEventData eventData)
    {
        swiping = true;
        startPos = eventData.position;
        startTime = Time.time;
    }
    
    // Drag event
    public void OnDrag(PointerEventData eventData)
    {
        if (!swiping)
        {
            return;
        }


        if (Time.time - startTime < SWIPE_TIME)
        {
            Vector2 dirVec = eventData.position - startPos;
            // With threshold 0.1 on a 1920 by 1080 screen, the drag must exceed 192 pixels.
            // Squared lengths are compared to avoid a square root.
            float normThreshold = swipeThreshold * Mathf.Max(Screen.width, Screen.height);

            if (dirVec.sqrMagnitude > normThreshold * normThreshold)
            {
                HandleSwipe(dirVec);
            }
        }
        else
        {
            // Swipe time is up.
            swiping  = false;
        }
    }
    

    public void OnEndDrag(PointerEventData eventData)
    {
        swiping = false;
    }
    

    void HandleSwipe(Vector2 dir)
    {
        SwipeDirection directionType = SwipeDirection.DIAGONAL;
        dir.Normalize();

        // A component under 0.333 of the unit vector puts the swipe within about 19.5 degrees of
        // the other axis. For example, (0.95, 0.31) counts as RIGHT, while vectors outside both
        // bands stay DIAGONAL.
        bool straightX = Mathf.Abs(dir.x) < 0.333f;
        bool straightY = Mathf.Abs(dir.y) < 0.333f;

        if (straightY)
        {
            if (dir.x < 0)
            {
                directionType = SwipeDirection.LEFT;
            }
            else if (dir.x > 0)
            {
                directionType = SwipeDirection.RIGHT;
            }
        }
        else if (straightX)
        {
            if (dir.y < 0)
            {
                directionType = SwipeDirection.DOWN;
            }
            else if (dir.y > 0)
            {
                directionType = SwipeDirection.UP;
            }
        }


        if (onSwipe != null)
        {
            onSwipe.Invoke(directionType, dir);
        }

        swiping = false;
    }

}
