/*
 * Plays the animation clip if it doesn't autoplay, then destroys the object after the clip's
 * length. A missing clip throws.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class DestroyAfterAnimationEnds : MonoBehaviour {
	private void Start () {
		if(GetComponent<Animation>().clip==null){
			throw new Exception ("Animation clip is required for component "+this);
		}
		if (!GetComponent<Animation>().playAutomatically) {
			GetComponent<Animation>().Play ();
		}
		Destroy(gameObject, GetComponent<Animation>().clip.length);
	}
}
