using UnityEngine;

/// <summary>
/// Fix the Field of View of the camera to match the given aspect
/// ratio. Intended use is having a 4:3 game view "zoom in" if the
/// window is narrower than 4:3, to limit visibility in tall windows.
/// Attach this to your main gui camera.
/// </summary>
public class CameraFOV : MonoBehaviour
{
	[SerializeField]
	private Camera cam;
	[SerializeField]
	private float defaultAspect = 1.6f;

	/// <summary>
	/// Reset runs when the component is added in the editor.
	/// </summary>
	private void Reset()
	{
		if (cam == null)
			cam = GetComponent<Camera>();
	}

	private void Awake()
	{
		if (cam == null)
			cam = GetComponent<Camera>();

		// Applied once, so later resizes do not refit. With 1.6 and a 4:3 window the ratio is 1.2,
		// so 60 degrees becomes 72.
		var aspectRatio = defaultAspect / cam.aspect;
		cam.fieldOfView *= aspectRatio;
	}
}
