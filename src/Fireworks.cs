/*
 * Plays a fireworks celebration as a single coroutine and then removes itself. It moves to the
 * avatar or the camera, dims the directional light, disables input, GUI and map visuals, and zooms
 * the camera in. Then it makes the avatar dance and launches twelve fireworks. Afterwards it
 * restores the light and zooms out, and Close re-enables the map, notifies closeListener and
 * destroys the object. The adventure map and the board differ in positioning, firework height,
 * lighting and when the dance stops.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;
using QuateVia.ui;
using QuateVia.levelselector;
using QuateVia.avatar;
using System;
using QuateVia.levelselector.map;

public class Fireworks : MonoBehaviour {
	
	public float transitionTime = 1;
	public GameObject fireworkPrefab;
	private float intensity;
	Color ambientColor;
	private Light directionalLight;
	private GameObject avatar;
	GUIHandler.StoredCanvas[] storedCanvases;

	bool isAdventureMap = false;

	void Start() {
		isAdventureMap = QuateVia.adventuremap.AdventureMapLevelSelector.HasInstance;
		StartCoroutine(FireworksRoutine());
	}

	private IEnumerator FireworksRoutine() {
		avatar = PlayerAvatar.FindActivePlayerAvatar();
		
		// Adventure map handles differently
		if(avatar != null) {
			if (isAdventureMap) transform.position = avatar.transform.position;
			else transform.position = new Vector3(avatar.transform.position.x, 0, transform.position.z);
		}
		else {
			transform.position = new Vector3(Camera.main.transform.position.x, 0, transform.position.z);
		}

		// Special case -board
		GameObject directionalLightObj = isAdventureMap ? null : GameObject.Find("Directional light");
		// The original intensity is kept so the light can be tweened back later; it stays 0 when
		// there is no light, and the restore step is then skipped.
		intensity = 0;
		if(directionalLightObj != null) {
			directionalLight = directionalLightObj.GetComponent<Light>();
			intensity = directionalLight.intensity;
			FloatTweenProperty start = new FloatTweenProperty(directionalLight, "intensity", 0.1f);
			GoKitLite.instance.propertyTween(start, transitionTime).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		}
		
		FireworksCameraZoom camZoom = GetComponent<FireworksCameraZoom>();
		camZoom.IsAdventureMap = isAdventureMap;
		
		// Must run before the matching SetMapStuffEnabled(true) in Close, because the disable call
		// saves the ambient color and canvases that the enable call restores.
		SetMapStuffEnabled(false);

		camZoom.ZoomIn(transitionTime);

		yield return new WaitForSeconds(1);
		
		// Animate avatar
		if(avatar != null) {

			if(!isAdventureMap) {
				// Turn avatar towards fireworks but not the board
				GameObject avatarFacingPoint = GameObject.Find("Avatar Facing Point");
				if(avatarFacingPoint != null) {
					avatarFacingPoint.transform.position = transform.position;
				}

				GameObject avatarFacingTargetMonitorObj = GameObject.Find("Avatar Facing Wrapper");
				if(avatarFacingTargetMonitorObj != null) {
					avatarFacingTargetMonitorObj.GetComponent<AvatarMovementMonitor>().faceTargetWhenIdling = true;
				}
			}

			Animator anim = avatar.GetComponentInChildren<Animator>();
			anim.SetBool("Dance", true);
		}

		WaitForSeconds wait = new WaitForSeconds(0.7f);
		// Twelve launches 0.7 s apart take about 8.4 s. Offsets are within ±3 on both axes on the
		// adventure map and ±5 on x only on the board.
		for (int i = 0; i < 12; i++) {
			Vector3 pos;
			if (isAdventureMap) pos = new Vector3(UnityEngine.Random.Range(-3, 3f), 0, UnityEngine.Random.Range(-3, 3f));
			else pos = new Vector3(UnityEngine.Random.Range(-5, 5f), 0, 0);

			GameObject effect = ObjectPool.Spawn(fireworkPrefab, transform, pos);
			Firework firework = effect.GetComponent<Firework>();
			if (firework != null) {
				if (isAdventureMap) {
					firework.Shoot(17, false); // a height of 10 makes the fireworks go off screen here
				} else {
					firework.Shoot(10, true);
				}
			}
			yield return wait;
		}

		// On the adventure map the dance stops right after the last launch; on the board it stops
		// in Close.
		if(isAdventureMap && avatar != null) {
			avatar.GetComponentInChildren<Animator>().SetBool("Dance", false);
		}
		
		yield return new WaitForSeconds(3);

		if (directionalLight != null) {
			FloatTweenProperty start = new FloatTweenProperty(directionalLight, "intensity", intensity);
			GoKitLite.instance.propertyTween(start, transitionTime - 0.05f).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);			
		}
		
		// Close runs as the zoom-out callback, so teardown waits until the camera is back.
		camZoom.ZoomOut(1, Close);
		
	}

	private void SetMapStuffEnabled(bool value) {
		// Passes hideGUI as true, so GUIHandler.DisableCanvases is asked to hide the GUI as well.
		SetModuleInputsEnabled(value, true);
		
		GInput.inputEnabled = value;
		
		if(!isAdventureMap) { // Dirty hack ?
			MapScreen mapScreen = GameModule.FindModule<MapScreen>();
			if (mapScreen != null) {
				Transform fog = mapScreen.transform.Find("SkyGradient");
				if (fog != null) {
					// The sky gradient is shown while the map is disabled and hidden again
					// afterwards, with its x aligned to the camera.
					fog.gameObject.SetActive(!value);
					Vector3 skyPos = fog.position;
					skyPos.x = Camera.main.transform.position.x;
					fog.position = skyPos;
				}
			
				if (value) {
					StartCoroutine(mapScreen.levelCreator.LastLevel.pathCreator.FadeInAll(0.5f));
					StartCoroutine(mapScreen.levelCreator.LastLevel.levels.FadeInAll(0.5f));
				} else {
					StartCoroutine(mapScreen.levelCreator.LastLevel.pathCreator.FadeOutAll(0.5f));
					StartCoroutine(mapScreen.levelCreator.LastLevel.levels.FadeOutAll(0.5f));
				}
			}

			// The ambient color is saved only on disable, so calling enable without a prior
			// disable would restore an unset color.
			if (!value) {
				ambientColor = RenderSettings.ambientLight;
				RenderSettings.ambientLight = new Color(0.1f, 0.1f, 0.1f);
			} else {
				RenderSettings.ambientLight = ambientColor;
			}
		}
	}

	public event QuateVia.DefaultDelegate closeListener;
	
	private void Close() {
		if(!isAdventureMap && avatar != null) {
			avatar.GetComponentInChildren<Animator>().SetBool("Dance", false);
		}
		
		SetMapStuffEnabled(true);
		// Listeners are invoked before the object is destroyed.
		if (closeListener != null) {
			closeListener();
		}
		Destroy(gameObject);
	}

	public void SetModuleInputsEnabled(bool value, bool hideGUI = false) {
		GInput.inputEnabled = value;

		// storedCanvases acts as a guard: a second disable keeps the first saved set instead of
		// overwriting it, and enable restores that set and clears it.
		if(value) {
			if(storedCanvases != null) {
				GUIHandler.RestoreCanvases(storedCanvases);
			}
			storedCanvases = null;
		}
		else if(storedCanvases == null) {
			storedCanvases = GUIHandler.DisableCanvases(hideGUI);
		}

		GameModule module = GameModule.FindModule();
		if(module != null) {
			// Input on the current module is toggled only when it has an ILevelSelectorInput
			// component.
			QuateVia.levelselector.ILevelSelectorInput ls = module.GetComponent<ILevelSelectorInput>();
			if(ls != null) {
				ls.EnableInputs = value;
			}
		}

	}
}
