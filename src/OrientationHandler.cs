/*
 * Survives scene loads and each frame sets the screen to whichever landscape side the device
 * reports, ignoring every other orientation.
 */
using UnityEngine;

public class OrientationHandler : MonoBehaviour
{
	public OrientationHandler()
	{
	}

	public void Awake()
	{
		DontDestroyOnLoad(this);
	}

	private void Start()
	{
	}

	private void Update()
	{
		DeviceOrientation d = Input.deviceOrientation;
		if (d == DeviceOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
		else if (d == DeviceOrientation.LandscapeRight)
		{
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}
	}
}
