/*
 * At Awake, gives a canvas that has no camera the game's GUI camera, or Camera.main when that is
 * null.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class UseGUICamera : MonoBehaviour {
	void Awake() {
		Canvas canvas = GetComponent<Canvas>();

		if (canvas != null && canvas.worldCamera == null) {
			Camera guiCam = QuateVia.Game.GetGUICamera();
			if (guiCam == null) {
				guiCam = Camera.main;
			}
			canvas.worldCamera = guiCam;
		}
	}
}
