/*
 * Deactivates its object the first time it leaves every camera's view after being seen since it
 * was last enabled.
 */
using UnityEngine;

public class DeactivateCreditsText : MonoBehaviour {
	bool activated = false;

	void Start () {
	
	}

	void OnEnable(){
		activated = false;
	}

	void OnBecameVisible(){
		activated = true;
	}

	void OnBecameInvisible(){
		if(activated){
			gameObject.SetActive (false);
		}
	}
}
