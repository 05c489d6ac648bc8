/*
 * Makes a CanvasGroup non-interactive and lets raycasts pass through it while the game is paused.
 * It subscribes to Game's pause event in Start and unsubscribes on destroy unless the game has
 * already exited.
 */
using UnityEngine;

[System.Obsolete("Should probably use DisableUI instead")]
public class CanvasGroupDisableOnPause : MonoBehaviour 
{
	private CanvasGroup canvasGroup;

	public bool toggleInteractable = true;
	public bool toggleBlocksRaycasts = true;

	// Use this for initialization
	void Start () {
		canvasGroup = GetComponent<CanvasGroup>();
		QuateVia.Game.Instance.PauseEvent += this.PauseListener;
	}

	void OnDestroy() {
		if (!QuateVia.Game.Exited)
		{
		    QuateVia.Game.Instance.PauseEvent -= this.PauseListener;
		}
	}

	void PauseListener(bool value, QuateVia.PauseCause cause) {
		if ( toggleInteractable )
			canvasGroup.interactable = !value;
		if ( toggleBlocksRaycasts )
			canvasGroup.blocksRaycasts = !value;
	}

}
