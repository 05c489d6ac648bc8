/*
 * Maps a swipe direction to one of four UnityEvents. DIAGONAL and any other value invoke nothing,
 * and the exact direction vector is ignored. HandleSwipe's signature matches SwipeEvent, so it can
 * be wired as a listener.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class SwipeEvent : UnityEvent<SwipeDirection, Vector2> {

}

public class SwipeEventReceiver : MonoBehaviour {

	public UnityEvent onSwipeLeft;
	public UnityEvent onSwipeRight;
	public UnityEvent onSwipeUp;
	public UnityEvent onSwipeDown;

	public void HandleSwipe(SwipeDirection dir, Vector2 exactDir) {
		switch (dir) {
		case SwipeDirection.LEFT:
			onSwipeLeft.Invoke();
			break;
		case SwipeDirection.RIGHT:
			onSwipeRight.Invoke();
			break;
		case SwipeDirection.UP:
			onSwipeUp.Invoke();
			break;
		case SwipeDirection.DOWN:
			onSwipeDown.Invoke();
			break;
		}
	}
}
