using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// Keeps the map's node and level star registries, decides whether an activated node queues a
	/// level, and respawns hidden level stars near the avatar.
	/// </summary>
	[DisallowMultipleComponent]
	public class MapNodeManager : MonoBehaviour
	{
		/// <summary>
		/// Returns the number of nodes on the map.
		/// </summary>
		public int NodeCount { get { return mapNodes.Count; } }

		/// <summary>
		/// Returns all the level star nodes this manager is holding (they are refreshed
		/// when moving around the map).
		/// </summary>
		public List<MapLevelNode> LevelStarNodes { get { return levelStarNodes; } }

		private AdventureMap _map;
		/// <summary>
		/// Looked up lazily and cached, so a manager without an AdventureMap component still
		/// registers nodes and just skips path refreshing.
		/// </summary>
		private AdventureMap Map
		{
			get
			{
				if (_map == null)
				{
					_map = GetComponent<AdventureMap>();
				}
				return _map;
			}
		}

		private List<MapNode> mapNodes = new List<MapNode>();
		private List<MapLevelNode> levelStarNodes = new List<MapLevelNode>();

		/// <summary>
		/// The first respawn check runs 5 seconds after start and then every 2 seconds.
		/// </summary>
		private float levelNodeSpawnTimer = 5f;

		/// <summary>
		/// Return a map node of a specific ID or null if not found.
		/// </summary>
		public MapNode FindMapNodeByID(int id)
		{
			foreach (MapNode mapNode in mapNodes)
			{
				if (mapNode.mapObjectID == id) return mapNode;
			}
			return null;
		}

		/// <summary>
		/// Returns a list containing all portal nodes on the map.
		/// </summary>
		public List<MapPortalNode> FindPortalNodes()
		{
			List<MapPortalNode> portalNodes = new List<MapPortalNode>();

			foreach (MapNode node in mapNodes)
			{
				MapPortalNode portal = node.GetComponent<MapPortalNode>();
				if (portal != null)
				{
					portalNodes.Add(portal);
				}
			}

			if (portalNodes.Count < 2)
			{
				Debug.LogWarning("Didn't find enough portal nodes on the map! There should be at least two!");
			}

			return portalNodes;
		}

		/// <summary>
		/// Returns a list containing all random activated nodes. These are usually not visible at the level
		/// start, but can be activated randomly by enemies roaming around the map.
		/// </summary>
		/// <param name="filterActivated">Should we filter an activated nodes out?</param>
		public List<MapRandomNode> FindRandomNodes(bool filterActivated = false)
		{
			// Stays null when nothing matches, so callers get null rather than an empty list.
			List<MapRandomNode> randomNodes = null;

			foreach (MapNode node in mapNodes)
			{
				MapRandomNode random = node.GetComponent<MapRandomNode>();
				if (random != null)
				{
					if (!filterActivated || !random.Activated)
					{
						if (randomNodes == null) randomNodes = new List<MapRandomNode>();
						randomNodes.Add(random);
					}
				}
			}

			return randomNodes;
		}

		/// <summary>
		/// Shared scratch list reused by every activation to avoid allocating; it is cleared before
		/// and after use.
		/// </summary>
		private static List<MapNodeState> nodeScripts = new List<MapNodeState>();

		/// <summary>
		/// Called when a single map node has been activated. This can happen either from mouse click
		/// or from avatar collision with the node.
		/// </summary>
		internal static void NodeActivated(SaveableMapObject node)
		{
			// Activations during a scene change are dropped, so neither level creation nor the
			// node states' OnActivate runs.
			if (AdventureMapLevelSelector.MapSceneIsChanging)
			{
				Debug.LogWarning("Map scene is currently changing, skipping node activation..");
				return;
			}

			nodeScripts.Clear();
			node.GetComponents<MapNodeState>(nodeScripts);

			// The node must query the adventure quest state whether
			// we should start the level or not (unless there is a
			// quest currently ongoing).
			bool shouldCreateLevel = true;
			QuestTrigger trigger = node.GetComponent<QuestTrigger>();
			// Only quest-end triggers can block the level: never while a quest is active, and
			// otherwise only when the quest is available.
			if (trigger != null && trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate)
			{
				if (AdventureState.Instance.QuestState.HasActiveQuest)
				{
					shouldCreateLevel = false;
				}
				else
				{
					shouldCreateLevel = !AdventureState.Instance.QuestState.QueryQuestAvailable(trigger);
				}
			}

			if (shouldCreateLevel)
			{
				// Any single node state can postpone the level; the remaining states are not
				// asked.
				foreach (MapNodeState state in nodeScripts)
				{
					if (state.PostponeLevelCreation())
					{
						shouldCreateLevel = false;
						break;
					}
				}
			}

			if (shouldCreateLevel)
			{
				// queue the level creation
				AdventureState.Instance.QueueLevelCreation(node);
			}

			// OnActivate runs on every node state even when no level was queued.
			foreach (MapNodeState state in nodeScripts)
			{
				state.OnActivate();
			}

			nodeScripts.Clear();
		}

		public void RegisterMapNode(MapNode node)
		{
			// Duplicates are ignored so the click listener is never added twice and one click
			// never activates the node twice.
			if (mapNodes.Contains(node))
			{
				return;
			}

			mapNodes.Add(node);
			MapObjectClickable click = node.GetComponentInChildren<MapObjectClickable>();
			if (click != null)
			{
				// The node is captured in the closure; unregistering does not remove this
				// listener.
				click.onClick.AddListener(delegate() { NodeActivated(node); });
			}

			if(Map != null)
			{
				Map.PathManager.RefreshPathsForNode(node);
			}
		}

		public bool UnregisterMapNode(MapNode node)
		{
			bool removed = mapNodes.Remove(node);
			return removed;
		}

		private void Update()
		{
			// Respawning only happens while free roaming is restricted.
			if(game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming)
			{
				levelNodeSpawnTimer -= Time.deltaTime;
				if(levelNodeSpawnTimer <= 0f)
				{
					levelNodeSpawnTimer = 2f;

					if(levelStarNodes.Count > 0 && AvatarNavigator.HasInstance)
					{
						Vector3 avatarPos = AvatarNavigator.Instance.transform.position;

						foreach(MapLevelNode level in levelStarNodes)
						{
							// This level should not be restricted by our custom logic. This is usually the next level on the route.
							if(level == null || level.gameObject.activeSelf)
							{
								continue;
							}

							Vector3 diff = avatarPos - level.transform.position;
							float sqrMag = diff.sqrMagnitude;

							// Squared distances: 2025 = 45 units and 400 = 20 units. A hidden star
							// arms once the avatar is over 45 units away and respawns once it
							// comes back within 20, so it cannot respawn while the avatar stays
							// near.
							if(!level.CanRespawn && sqrMag > 2025f)
							{
								level.CanRespawn = true;
							}
							else if(level.CanRespawn && sqrMag < 400f)
							{
								level.RespawnLevelNode();
							}
						}
					}
				}
			}
		}

		public void RegisterLevelStarNode(MapLevelNode level)
		{
			if (levelStarNodes.Contains(level))
			{
				return;
			}

			levelStarNodes.Add(level);
		}

		public bool UnregisterLevelStarNode(MapLevelNode level)
		{
			bool removed = levelStarNodes.Remove(level);
			return removed;
		}

		/// <summary>
		/// Compute the closest node (straight line) from the given real position.
		/// </summary>
		public MapNode FindClosestNode(Vector3 position)
		{
			// Returns null when no nodes are registered; ties keep the first node found.
			float bestSqrDist = float.MaxValue;
			MapNode closestNode = null;

			foreach (MapNode node in mapNodes)
			{
				Vector3 diff = node.transform.position - position;
				float sqrMag = diff.sqrMagnitude;
				if (sqrMag < bestSqrDist)
				{
					bestSqrDist = sqrMag;
					closestNode = node;
				}
			}

			return closestNode;
		}
	}
}
