/*
 * On wake, gives a canvas that has no world camera the GUI camera from Game, or the main camera if
 * that is null.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia;

[RequireComponent(typeof(Canvas))]
public class UseGUICamera : MonoBehaviour{

	private void Awake(){
		Canvas canvas = GetComponent<Canvas>();

		if( canvas != null && canvas.worldCamera == null ){
			Camera camera = Game.GetGUICamera();
			if( camera == null ){
				camera = Camera.main;
			}
			canvas.worldCamera = camera;
		}
	}
}
