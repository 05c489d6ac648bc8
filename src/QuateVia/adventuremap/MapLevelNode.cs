/*
 * Level node on the adventure map. It animates in after a delay that grows with its distance from
 * the avatar, and when chosen it opens a radial menu of playable levels. When its level is
 * completed it shrinks away with sound and particles. Completion either deletes the map object or,
 * when free roaming is restricted, only deactivates it and saves that state so RespawnLevelNode
 * can bring it back. Tween IDs are shared between the appear, completion and destroy code, and the
 * node registers as a level star node on Start and after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.serialization;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.pets;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.AI;

#pragma warning disable 649

namespace QuateVia.adventuremap
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(MapObjectClickable))]
	public class MapLevelNode : MapNodeState, IPathBlockingObject
	{
		public const int LEVEL_CHOICES_TO_REQUEST = 3;

		/// <summary>
		/// Set once the appear tweens have started. While it is false, the billboard is first
		/// shrunk and lowered so it can grow into place. It is saved with the node.
		/// </summary>
		[Header("Level node")]
		private bool appearAnimPlayed;
		public override NodeType Type { get { return NodeType.LevelNode; } }

		/// <summary>
		/// Nonzero while a tween owned by this node may be running. PlayAppearAnimation returns
		/// early when scaleTweenID is nonzero, and OnDestroy stops each nonzero ID.
		/// </summary>
		private int scaleTweenID;
		private int moveTweenID;
		private int shadowTweenID;

		[Header("Level complete effect")]
		[SerializeField]
		private ParticleSystem levelCompleteEffect;
		[SerializeField]
		private AudioClip levelCompleteSound;

		/// <summary>
		/// Endpoint IDs of the owner path, stored instead of the MapPath so they can be saved.
		/// OwnerPath looks the path up again and returns null when there is no map.
		/// </summary>
		int ownerPathNodeA;
		int ownerPathNodeB;

		/// <summary>
		/// Set when a completed node was deactivated instead of deleted, so that loading keeps it
		/// hidden in restricted mode.
		/// </summary>
		private bool shouldDeactivateRespawningLevel = false;
		public bool CanRespawn { get; set; }

		public MapPath OwnerPath
		{
			get
			{
				MapPath ownerPath = null;
				if (AdventureMap.HasInstance)
				{
					ownerPath = AdventureMap.Instance.PathManager.GetPathBetween(ownerPathNodeA, ownerPathNodeB);
				}
				return ownerPath;
			}
			set
			{
				ownerPathNodeA = value.fromID;
				ownerPathNodeB = value.toID;
			}
		}

		void Start()
		{
			float distance = 0;
			if (AvatarNavigator.HasInstance)
			{
				distance = (AvatarNavigator.Instance.transform.position - transform.position).magnitude;
			}
			// Nodes farther from the avatar appear later: a node 20 units away waits 0.5 + 2 = 2.5
			// seconds.
			StartCoroutine(PlayAppearAnimation(0.5f + distance * 0.1f));
			if (AdventureMap.HasInstance)
			{
				AdventureMap.Instance.NodeManager.RegisterLevelStarNode(this);
			}
		}

		IEnumerator PlayAppearAnimation(float delay)
		{
			// tweens are running, no need to start new ones
			if (scaleTweenID != 0) yield break;
		
			shouldDeactivateRespawningLevel = false;
			var billboard = GetComponent<MapBillboard>();
			if (!appearAnimPlayed)
			{
				billboard.billboard.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
				billboard.shadow.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

				billboard.billboard.transform.localPosition = billboard.billboard.localPosition + new Vector3(0, -2f, 0);
			}

			yield return new WaitForSeconds(delay);

			scaleTweenID = GoKitLite.instance.scaleTo(billboard.billboard, 1f, new Vector3(5.183008f, 5.183008f, 5.183008f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
			shadowTweenID = GoKitLite.instance.scaleTo(billboard.shadow.transform, 1f, new Vector3(0.1579476f, 0.1579476f, 0.1579476f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
			moveTweenID = GoKitLite.instance.localPositionTo(billboard.billboard, 0.7f, new Vector3(0, 0, 0)).setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
		
			appearAnimPlayed = true;
		}

		void OnDestroy()
		{
			if (AdventureMap.HasInstance)
			{
				AdventureMap.Instance.NodeManager.UnregisterLevelStarNode(this);
			}
			if (GoKitLite.HasInstance)
			{
				if (scaleTweenID != 0) GoKitLite.instance.stopTween(scaleTweenID);
				if (shadowTweenID != 0) GoKitLite.instance.stopTween(shadowTweenID);
				if (moveTweenID != 0) GoKitLite.instance.stopTween(moveTweenID);
			}
		}

		public void ShowLevelMenu()
		{
			if (!AdventureMapLevelSelector.HasInstance)
			{
				Debug.LogError("No AdventureMapLevelSelector!");
				return;
			}
			List<GameLevel> levels = AdventureState.Instance.GetNextPlayLevels(LEVEL_CHOICES_TO_REQUEST);

			if (levels == null || levels.Count <= 0)
			{
				Debug.LogError("No available levels to play?");
				return;
			}

			// Whichever level the player picks in the radial menu is started through the selector,
			// with this node passed along.
			AdventureMapLevelSelector.Instance.radialLevelMenu.PresentLevels(levels,
			    nextLevel => AdventureMapLevelSelector.Instance.StartLevelNode(nextLevel, this),
			    transform.position, AdventureMap.Instance.MapCamera);
		}

		internal void OnLevelComplete()
		{
			var collider = GetComponent<MapObjectClickable>();
			// when level is complete, you shouldn't be able to touch it.
			// disactivating component instead of whole GO because of the effects that'll play after
			if (collider != null) collider.enabled = false; 

			var tween = GoKitLite.instance.scaleTo(transform, 0.75f, new Vector3(0.001f, 0.001f, 0.001f))
				.setDelay(0.4f)
				.setEaseFunction(GoKitLiteEasing.Back.EaseIn);
			// Storing the shrink tween's ID keeps PlayAppearAnimation from starting and lets
			// OnDestroy stop the tween.
			scaleTweenID = tween.getId();

			// Effects start at 1.05 s, just before the shrink tween ends at 1.15 s (0.4 s delay
			// plus 0.75 s).
			StartCoroutine(LevelCompleteEffectsRoutine(1.05f));
		
			if (!GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming) {
				AdventureMap.Instance.DeleteMapObject(GetComponent<DynamicMapObject>().mapObjectID);
				tween.setCompletionHandler((tr) => Destroy(tr.gameObject));
			} else {
				shouldDeactivateRespawningLevel = true;
				tween.setCompletionHandler((tr) => tr.gameObject.SetActive(false));
			}
		}

		IEnumerator LevelCompleteEffectsRoutine(float delay)
		{
			yield return new WaitForSeconds(delay);

			if (levelCompleteSound != null)
			{
				SoundEngine.Instance.Play(levelCompleteSound);
			}

			if (levelCompleteEffect != null)
			{
				var effect = Instantiate(levelCompleteEffect);
				effect.transform.position = GetComponent<MapBillboard>().billboard.position;
			}
		}

		public void UnblockPath()
		{
			NavMeshObstacle obs = GetComponent<NavMeshObstacle>();
			if (obs != null)
			{
				obs.enabled = false;
			}
		}

		public void RespawnLevelNode()
		{
			NavMeshObstacle obs = GetComponent<NavMeshObstacle>();
			if (obs != null)
			{
				obs.enabled = true;
			}
		    var clickable = GetComponent<MapObjectClickable>();
		        if (clickable != null)
		        {
		            clickable.enabled = true;

		    }
			// Correct scale when reactivating after level complete effect
			transform.localScale = Vector3.one;

			CanRespawn = false;

			gameObject.SetActive(true);
			shouldDeactivateRespawningLevel = false;
			appearAnimPlayed = false;

			// Clearing the tween IDs lets PlayAppearAnimation run again. Because appearAnimPlayed
			// is false, it shrinks and lowers the billboard before growing it back.
			scaleTweenID = moveTweenID = shadowTweenID = 0;
			StartCoroutine(PlayAppearAnimation(0));
		}

		public bool BlocksPathUntilActivated()
		{
			return true;
		}

		public override bool PostponeLevelCreation() { return true; }
    
		#region Save/Load

		public override byte[] SerializeBytes()
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(stream))
				{
					// Format version 2 is the version byte, the appear flag, both path endpoint
					// IDs, then the deactivation flag. DeserializeBytes reads each field only for
					// versions that wrote it.
					writer.Write((byte)2);
					writer.Write(appearAnimPlayed);
					writer.Write(ownerPathNodeA);
					writer.Write(ownerPathNodeB);
					writer.Write(shouldDeactivateRespawningLevel);
				}
				return stream.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes)
		{
			ownerPathNodeA = ownerPathNodeB = 0;
			shouldDeactivateRespawningLevel = false;
			// A single-byte buffer is the older format holding only the appear flag, where 1 means
			// played.
			if (bytes.Length == 1)
			{
				appearAnimPlayed = (bytes[0] == 1);
				return;
			}
			else
			{
				using (var stream = new MemoryStream(bytes))
				{
					using (var reader = new BinaryReader(stream))
					{
						int version = reader.ReadByte();
						appearAnimPlayed = reader.ReadBoolean();
						if (version >= 1)
						{
							ownerPathNodeA = reader.ReadInt32();
							ownerPathNodeB = reader.ReadInt32();
						}
						if (version >= 2)
						{
							shouldDeactivateRespawningLevel = reader.ReadBoolean();
						}
					}
				}
			}
			if (AdventureMap.HasInstance)
			{
				AdventureMap.Instance.NodeManager.RegisterLevelStarNode(this);
			}
			// Vector3.one has a magnitude of about 1.73. A node left at the completion tween's
			// 0.001 scale measures about 0.0017, so it is reset here.
			if (transform.localScale.magnitude < 0.9f)
			{
				// Prevent deserialisation bug where unplayed levelnode has scale
				// below 1 some times
				transform.localScale = new Vector3(1f, 1f, 1f);
			}
			// A node saved as deactivated stays hidden only while free roaming is still
			// restricted. Otherwise an active node replays its appear animation at once.
			if (shouldDeactivateRespawningLevel && GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming)
			{
				gameObject.SetActive(false);
			}
			else if (gameObject.activeSelf)
			{
				StartCoroutine(PlayAppearAnimation(0));
			}
		}

		#endregion
	}
}
