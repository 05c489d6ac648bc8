/*
 * Keeps the object's rotation fixed at its Start value by restoring it in LateUpdate, after the
 * frame's updates.
 */
using QuateVia.game;
using UnityEngine;


public class PreventTurning : MonoBehaviour {
	Quaternion defaultRotation = Quaternion.identity;
	// Use this for initialization
	void Start () {
		defaultRotation = transform.rotation;
	}

	void LateUpdate () {
		transform.rotation = defaultRotation;
	}
}
