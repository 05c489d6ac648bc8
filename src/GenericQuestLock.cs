/*
 * Runs a generic quest-lock opening sequence and keeps one saved flag, opened. OpenAnimation
 * starts Open. After waitBeforeOpeningTime, it plays the opening sounds, shakes the camera and
 * shows the opening effect. After openingAnimationTime, it swaps the locked object for the opened
 * one, and 2.5 s later reveals a ring of 14 path markers one at a time. UpdateState applies the
 * opened state for both the live sequence and loading; loading shows the path immediately.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(QuestObject))]
public class GenericQuestLock : SaveableScript
{
	/// <summary>
	/// Set once, at the start of Open. It blocks repeat runs and is the only value saved.
	/// </summary>
	private bool opened;

	public GameObject lockedPrefab;
	public GameObject openedPrefab;
	public GameObject openingEffect;
	public GameObject lockedParticleEffect;
	public float waitBeforeOpeningTime;
	public float openingAnimationTime;
	public AudioSource[] openingSound;
	public AudioSource finishSound;
	public AudioSource pathAppearSound;
	
	public GameObject path;
	/// <summary>
	/// Null until CreatePathPoints runs. AppearPath and UpdateState(true) both depend on it being
	/// built first.
	/// </summary>
	private List<GameObject> pathPointsList;

	private void Start()
	{
	}

	/// <summary>
	/// Builds 14 markers once, at radius 2.4 and 2π/14 apart. For example, i=7 gives angle π and
	/// offset (-2.4, 0, 0).
	/// </summary>
	private void CreatePathPoints()
	{
		if (pathPointsList == null)
		{
			pathPointsList = new List<GameObject>();

			int count = 14;
			float a = 2.4f;
			for (int i = 0; i < count; i++)
			{
				
				GameObject pathPoint = Instantiate(path);
				pathPoint.transform.parent = transform;
				var percent = i / (float) count * Mathf.PI * 2;
				pathPoint.transform.position = transform.position +
				                               new Vector3(Mathf.Cos(percent) * a, 0, Mathf.Sin(percent) * a);
				var pathRenderer = pathPoint.GetComponent<Renderer>();
				pathRenderer.sortingLayerName = "Background";
				pathRenderer.sortingOrder = -1;
				
				// On success, the marker is lifted 0.1 along the terrain normal and oriented to
				// it. Otherwise it keeps the flat ring position.
				if (PlaceOnTerrain.GetTerrainPlacement(pathPoint.transform.position + new Vector3(0, 3, 0), out var point, out var normal,out _, 1 << LayerMask.NameToLayer("Terrain"), 1f))
				{
					pathPoint.transform.position = point + normal * 0.1f;
					pathPoint.transform.rotation = Quaternion.LookRotation(normal,
						new Vector3(Mathf.Cos(percent), 0, Mathf.Sin(percent)));
				}
				
				pathPoint.SetActive(false);
				pathPointsList.Add(pathPoint);
			}
		}
	}

	/// <summary>
	/// Shows the markers in order, 0.3 s apart, which is about 4.2 s for all 14.
	/// </summary>
	private IEnumerator AppearPath()
	{
		foreach (var point in pathPointsList)
		{
			pathAppearSound.Play();
			point.SetActive(true);
			yield return new WaitForSeconds(0.3f);
		}
	}

	/// <summary>
	/// The nav mesh space is enabled without a rebake on every call. The already-opened check
	/// happens only inside Open.
	/// </summary>
	public void OpenAnimation()
	{
		GetComponent<NavMeshSpace>().SetMakeNavMeshSpace(true, false);

		StartCoroutine(Open());
	}

	private IEnumerator Open()
	{
		if (opened)
		{
			yield break;
		}

		// Marking the lock opened before any yield makes a call arriving mid-animation exit at the
		// check above.
		GetComponent<MapObjectClickable>().enabled = false;
		opened = true;

		//look at lock for player
		var player = AvatarNavigator.Instance;
		var locomotion = player.GetComponent<AvatarLocomotion>();
		locomotion.OverrideLookAtPosition(transform.position);
		locomotion.IsLooking = true;

		// Waits one frame before blocking map input, which is restored after UpdateState.
		if (AdventureMapLevelSelector.HasInstance)
		{
			yield return null;
			AdventureMapLevelSelector.Instance.EnableInputs = false;
		}

		yield return new WaitForSeconds(waitBeforeOpeningTime);

		foreach (var audioSource in openingSound)
		{
			audioSource.Play();
		}
		var map = AdventureMap.Instance;
		var mapCamera = map.MapCamera.GetComponent<MapCamera>();
		// Max preserves any longer shake already in progress.
		mapCamera.ShakeTimer = Mathf.Max(mapCamera.ShakeTimer, 1f);

		openingEffect.SetActive(true);

		// openingAnimationTime should cover the opening effect, because the opened object only
		// appears after this wait.
		yield return new WaitForSeconds(openingAnimationTime);

		finishSound.Play();
		// Grows the opened object from scale 0.01 over 1 s with an overshooting ease. UpdateState
		// activates it in the same frame.
		GoKitLite.instance.scaleFrom(openedPrefab.transform, 1.0f, new Vector3(0.01f, 0.01f, 0.01f), false)
			.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
		mapCamera.ShakeTimer = Mathf.Max(mapCamera.ShakeTimer, 1f);

		// Passes false so the path is revealed gradually after 2.5 s rather than all at once.
		UpdateState(false);

		if (AdventureMapLevelSelector.HasInstance)
		{
			AdventureMapLevelSelector.Instance.EnableInputs = true;
		}

		yield return new WaitForSeconds(2.5f);
		CreatePathPoints();
		StartCoroutine(AppearPath());
	}

	/// <summary>
	/// Writes an Int32 version of 0 followed by a single bool, 5 bytes in total.
	/// </summary>
	public override byte[] SerializeBytes()
	{
		using (var stream = new System.IO.MemoryStream())
		using (var writer = new System.IO.BinaryWriter(stream))
		{
			// Always start with a 4 byte version number
			writer.Write(0);
			writer.Write(opened);
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Read errors are logged, and UpdateState is then skipped.
	/// </summary>
	public override void DeserializeBytes(byte[] bytes)
	{
		using (var stream = new System.IO.MemoryStream(bytes))
		using (var reader = new System.IO.BinaryReader(stream))
		{
			try
			{
				// Ignoring version now. Check version here if it's needed in future.
				var version = reader.ReadInt32();
				opened = reader.ReadBoolean();

				UpdateState(true);
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}
	
	/// <param name="updatingFromDeserialize">
	/// Deserialization of objects sometimes happens in a specific order, thus prevents the creation of
	/// subsequent objects. Checks should be done to prevent errors
	/// </param>
	private void UpdateState(bool updatingFromDeserialize)
	{
		// An opened lock no longer takes clicks and carves a 1.2-radius area out of the nav mesh.
		if (opened)
		{
			// No need to be pressed anymore
			Destroy(GetComponent<SphereCollider>());
			var navMeshObstacle = GetComponent<NavMeshObstacle>();
			navMeshObstacle.radius = 1.2f;
			navMeshObstacle.carving = true;
		}
		
		lockedPrefab.SetActive(!opened);
		openedPrefab.SetActive(opened);
		var particleEffects = lockedParticleEffect.GetComponentsInChildren<ParticleSystem>();
		foreach (var particleEffect in particleEffects)
		{
			var emssion = particleEffect.emission;
			emssion.enabled = !opened;
			
			// Make the scale of the opened prefab seem alive
			if (opened)
			{
				// Activate bubbles at a faster speed
				var particleMain = particleEffect.main;
				particleMain.simulationSpeed = 3;
			}
		}

		// Only on load: the path is created and its visibility set instantly from opened.
		if (updatingFromDeserialize)
		{
			// Create path when gameplay loaded
			CreatePathPoints();
			foreach (var point in pathPointsList)
			{
				point.SetActive(opened);
			}
		}
		
		// The lock is clickable only while it is still closed.
		GetComponent<MapObjectClickable>().enabled = !opened;
	}
}
