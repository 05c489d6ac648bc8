/*
 * Runs the crystal-healing sequence for a quest lock and keeps one saved flag, healed.
 * HealAnimation starts Throw: the avatar throws a projectile in an arc at the bad crystal, an
 * explosion plays, and the good crystal grows in. After that, a ring of 14 path markers appears
 * one at a time. UpdateState is shared by the live sequence and by loading, and it applies
 * everything that follows from healed: the collider, the obstacle carving, which crystal is
 * visible, particle emission and clickability. Loading restores healed and shows the path straight
 * away, with no animation.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(QuestObject))]
public class CrystalQuestLock : SaveableScript
{
	/// <summary>
	/// Set once, at the start of Throw, and never cleared. It blocks repeat runs and is the only
	/// value saved.
	/// </summary>
	private bool healed;

	public GameObject badCrystal;
	public GameObject goodCrystal;
	public GameObject explosion;
	public GameObject badCrystalParticleEffect;
	public GameObject CrystalThrowablePrefab;
	public AudioSource[] explosionSound;
	public AudioSource throwSound;
	public AudioSource finishSound;
	public AudioSource pathAppearSound;
	
	public GameObject path;

	/// <summary>
	/// Stays null until CreatePathPoints first runs. AppearPath and UpdateState(true) both iterate
	/// it, so CreatePathPoints must be called before either of them.
	/// </summary>
	private List<GameObject> pathPointsList;

	private void Start()
	{
	}

	/// <summary>
	/// Builds the ring only once and reuses it later. Points are 2π/14 apart, about 25.7°, at
	/// radius 2.4. For example, i=0 gives offset (2.4, 0, 0), and i=7 gives angle π and offset
	/// (-2.4, 0, 0).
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
				
				// Placement is queried from 3 units above the ring point. On success, the marker
				// is lifted 0.1 along the terrain normal, faces along the normal and takes the
				// radial direction as up. On failure, it keeps the flat ring position and the
				// prefab's rotation.
				if (PlaceOnTerrain.GetTerrainPlacement(pathPoint.transform.position + new Vector3(0, 3, 0), out var point, out var normal,out _, 1 << LayerMask.NameToLayer("Terrain"), 1f))
				{
					pathPoint.transform.position = point + normal * 0.1f;
					pathPoint.transform.rotation = Quaternion.LookRotation(normal,
						new Vector3(Mathf.Cos(percent), 0, Mathf.Sin(percent)));
				}
				
				// Markers start hidden, so either the gradual reveal or the load-time state
				// decides when they show.
				pathPoint.SetActive(false);
				pathPointsList.Add(pathPoint);
			}
		}
	}

	/// <summary>
	/// Reveals the markers in creation order, with a sound each and 0.3 s between them, so all 14
	/// take about 4.2 s.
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
	/// The nav mesh space is switched on without a rebake on every call, because the already-healed
	/// check only happens inside Throw.
	/// </summary>
	public void HealAnimation()
	{
		GetComponent<NavMeshSpace>().SetMakeNavMeshSpace(true, false);

		StartCoroutine(Throw());
	}

	private IEnumerator Throw()
	{
		if (healed)
		{
			yield break;
		}

		// Clicks are disabled and healed is set before the first yield. A second call made during
		// the animation therefore stops at the check above.
		GetComponent<MapObjectClickable>().enabled = false;
		healed = true;

		//play throwing anim and look at point for player, create a new gameobject and throw it at the lock
		var player = AvatarNavigator.Instance;
		var animator = player.GetComponentInChildren<Animator>();
		animator.SetTrigger("Throw");
		var locomotion = player.GetComponent<AvatarLocomotion>();
		locomotion.OverrideLookAtPosition(transform.position);
		locomotion.IsLooking = true;

		// Waits one frame before blocking map input. Input is released again only after
		// UpdateState near the end.
		if (AdventureMapLevelSelector.HasInstance)
		{
			yield return null;
			AdventureMapLevelSelector.Instance.EnableInputs = false;
		}

		var throwable = Instantiate(CrystalThrowablePrefab);
		// The projectile follows the right hand for 0.2 s while parented to it, then is detached
		// and flies freely.
		throwable.transform.position = player.transform.FindTransformInChildren("RightHand").position;
		throwable.transform.parent = player.transform.FindTransformInChildren("RightHand").transform;

		throwSound.Play();
		yield return new WaitForSeconds(0.2f);
		throwable.transform.parent = null;

		// The position is a linear path from the release point to the bad crystal, plus a lift of
		// 4·sin(percent·π). The lift is 0 at both ends and 4 units at percent 0.5. The loop stops
		// once the timer passes 1 s, so the last frame lands near the target rather than exactly
		// on it.
		var positionStart = throwable.transform.position;
		var positionEnd = badCrystal.transform.position;
		var positionDelta = positionEnd - positionStart;
		float flyTime = 1f;
		var flyTimer = 0f;
		while (flyTimer < flyTime)
		{
			var percent = flyTimer / flyTime;
			throwable.transform.position = positionStart + positionDelta * percent +
			                               new Vector3(0, 4 * Mathf.Sin(percent * Mathf.PI), 0);
			throwable.transform.Rotate(new Vector3(200, 300, 150) * Time.deltaTime);
			flyTimer += Time.deltaTime;
			yield return null;
		}

		foreach (var audioSource in explosionSound)
		{
			audioSource.Play();
		}
		var map = AdventureMap.Instance;
		var mapCamera = map.MapCamera.GetComponent<MapCamera>();
		// Max keeps a longer shake that is already running instead of cutting it short.
		mapCamera.ShakeTimer = Mathf.Max(mapCamera.ShakeTimer, 1f);

		explosion.SetActive(true);
		Destroy(throwable);

		yield return new WaitForSeconds(2f);

		finishSound.Play();
		// Grows the good crystal from scale 0.01 to its current scale over 1 s with an
		// overshooting ease. The crystal itself is activated by UpdateState in the same frame.
		GoKitLite.instance.scaleFrom(goodCrystal.transform, 1.0f, new Vector3(0.01f, 0.01f, 0.01f), false)
			.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
		mapCamera.ShakeTimer = Mathf.Max(mapCamera.ShakeTimer, 1f);

		// Passes false so the path is not shown all at once here. It is revealed gradually 2.5 s
		// later instead.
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
	/// Writes 5 bytes: an Int32 version of 0, then one bool byte.
	/// </summary>
	public override byte[] SerializeBytes()
	{
		using (var stream = new System.IO.MemoryStream())
		using (var writer = new System.IO.BinaryWriter(stream))
		{
			// Always start with a 4 byte version number
			writer.Write(0);
			writer.Write(healed);
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Reads in the same order as SerializeBytes. If the data is too short or unreadable, the
	/// exception is logged and UpdateState is skipped.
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
				healed = reader.ReadBoolean();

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
		// Once healed, the lock stops blocking clicks and carves a 1.2-radius hole in the nav mesh
		// instead.
		if (healed)
		{
			// No need to be pressed anymore
			Destroy(GetComponent<SphereCollider>());
			var navMeshObstacle = GetComponent<NavMeshObstacle>();
			navMeshObstacle.radius = 1.2f;
			navMeshObstacle.carving = true;
		}
		
		badCrystal.SetActive(!healed);
		goodCrystal.SetActive(healed);
		// Stops the bad crystal's emission once healed. Particles already alive then run at three
		// times normal speed.
		var particleEffects = badCrystalParticleEffect.GetComponentsInChildren<ParticleSystem>();
		foreach (var particleEffect in particleEffects)
		{
			var emssion = particleEffect.emission;
			emssion.enabled = !healed;
			
			// Make the scale of the good crystal seem alive
			if (healed)
			{
				// Activate bubbles at a faster speed
				var particleMain = particleEffect.main;
				particleMain.simulationSpeed = 3;
			}
		}

		// Only when loading: the path is built and shown or hidden instantly to match healed, with
		// no sound or delay.
		if (updatingFromDeserialize)
		{
			// Create path when gameplay loaded
			CreatePathPoints();
			foreach (var point in pathPointsList)
			{
				point.SetActive(healed);
			}
		}
		
		// The lock stays clickable only while unhealed.
		GetComponent<MapObjectClickable>().enabled = !healed;
	}
}
