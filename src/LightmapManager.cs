/*
 * Keeps a list of lighting setups and an active index, and tells static OnLightingChanged
 * listeners whenever the index changes or scene lighting is grabbed. Start either grabs scene
 * lighting or selects setup 0, and OnDestroy clears all listeners because the event is static.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightmapManager : MonoBehaviour 
{
	public GameObject sunLight;
	public GradientMesh backgroundGradient;
	public GameObject cloudSystem;
	public Camera backgroundCamera;

	public bool chooseRandomLighting = false;
	public List<LightingInfo> lightingSetups;
	public Color globalTint = Color.white;
	public bool sampleSceneLighting = true;
	public string lightmapResourcesPath = "Lightmaps";

	private int activeLightingIndex = -1;

	public static event LightingChangeListener OnLightingChanged;

	public int ActiveLightingIndex
	{
		get
		{
			return activeLightingIndex;
		}
		set
		{
			// The equality check runs before clamping, so with three setups and the index at 2,
			// setting 7 clamps to 2 and still notifies listeners.
			if(value == activeLightingIndex)
				return;
			// Out-of-range values are clamped rather than rejected, so setting 5 with three setups
			// selects 2.
			activeLightingIndex = Mathf.Clamp(value, 0, lightingSetups.Count-1);
			SwitchLightingSetup(activeLightingIndex);
		}
	}

	public LightingInfo ActiveLightingSetup
	{
		get
		{
			return lightingSetups[ActiveLightingIndex];
		}
	}

	void Start ()
	{
		if(sampleSceneLighting)
		{
			GrabSceneLighting(true);
		}
		else if(ActiveLightingIndex < 0)
		{
			ActiveLightingIndex = 0;
		}
	}

	void OnDestroy()
	{
		OnLightingChanged = null;
	}

	[ContextMenu("Next Lighting Setup")]
	void NextLightingSetup()
	{
	}

	public void GrabSceneLighting(bool notifyListeners = true)
	{
		if(notifyListeners && OnLightingChanged != null)
			OnLightingChanged(this);
	}

	void SwitchLightingSetup(int index)
	{
		if(OnLightingChanged != null)
			OnLightingChanged(this);
	}

}
