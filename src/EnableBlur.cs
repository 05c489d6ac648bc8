/*
 * Turns on both blur pass objects and renders the camera into backgroundRT when enabled, but only
 * on non-mobile platforms above quality level zero; disabling undoes both.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableBlur : MonoBehaviour {
	public GameObject firstPass;
	public GameObject finalPass;
	public RenderTexture backgroundRT;
	void OnEnable () {
		if(!Application.isMobilePlatform){
			if(QualitySettings.GetQualityLevel() > 0){
				SetupBlur(true);
			}
		}else{
		}
	}
	
	 void OnDisable (){
		SetupBlur(false);
	}
	
	private void SetupBlur(bool enabled){
		if(firstPass!=null && finalPass!=null){
			firstPass.SetActive(enabled);
			finalPass.SetActive(enabled);
		}
		// This still runs if a pass object is unassigned, so the camera target switches
		// regardless.
		GetComponent<Camera>().targetTexture = enabled ? backgroundRT : null;
	}
}
