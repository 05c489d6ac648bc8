/*
 * Keeps this camera's aspect ratio equal to another camera's by copying it whenever the
 * resolution-change listener fires while this component is enabled.
 */
using UnityEngine;
using QuateVia;

[RequireComponent(typeof(Camera))]
public class ForceCameraAspectRatio : MonoBehaviour {
	public Camera aspectRatioFromCamera;

	private Camera cam;

	private void Awake() {
		cam = GetComponent<Camera>();
	}

	private void OnEnable() {
		ResolutionChange.Instance.AttachListener(FixAspect, true);
	}

	private void OnDisable() {
		ResolutionChange.DetachListener(FixAspect);
	}

	private void FixAspect() {
		// Does nothing if either camera is missing.
		if (cam != null && aspectRatioFromCamera != null) {
			cam.aspect = aspectRatioFromCamera.aspect;
		}
	}
}
