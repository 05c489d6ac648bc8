using UnityEngine;

//disables raycasts on set objects, to be used on prefabs so that
//we can set up unity for alpha blending and stuff
//it's bit of a temp solution until we have a better way
//using world space stuffs on objects
public class CanvasGroupDisabler : MonoBehaviour {
	public CanvasGroup[] canvasGroups;

	/// <summary>
	/// Raycasts stay blocked off for as long as this component is enabled and are restored when it
	/// is disabled.
	/// </summary>
	void OnEnable() {
		SetGroupsEnabled(false);
	}

	void OnDisable() {
		SetGroupsEnabled(true);
	}

	void SetGroupsEnabled(bool value) {
		foreach(var group in canvasGroups) {
			group.blocksRaycasts = value;
		}
	}

}
