/*
 * Forwards each call to AnimationFinished to every listener subscribed on the UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimEvent : MonoBehaviour {

	public UnityEvent animFinishedListener = new UnityEvent();

	public void AnimationFinished() {
		animFinishedListener.Invoke ();
	}
}
