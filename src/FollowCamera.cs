/*
 * Makes the object a child of a camera on Start, so it moves with that camera.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour {
	private Camera custom_camera;

	public Camera Camera { get { return this.custom_camera; } }

	private void Start() {
		var mainCam = (this.custom_camera == null) ? Camera.main : this.custom_camera;
		gameObject.transform.parent = mainCam.transform;
	}
}
