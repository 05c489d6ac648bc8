/*
 * Implements a trial card that, when usable, runs a coroutine to subtract timeChange from the game
 * module's TimeOutTime. It then spawns a "+N" label effect at the hourglass bar, or at the centre
 * of the first camera rendering it, and flashes a visible hourglass yellow and back. When the
 * coroutine ends it calls Card.NotifyUsingEnded.
 */
using UnityEngine;
using System.Collections;
using QuateVia.ingame;
using Prime31.GoKitLite;
using System.Collections.Generic;

public class IncreaseTimeCard : TrialCardBehaviour {
    public GameObject hourGlassEffectPrefab;
	/// <summary>
	/// Subtracted from TimeOutTime and shown as the label; with the default 10, a TimeOutTime of 60
	/// becomes 50 and the label reads "+10".
	/// </summary>
	public float timeChange = 10.0f;
	
	override public bool Use() {
		
		if (CanUse()) {
			Debug.Log("Using Increase Time Card!");
			
			// Use returns true at once; completion is reported later by NotifyUsingEnded at the
			// end of UseRoutine.
			StartCoroutine(UseRoutine(gameModule.hourGlass));
			
			return true;
        }

        Debug.LogWarning("Unable to use '" + this.Card.name + "' since there is no hourglass available.");
		
		return false;
	}
	
	IEnumerator UseRoutine(HourGlass hourGlass) {
		
		// Change our time out stuff in the game module

        gameModule.TimeOutTime -= timeChange;

        GameObject effect = Instantiate(hourGlassEffectPrefab);
		effect.GetComponentInChildren<TextMesh>().text = "+" + timeChange;
		if(hourGlass != null && hourGlass.visible) {
			effect.transform.position = hourGlass.barPosition;
        }
        else {
            // Fallback placement is the viewport centre (0.5, 0.5) of the first camera, with z
            // flattened to 0. With no cameras, the prefab's own position is kept.
            List<Camera> cameras = effect.RenderingCameras(true);
            if(cameras.Count > 0) {
                Camera cam = cameras[0];
                Vector3 worldPos = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));                
                effect.transform.position = new Vector3(worldPos.x, worldPos.y);
            }
        }
        
        effect.GetComponent<Animation>().Play();		
		// The lifetime is tied to the clip length, so the effect disappears as its animation ends.
		Destroy(effect, effect.GetComponent<Animation>().clip.length);

        if (hourGlass != null && hourGlass.visible) {
            Color originalColor = hourGlass.color;
            Color targetColor = Color.yellow;

            // The original colour is captured before tweening, so the two 0.5 s steps run in
            // sequence and restore it, taking one second in total.
            yield return StartCoroutine(ChangeBarColor(hourGlass, targetColor, 0.5f));
            yield return StartCoroutine(ChangeBarColor(hourGlass, originalColor, 0.5f));
        }

        yield return null;

		Card.NotifyUsingEnded();
	}

    IEnumerator ChangeBarColor(HourGlass hourGlass, Color targetColor, float duration) {

        // Tween The Hour Glass Color
		GoKitLite.Tween tween = GoKitLite.instance.propertyTween(new ColorTweenProperty(hourGlass, "color", targetColor, isFrom: false), duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

        // Polls each frame until GoKitLite drops the tween, so callers yielding on this wait the
        // full duration.
        while(GoKitLite.instance.isTweenActive(tween.getId())) {
            yield return null;
        }
    }
}
