/*
 * Tracks adventure-map quests for each map instance, decides when a quest may start, and saves
 * that state as a versioned binary blob in the player's progress. A quest trigger calls
 * BeginQuest, which runs QueryQuestAvailable to walk the path graph from the trigger
 * (TraceQuestEndGates, TraceQuestKeys), collect unused key and gate triggers and filter quest
 * assets by key count and completion history, then builds a Quest with key locations and a
 * shuffled key spawn queue. Spawned quest objects record their IDs in that Quest. EndQuest shows
 * the completion text and, in its callback, records the completion, spends key triggers, removes
 * quest objects, reopens path nodes and clears the active quest. SaveState and LoadState must
 * write and read fields in the same order. The DEBUG_LOG define keeps the PrintState calls in this
 * file compiled in.
 */
#define DEBUG_LOG

using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using QuateVia.player;
using QuateVia;
using Localization;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// One instance holds quest data for every map instance; its temporary collections are cleared
	/// and refilled by each query, so they only hold results of the latest call.
	/// </summary>
	public class QuestState
	{
		/// <summary>
		/// Written as the first byte by SaveState; LoadState reads questRegionCounter only when the
		/// stored version is at least 2, and only warns when the stored version is higher than
		/// this.
		/// </summary>
		const byte BIN_VERSION = 2;

		// Key: adventure map instance name
		Dictionary<string, QuestMapState> mapQuests = null;
		/// <summary>
		/// Quest ID to UTC tick time of completion. HaveCompletedQuest checks only the key, and the
		/// key is the quest ID rather than the map, so a completed quest is filtered out on every
		/// map.
		/// </summary>
		Dictionary<string, long> completedQuestTimes = null;
		/// <summary>
		/// Counts creation queries; a query goes on only when the value before incrementing is a
		/// multiple of QuestSpawnInterval. With interval 3, values 0, 3 and 6 pass while 1, 2, 4
		/// and 5 are skipped. Saved since version 2.
		/// </summary>
		int questRegionCounter;

		// Temporary lists for quest search
		List<MapPath> nodePaths = new List<MapPath>();
		/// <summary>
		/// Shared by the recursive trace calls so each path is followed once, which keeps loops in
		/// the path graph from recursing forever.
		/// </summary>
		HashSet<MapPath> checkedPaths = new HashSet<MapPath>();
		/// <summary>
		/// freeKeys and freeGates are passed by BeginQuest to QueryQuestAvailable as availableKeys
		/// and availableGates, which fills them when it creates a quest.
		/// </summary>
		HashSet<int> freeKeys = new HashSet<int>();
		HashSet<int> freeGates = new HashSet<int>();

		public QuestAssets questAssets;
		/// <summary>
		/// Filled by GetQuestAssetsAsList and filtered in place by QueryQuestAvailable; BeginQuest
		/// picks from what is left, so it depends on the query it just ran.
		/// </summary>
		List<QuestAsset> potentialQuests = null;
		List<int> freeGatesList = null;


		/// <summary>
		/// Quest assets come from the level selector when one exists; if none are found an error is
		/// logged and QueryQuestAvailable later returns false.
		/// </summary>
		public QuestState() {
			if (AdventureMapLevelSelector.HasInstance)
				questAssets = AdventureMapLevelSelector.Instance.questAssets;
			if (questAssets == null)
				Debug.LogError("Didn't find quest assets!");
			mapQuests = new Dictionary<string, QuestMapState>();
			completedQuestTimes = new Dictionary<string, long>();
		}

		public event DefaultDelegate questBeginEvent;
		public event DefaultDelegate questEndEvent;

		// Current map quest data
		public QuestMapState CurrentMapQuests {
			// Creates and stores an empty state the first time a map instance is asked for. With
			// no current map instance it returns a fresh object that is not stored, so anything
			// written to it is lost.
			get {
				if (string.IsNullOrEmpty(AdventureState.Instance.CurrentMapInstance)) {
					Debug.LogError("No current map instance, quests will not work properly!");
					return new QuestMapState();
				}
				QuestMapState mapQuestState = null;
				if (!mapQuests.TryGetValue(AdventureState.Instance.CurrentMapInstance, out mapQuestState)) {
					mapQuestState = new QuestMapState();
					mapQuests[AdventureState.Instance.CurrentMapInstance] = mapQuestState;
				}
				return mapQuestState;
			}
		}

		public Quest ActiveQuest {
			get {
				// Returns null without an adventure map or map instance; otherwise reading this
				// may add an empty entry for the current map through CurrentMapQuests.
				if (AdventureMap.HasInstance == false || string.IsNullOrEmpty(AdventureState.Instance.CurrentMapInstance))
					return null;
				QuestMapState mapQuestState = CurrentMapQuests;
				return mapQuestState.activeQuest;
			}
		}

		public bool HasActiveQuest {
			get { return ActiveQuest != null; }
		}

		/// <summary>
		/// Checks, in order, the quest setting, a scene change, levels played, the region interval
		/// and quest assets, then traces gates and keys around the trigger node and filters the
		/// quest assets. With willCreateQuest it also advances the region counter, copies found
		/// keys and gates into the given sets and requires exactly one end gate. Returns true when
		/// at least one quest asset is left.
		/// </summary>
		public bool QueryQuestAvailable(QuestTrigger trigger, bool willCreateQuest = false, HashSet<int> availableKeys = null, HashSet<int> availableGates = null) {
			if (QuateVia.game.GameSettings.adventureMapSettings.EnableQuests == false)
				return false;
			
			// This probably should not'be necessary, but nevermind..
			if (AdventureMapLevelSelector.MapSceneIsChanging)
				return false;

			// How many levels played before the first quest...
			if (player.PlayerHandler.CurrentPlayer != null) {
				// The player must have passed at least this many levels; zero or a negative value
				// turns the check off.
				int requiredLevels = QuateVia.game.GameSettings.adventureMapSettings.RequireLevelsPlayedBeforeQuests;
				if (requiredLevels > 0	&& player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed() < requiredLevels)
					return false;
			}

			// Only try quests on some quest regions
			int currentRegion = questRegionCounter;
			// The counter moves only on creation queries, and currentRegion was read before the
			// increment, so the interval check uses the old value.
			if (willCreateQuest) {
				questRegionCounter++;
				Log("<color=orange>QUEST REGION increasing to: " + questRegionCounter + "</color>");
			}
			if (currentRegion % QuateVia.game.GameSettings.adventureMapSettings.QuestSpawnInterval != 0) {
				Log("Skipping quest region this time, counter: " + currentRegion);
				return false;
			}

			if (questAssets == null)
				return false;

			// The trigger's IdentifiableMapObject ID is the start node for both traces.
			int nodeID = trigger.GetComponent<IdentifiableMapObject>().mapObjectID;
			AdventureMap map = AdventureMap.Instance;

			nodePaths.Clear();
			checkedPaths.Clear();
			HashSet<int> endGates = null;

			// In locks, we already know which way we came..
			if (trigger.questGatePair != null) {
				// NOTE: reentering a quest lock shouldn't happen by game logic, but may happen legitimately
				// i.e. when the gate lock is rolled, and player walks a few steps backwards and re-enters
				if (trigger.questGatePair.TriggerUsed)
					return false;
				// For a trigger paired with a gate, that gate is the only end gate and no end-gate
				// trace runs, so nodePaths stays empty until it is filled just below.
				endGates = new HashSet<int>();
				endGates.Add(trigger.questGatePair.GetComponent<IdentifiableMapObject>().mapObjectID);
			} else {
				map.PathManager.GetAllPathsForNode(nodeID, ref nodePaths);
				// Starts with no key found and a start node of 0, which makes the trigger node the
				// start; debug line drawing is on for creation queries. checkedPaths is then
				// cleared so the key trace can walk the same paths.
				endGates = TraceQuestEndGates(map, nodeID, nodePaths, ref checkedPaths, false, 0, willCreateQuest);
				checkedPaths.Clear();
			}
			if (nodePaths.Count <= 0)
				map.PathManager.GetAllPathsForNode(nodeID, ref nodePaths);
			// The fifth argument is the debug flag, so creation queries also draw the key trace.
			var questKeys = TraceQuestKeys(map, nodeID, nodePaths, ref checkedPaths, willCreateQuest);

			Log("FOUND " + questKeys.Count + " free keys, and " + endGates.Count + " gates.");

			// The sets are filled before the gate count checks, so BeginQuest gets them even when
			// this query then fails.
			if (willCreateQuest) {
				if (availableGates != null) {
					availableGates.Clear();
					availableGates.UnionWith(endGates);
				}
				if (availableKeys != null) {
					availableKeys.Clear();
					availableKeys.UnionWith(questKeys);
				}

				// Only creation queries require exactly one end gate; zero or several make the
				// query fail, and several are logged with their map objects.
				if (endGates.Count <= 0) {
					Debug.LogError("No end gate found!");
					return false;
				}
				if (endGates.Count > 1) {
					Debug.LogError("Too many end gates found, check map path structure! Gates:");
					foreach (var endGate in endGates)
						Debug.LogWarning(" - gate ID " + endGate, map.FindMapObjectByID(endGate).gameObject);
					return false;
				}
			}
			
			// Now find all quests with lock in here
			questAssets.GetQuestAssetsAsList(ref potentialQuests);
			// Walks backwards so RemoveAt does not shift items not yet checked. With 2 free keys
			// found, a quest whose KeyCount is 3 is removed; a quest that needs its lock visited
			// is removed when no end gate exists.
			for (int i = potentialQuests.Count - 1; i >= 0; i--) {
				if (potentialQuests[i].KeyCount > questKeys.Count)
					potentialQuests.RemoveAt(i);
				else if (potentialQuests[i].lockMustBeVisited && endGates.Count <= 0)
					potentialQuests.RemoveAt(i);
			}
			nodePaths.Clear();
			checkedPaths.Clear();

			// Next, check quest availability
			if (potentialQuests.Count > 0) {
				var mapQuestState = CurrentMapQuests;
				for (int i = potentialQuests.Count - 1; i >= 0; i--) {
					// Quests completed before on any map are removed.
					if (HaveCompletedQuest(potentialQuests[i].questId))
							potentialQuests.RemoveAt(i);
				}
			}

			// A null choice makes the query fail; the chosen quest is not kept here, and
			// BeginQuest asks the chooser again.
			if (QuateVia.game.GameSettings.adventureMapSettings.questChooser != null) {
				var chosenQuest = QuateVia.game.GameSettings.adventureMapSettings.questChooser.ChooseQuest(potentialQuests);
				if (chosenQuest == null) return false;
			}

			return potentialQuests.Count > 0;
		}

		/// <summary>
		/// On a failed query a paired quest gate is marked used, so entering it again does not
		/// query again. On success the top-ranked or chosen asset becomes the map's active quest,
		/// with the single traced end gate and the free key locations.
		/// </summary>
		public bool BeginQuest(QuestTrigger trigger) {
			// On false, check if we have free keys and stuff but don't create quest..
			if (QueryQuestAvailable(trigger, true, freeKeys, freeGates) == false) {
				if (trigger.questGatePair != null)
					trigger.questGatePair.TriggerUsed = true;
				return false;
			}
			Log("POTENTIAL QUESTS:" + "\nFree keys: " + freeKeys.Count + ", gates: " + freeGates.Count);
			
			var mapQuestState = CurrentMapQuests;
			// The count check in the query leaves exactly one gate here, which becomes the end
			// gate.
			freeGatesList = new List<int>(freeGates);

			// Shuffling before sorting by ascending questPriority puts equal-priority quests in
			// random order, and the lowest priority value comes first.
			if (potentialQuests.Count > 1) {
				potentialQuests.Shuffle();
				potentialQuests.Sort(delegate(QuestAsset a, QuestAsset b) {
					return a.questPriority - b.questPriority;
				});
			}
			potentialQuests.PrintList("\n");
			QuestAsset questAsset = potentialQuests[0];
			// A configured chooser replaces the first-ranked pick.
			if (QuateVia.game.GameSettings.adventureMapSettings.questChooser != null) {
				questAsset = QuateVia.game.GameSettings.adventureMapSettings.questChooser.ChooseQuest(potentialQuests);
				if (questAsset == null) return false;
			}

			// Fail safe, don't create the quest if the assets are messy..
			if (questAsset.VerifyAssets() == false)
				return false;

			// CurrentPhase is set before any quest object is spawned, so the ReadyToStart
			// notification reaches no objects at this point.
			Quest quest = new Quest() {
				CurrentPhase = QuestPhase.ReadyToStart,
				asset = questAsset,
				questBeginNodeID = trigger.GetComponent<IdentifiableMapObject>().mapObjectID,
				endGateNodeID = freeGatesList[0],
				keyLocations = new List<int>(freeKeys)
			};
			mapQuestState.activeQuest = quest;
			// Populate key spawning queue
			quest.keySpawnQueue = new List<bool>(quest.keyLocations.Count);
			for (int i = 0; i < quest.keyLocations.Count; i++)
				quest.keySpawnQueue.Add((i < questAsset.KeyCount));
			quest.keySpawnQueue.Shuffle();

			if (questBeginEvent != null)
				questBeginEvent();

			Debug.Log("QUEST STARTED: " + quest.asset.questId + " in " + AdventureState.Instance.CurrentMapInstance);

			return true;
		}

		/// <summary>
		/// Requires an active quest. When the quest needs its lock visited and the end gate is
		/// still unused, the gate node is activated so the lock spawns. All bookkeeping runs in the
		/// text callback, which runs at once when the completion text is empty.
		/// </summary>
		public void EndQuest(GameObject questObject) {
			if (ActiveQuest.asset.lockMustBeVisited) {
				IdentifiableMapObject endGate = AdventureMap.Instance.FindMapObjectByID(ActiveQuest.endGateNodeID);
				if (endGate != null) {
					QuestTrigger trigger = endGate.GetComponentInChildren<QuestTrigger>();
					if (trigger == null)
						Debug.LogWarning("Didn't find QuestTrigger in end gate object " + endGate);
					// Force end gate to spawn
					else if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate && trigger.TriggerUsed == false) {
						Log("Force quest lock to spawn..");
						trigger.GetComponent<MapRandomNode>().OnActivate();
					}
				}
			}

			// Display quest completion text (and grant reward afterwards)
			DisplayQuestText(ActiveQuest.asset.GetCompletionText(), null, questObject, () => {
				// Save quest completed state!
				long timestamp = DateTime.UtcNow.Ticks;
				var mapQuestState = CurrentMapQuests;
				// A later completion of the same quest overwrites the earlier time.
				completedQuestTimes[ActiveQuest.asset.questId] = timestamp;

				// The phase change notifies quest objects of completion before they are removed
				// below.
				ActiveQuest.CurrentPhase = QuestPhase.Completed;
				Debug.Log("QUEST COMPLETED: " + ActiveQuest.asset.questId);

				// Mark all key triggers as spent..
				if (ActiveQuest.keyLocations.Count > 0) {
					// Spent key triggers are skipped by both traces, so they are not offered to
					// later quests.
					foreach (int keyID in ActiveQuest.keyLocations) {
						IdentifiableMapObject trigger = AdventureMap.Instance.FindMapObjectByID(keyID);
						if (trigger != null) {
							QuestTrigger questTrigger = trigger.GetComponent<QuestTrigger>();
							if (questTrigger != null) {
								Log("Marking key location used: " + trigger.gameObject);
								questTrigger.TriggerUsed = true;
							}
						}
					}
				}

				// Destroy quest map objects
				HashSet<int> nodesToDestroy = new HashSet<int>();
				AdventureMap map = AdventureMap.Instance;
				// A missing object still gets its path node reopened, and a lock object's node is
				// always reopened. Objects marked to persist are kept and flagged as completed;
				// all others are removed from the map record and destroyed.
				foreach (var objectID in ActiveQuest.questObjectIDs) {
					int pathNodeID = ActiveQuest.GetPathNodeID(objectID);
					IdentifiableMapObject questMapObject = map.FindMapObjectByID(objectID);
					if (questMapObject == null) {
						nodesToDestroy.Add(pathNodeID);
						continue;
					}
					GameObject questGameObject = questMapObject.gameObject;
					QuestLockObject lockObject = questGameObject.GetComponent<QuestLockObject>();
					if (lockObject != null) {
						// Unlock spawn object regardless of persist setting, so the node gets opened
						nodesToDestroy.Add(pathNodeID);
					}

					QuestObject questLogic = questGameObject.GetComponent<QuestObject>();
					if (questLogic != null && questLogic.persistAfterQuestCompletion) {
						questLogic.QuestCompleted = true;
						Log(" -- leaving quest object " + questGameObject);
						continue;
					}

					Log(" -- deleting " + questGameObject);
					map.DeleteMapObject(objectID);
					if (questGameObject != null)
						GameObject.Destroy(questGameObject);
				}
				// The node where the quest began is always reopened.
				nodesToDestroy.Add(ActiveQuest.questBeginNodeID);

				foreach (var nodeID in nodesToDestroy) {
					Log(" -- opening node " + nodeID);
					map.PathManager.CreateLevelNodes(nodeID, 0.08f, 8);
				}

				map.PathManager.BakeNavMesh(0.1f);

				// Reads the asset before the active quest is cleared below; ActiveQuest is used
				// throughout this callback, so clearing has to come last.
				var questAsset = mapQuestState.activeQuest.asset;
				if (questAsset.showCompletionBanner) {
					QuestCompletionBanner.Open(questAsset.delayCompletionBanner, questAsset.rewardType);
				}

				mapQuestState.activeQuest = null;

				if (questEndEvent != null)
					questEndEvent();
			});
		}

		/// <summary>
		/// Only checks that the active quest has a lock prefab, logging an error when it has none.
		/// </summary>
		public bool GetLock(QuestTrigger trigger) {
			if (ActiveQuest.asset.questLockPrefab == null) {
				Debug.LogError("Quest lock prefab not set for " + ActiveQuest.asset + "!", ActiveQuest.asset);
				return false;
			}
			return true;
		}

		/// <summary>
		/// keyLocations and keySpawnQueue are parallel lists from BeginQuest: the trigger's
		/// position in keyLocations selects its entry in the queue. A trigger that is not a key
		/// location gets false.
		/// </summary>
		public bool WillSpawnKeyHere(QuestTrigger trigger) {
			if (ActiveQuest.asset.KeyCount == 0 || ActiveQuest.keyLocations.Count <= 0)
				return false;
			int keyLocationIndex = ActiveQuest.keyLocations.IndexOf(trigger.GetComponent<IdentifiableMapObject>().mapObjectID);
			if (keyLocationIndex < 0)
				return false;
			if (keyLocationIndex < 0 || keyLocationIndex >= ActiveQuest.keySpawnQueue.Count) {
				Debug.LogErrorFormat("Error in quest key spawning? keyLocationIndex:{0}, trigger ID:{1}, quest:{2}, key locations:{3}, key spawn queue:{4}",
					keyLocationIndex, trigger.GetComponent<IdentifiableMapObject>().mapObjectID, ActiveQuest.asset.questId, ActiveQuest.keyLocations.ListToString("|"), ActiveQuest.keySpawnQueue.ListToString("|"));
				return false;
			}
			return ActiveQuest.keySpawnQueue[keyLocationIndex];
		}

		/// <summary>
		/// Stops once KeyCount keys have spawned or when this location gets no key. Picks the first
		/// unspawned key in asset order, or a random one when randomKeyOrder is set, and records it
		/// in spawnedKeys so each key spawns once.
		/// </summary>
		public QuestKeyInfo GetNextKey(QuestTrigger trigger) {
			if (ActiveQuest.spawnedKeys.Count >= ActiveQuest.asset.KeyCount)
				return null;
			if (WillSpawnKeyHere(trigger) == false)
				return null;
			
			QuestAsset questAsset = ActiveQuest.asset;
			var unspawnedKeys = new List<string>(questAsset.questKeys.Length);
			foreach (var keyInfo in questAsset.questKeys) {
				if (ActiveQuest.spawnedKeys.Contains(keyInfo.keyID))
					continue;
				unspawnedKeys.Add(keyInfo.keyID);
			}
			if (unspawnedKeys.Count <= 0) {
				Debug.LogWarning("No unspawned keys left?");
				return null;
			}

			if (questAsset.randomKeyOrder)
				unspawnedKeys.Shuffle();
			QuestKeyInfo keyInfoReturn = ActiveQuest.asset.GetQuestKeyInfo(unspawnedKeys[0]);
			ActiveQuest.spawnedKeys.Add(keyInfoReturn.keyID);

			return keyInfoReturn;
		}

		/// <summary>
		/// Drops all quest data for that map instance, including its active quest.
		/// </summary>
		public void DeleteQuestDataForMap(string mapInstance) {
			mapQuests.Remove(mapInstance);
		}

		/// <summary>
		/// Stored as a byte in Quest.Serialize, so the numbers must stay as they are;
		/// NeedToOpenLock is 5 and Completed is 4, and declaration order has no effect.
		/// </summary>
		public enum QuestPhase : byte {
			None					= 0,
			ReadyToStart			= 1,
			InProgress				= 2,
			ReadyToTurnIn			= 3,
			NeedToOpenLock			= 5,
			Completed				= 4
		}

		/// <summary>
		/// Runtime and saved data of one active quest. SpawnQuestObject appends to questObjectIDs
		/// and pathNodeIDs, which GetPathNodeID reads as parallel lists.
		/// </summary>
		public class Quest
		{
			public QuestAsset asset;
			public List<int> questObjectIDs = new List<int>();
			public List<int> pathNodeIDs = new List<int>();

			QuestPhase _currentPhase = QuestPhase.None;
			public QuestPhase CurrentPhase {
				get { return _currentPhase; }
				// HandleQuestPhaseChanged runs only when the value really changes, but
				// questStateChangedEvent fires on every assignment, even of the same phase.
				set {
					bool phaseChanged = _currentPhase != value;
					_currentPhase = value;
					if (phaseChanged)
						HandleQuestPhaseChanged();
					if (questStateChangedEvent != null)
						questStateChangedEvent();
				}
			}
			public int questBeginNodeID;
			public int introObjectID;
			public Dictionary<string, bool> keyStates = new Dictionary<string, bool>();
			public List<string> spawnedKeys = new List<string>();
			public List<int> keyLocations = new List<int>();
			public List<bool> keySpawnQueue;
			public int endGateNodeID;

			public event DefaultDelegate questStateChangedEvent;
			public event DefaultDelegate keyCollectedEvent;

			/// <summary>
			/// A key with no recorded state counts as not completed.
			/// </summary>
			public bool IsKeyCompleted(string keyID) {
				bool value = false;
				keyStates.TryGetValue(keyID, out value);
				return value;
			}

			/// <summary>
			/// Checks every key of the asset; an asset with no keys gives true.
			/// </summary>
			public bool AreAllKeysCompleted() {
				foreach (var key in asset.questKeys) {
					if (IsKeyCompleted(key.keyID) == false)
						return false;
				}
				return true;
			}

			/// <summary>
			/// Delegate equality compares target and method, so this tells whether the same handler
			/// is already subscribed.
			/// </summary>
			public bool HaveQuestStateListener(DefaultDelegate prospectiveHandler) {
				if (questStateChangedEvent != null) {
					foreach (Delegate delg in questStateChangedEvent.GetInvocationList()) {
						if (delg == (Delegate)prospectiveHandler) {
							return true;
						}
					}
				}
				return false;
			}

			public bool HaveKeyCollectedListener(DefaultDelegate prospectiveHandler) {
				if (keyCollectedEvent != null) {
					foreach (Delegate delg in keyCollectedEvent.GetInvocationList()) {
						if (delg == (Delegate)prospectiveHandler) {
							return true;
						}
					}
				}
				return false;
			}

			public void NotifyReadyToStart() {
				NotifyQuestObjects(q => q.onQuestReadyToStart.Invoke());
			}

			public void NotifyKeyCollected() {
				NotifyQuestObjects(q => q.onKeyCollected.Invoke());
				if (keyCollectedEvent != null)
					keyCollectedEvent();
			}

			public void NotifyAllKeysCollected() {
				NotifyQuestObjects(q => q.onAllKeysCollected.Invoke());
			}

			public void NotifyNeedToVisitLock() {
				NotifyQuestObjects(q => q.onNeedToOpenLock.Invoke());
			}

			public void NotifyQuestCompleted() {
				NotifyQuestObjects(q => q.onQuestCompleted.Invoke());
			}

			/// <summary>
			/// Maps the new phase to a notification for quest objects; None and InProgress send
			/// none, and nothing is sent without an adventure map.
			/// </summary>
			void HandleQuestPhaseChanged() {
				if (AdventureMap.HasInstance == false)
					return;

				Log("<color=yellow> QUEST PHASE CHANGED --> " + _currentPhase + "</color>");

				switch (_currentPhase) {
					case QuestPhase.ReadyToStart: {
							NotifyReadyToStart();
							break;
						}
					case QuestPhase.ReadyToTurnIn: {
							NotifyAllKeysCollected();
							break;
						}
					case QuestPhase.NeedToOpenLock: {
							NotifyNeedToVisitLock();
							break;
						}
					case QuestPhase.Completed: {
							NotifyQuestCompleted();
							break;
						}
					default: {
							break;
						}
				}
			}

			/// <summary>
			/// Map objects that no longer exist, or have no QuestObject, are skipped.
			/// </summary>
			void NotifyQuestObjects(Action<QuestObject> action) {
				if (AdventureMap.HasInstance == false || action == null)
					return;
				foreach (int objectID in questObjectIDs) {
					IdentifiableMapObject mapObject = AdventureMap.Instance.FindMapObjectByID(objectID);
					if (mapObject != null) {
						QuestObject questObject = mapObject.GetComponent<QuestObject>();
						if (questObject != null)
							action(questObject);
					}
				}
			}

			internal QuestKeyInfo GetQuestKeyInfo(string keyID) {
				if (asset != null)
					return asset.GetQuestKeyInfo(keyID);
				return null;
			}

			/// <summary>
			/// Returns 0 when the object ID is not in the list.
			/// </summary>
			public int GetPathNodeID(int questObjectID) {
				int index = questObjectIDs.IndexOf(questObjectID);
				if (index >= 0)
					return pathNodeIDs[index];
				return 0;
			}

			/// <summary>
			/// Must write fields in exactly the order Deserialize reads them; the key state count
			/// is written as a ushort.
			/// </summary>
			public void Serialize(BinaryWriter writer) {
				writer.Write(asset.questId);
				writer.Write((byte)CurrentPhase);
				writer.Write(questBeginNodeID);
				writer.Write(introObjectID);
				MapSerialization.WriteIntList(writer, questObjectIDs);
				MapSerialization.WriteIntList(writer, pathNodeIDs);

				writer.Write((ushort)keyStates.Count);
				if (keyStates.Count > 0) {
					foreach (var kvp in keyStates) {
						writer.Write(kvp.Key);
						writer.Write(kvp.Value);
					}
				}

				MapSerialization.WriteStringList(writer, spawnedKeys);
				MapSerialization.WriteBoolList(writer, keySpawnQueue);

				writer.Write(endGateNodeID);
				MapSerialization.WriteIntList(writer, keyLocations);
			}

			/// <summary>
			/// The asset is looked up by ID in the quest assets of AdventureState's QuestState; an
			/// unknown ID logs an error and leaves asset null, which CheckForBrokenQuests treats as
			/// an error.
			/// </summary>
			public void Deserialize(BinaryReader reader, int version) {
				string questID = reader.ReadString();
				asset = AdventureState.Instance.QuestState.questAssets.GetQuestAsset(questID);
				if (asset == null)
					Debug.LogError("Didn't find quest asset with ID " + questID);
				// Sets the backing field, not CurrentPhase, so loading fires no phase
				// notifications or events.
				_currentPhase = (QuestPhase)reader.ReadByte();
				questBeginNodeID = reader.ReadInt32();
				introObjectID = reader.ReadInt32();
				questObjectIDs = MapSerialization.ReadIntList(reader);
				pathNodeIDs = MapSerialization.ReadIntList(reader);

				// keyStates is cleared and refilled, while the list fields are replaced by freshly
				// read lists.
				keyStates.Clear();
				int count = reader.ReadUInt16();
				for (int i = 0; i < count; i++) {
					string keyID = reader.ReadString();
					bool value = reader.ReadBoolean();
					keyStates[keyID] = value;
				}

				spawnedKeys = MapSerialization.ReadStringList(reader);
				keySpawnQueue = MapSerialization.ReadBoolList(reader);

				endGateNodeID = reader.ReadInt32();
				keyLocations = MapSerialization.ReadIntList(reader);
			}

			/// <summary>
			/// Spawns the intro prefab like any quest object and also remembers its map object ID.
			/// </summary>
			public GameObject SpawnIntro(Transform spawner, AdventureMap map) {
					GameObject intro = SpawnQuestObject(asset.questIntroPrefab, spawner, map);
					introObjectID = intro.GetComponent<IdentifiableMapObject>().mapObjectID;
					return intro;
			}

			/// <summary>
			/// Casts a ray from 5 units above the spawner straight down over up to 50 units against
			/// the Terrain layer; on a hit the object sits on the terrain plus any PlaceOnTerrain
			/// offset, otherwise at the spawner's position. The object is parented under the map's
			/// level node holder.
			/// </summary>
			public GameObject SpawnQuestObject(GameObject prefab, Transform spawner, AdventureMap map) {
				Vector3 position = spawner.position;
				RaycastHit hit;
				int terrainMask = 1 << LayerMask.NameToLayer("Terrain");
				if (Physics.Raycast(position + new Vector3(0f, 5f, 0f), Vector3.down, out hit, 50f, terrainMask)) {
					position = hit.point;
					PlaceOnTerrain terrainPlacer = prefab.GetComponent<PlaceOnTerrain>();
					if (terrainPlacer != null)
						position += terrainPlacer.offset;
				}

				GameObject spawnedQuestObject = DynamicMapObject.InstantiatePrefab(prefab, map);
				spawnedQuestObject.transform.SetParent(map.levelNodesHolder.transform, false);
				spawnedQuestObject.transform.position = position;
				QuestObject questObject = spawnedQuestObject.GetComponent<QuestObject>();
				if (questObject == null)
					Debug.LogError("Quest object '" + prefab + "' needs to have QuestObject-script!", prefab);
				else {
					questObject.QuestID = asset.questId;
					int pathNodeID = spawner.GetComponent<IdentifiableMapObject>().mapObjectID;
					questObject.QuestPathNodeID = pathNodeID;
					// The spawner's node is recorded so EndQuest and CheckForBrokenQuests can
					// reopen it later.
					pathNodeIDs.Add(pathNodeID);
				}

				int questObjectID = spawnedQuestObject.GetComponent<IdentifiableMapObject>().mapObjectID;
				questObjectIDs.Add(questObjectID);

				return spawnedQuestObject;
			}

		}

		/// <summary>
		/// Holds at most one active quest for one map instance.
		/// </summary>
		public class QuestMapState
		{
			public Quest activeQuest;

			public QuestMapState() {
				activeQuest = null;
			}

			internal void Serialize(BinaryWriter writer) {
				// A presence flag comes first so a map with no active quest round-trips as null.
				writer.Write(activeQuest != null);
				if (activeQuest != null)
					activeQuest.Serialize(writer);
			}

			internal void Deserialize(BinaryReader reader, int version) {
				bool active = reader.ReadBoolean();
				if (active) {
					activeQuest = new Quest();
					activeQuest.Deserialize(reader, version);
				}
			}
		}

		/// <summary>
		/// Depth-first walk from nodeID that goes on only through empty and random nodes, stops at
		/// quest gates and collects unused key triggers; other node types neither add anything nor
		/// are passed. A neighbour with one path or fewer is a dead end: a key on it is still
		/// collected, but the walk does not go past it.
		/// </summary>
		public HashSet<int> TraceQuestKeys(AdventureMap map, int nodeID, List<MapPath> nodePaths, ref HashSet<MapPath> checkedPaths, bool debug = false) {
			if (checkedPaths == null)
				checkedPaths = new HashSet<MapPath>();

			HashSet<int> questKeyTriggers = new HashSet<int>();
			foreach (var path in nodePaths) {
				if (checkedPaths.Contains(path))
					continue;

				checkedPaths.Add(path);

				// The neighbour is the path end that is not the current node.
				var otherNode = path.fromID == nodeID ? path.to : path.from;
				if (otherNode == null)
					throw new System.NullReferenceException("Found null-node in a path! Check paths in path manager; offending path is " + path);

				if (debug)
					Debug.DrawLine(path.from.transform.position + Vector3.up, path.to.transform.position + Vector3.up, Color.white, 5f);

				if (otherNode.Type == NodeType.EmptyNode || otherNode.Type == NodeType.RandomNode) {

					if (otherNode.Type != NodeType.EmptyNode) {
						QuestTrigger trigger = otherNode.GetComponent<QuestTrigger>();
						if (trigger != null) {
							// Don't pass locks or quest starts!
							if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate)
								continue;
							else if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestKey && !trigger.TriggerUsed)
								questKeyTriggers.Add(trigger.GetComponent<IdentifiableMapObject>().mapObjectID);
						}
					}

					// A new list per level, because the caller's nodePaths is still being
					// enumerated.
					var newNextPaths = new List<MapPath>();
					map.PathManager.GetAllPathsForNode(otherNode.mapObjectID, ref newNextPaths);
					
					// Next node is a dead-end
					if (newNextPaths.Count <= 1)
						continue;

					questKeyTriggers.UnionWith(TraceQuestKeys(map, otherNode.mapObjectID, newNextPaths, ref checkedPaths, debug));
				}
			}
			return questKeyTriggers;
		}

		/// <summary>
		/// Walks like TraceQuestKeys but carries keyFound: an unused gate counts as an end gate
		/// only if an unused key was passed earlier. keyFound is a value parameter, so a key seen
		/// on one path carries on to later paths in the same loop and into deeper calls, but not
		/// back to callers. Example: from start S to E, where E links to K (key) and then G (gate),
		/// G is added only if the E–K path comes before E–G. Any path touching the start node
		/// resets keyFound.
		/// </summary>
		public HashSet<int> TraceQuestEndGates(AdventureMap map, int nodeID, List<MapPath> nodePaths, ref HashSet<MapPath> checkedPaths, bool keyFound = false, int startNodeID = 0, bool debug = false) {
			if (checkedPaths == null)
				checkedPaths = new HashSet<MapPath>();

			HashSet<int> questEndGates = new HashSet<int>();
			if (startNodeID == 0)
				startNodeID = nodeID;
			foreach (var path in nodePaths) {
				if (checkedPaths.Contains(path))
					continue;

				checkedPaths.Add(path);

				var otherNode = path.fromID == nodeID ? path.to : path.from;
				if (otherNode == null)
					throw new System.NullReferenceException("Found null-node in a path! Check paths in path manager; offending path is " + path);

				// Rule out key if we're back at the starting junction, as we can't reach the lock without passing it..
				if (path.fromID == startNodeID || path.toID == startNodeID)
					keyFound = false;

				if (debug)
					Debug.DrawLine(path.from.transform.position + Vector3.up, path.to.transform.position + Vector3.up, Color.white, 5f);

				if (otherNode.Type == NodeType.EmptyNode || otherNode.Type == NodeType.RandomNode) {

					if (otherNode.Type != NodeType.EmptyNode) {
						QuestTrigger trigger = otherNode.GetComponent<QuestTrigger>();
						if (trigger != null) {
							// Add as end gate (don't pass through!) if we already found a key anywhere before the lock
							if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate) {
								// Gates are never passed through, whether or not they are added.
								if (trigger.TriggerUsed == false && keyFound == true)
									questEndGates.Add(trigger.GetComponent<IdentifiableMapObject>().mapObjectID);
								continue;
							}
							else if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestKey && !trigger.TriggerUsed)
								keyFound = true;
						}
					}

					var newNextPaths = new List<MapPath>();
					map.PathManager.GetAllPathsForNode(otherNode.mapObjectID, ref newNextPaths);
					
					// Next node is a dead-end
					if (newNextPaths.Count <= 1)
						continue;

					questEndGates.UnionWith(TraceQuestEndGates(map, otherNode.mapObjectID, newNextPaths, ref checkedPaths, keyFound, startNodeID, debug));
				}
			}
			return questEndGates;
		}

		/// <summary>
		/// Aborts the active quest when its asset is missing or fails verification, or when a quest
		/// object is missing or in error. The abort destroys the objects that remain, reopens their
		/// nodes and the begin node, rebakes the nav mesh and clears the quest without recording it
		/// as completed.
		/// </summary>
		public void CheckForBrokenQuests() {
			// Just in case some mods leave stray data in map; check that quest state matches with map elements..
			if (HasActiveQuest) {
				bool causedError = false;
				if (ActiveQuest.asset == null)
					causedError = true;
				else if (!ActiveQuest.asset.VerifyAssets()) {
					Debug.LogWarning("Quest asset prefab references are not valid, gamespecific quest?");
					causedError = true;
				}
				var map = AdventureMap.Instance;
				if (!causedError) {
					foreach (var objectID in ActiveQuest.questObjectIDs) {
						IdentifiableMapObject obj = map.FindMapObjectByID(objectID);
						if (obj == null) {
							Debug.LogWarning("Quest " + ActiveQuest.asset.questId + " object with ID " + objectID + " is missing!");
							causedError = true;
							break;
						}
						QuestObject questObject = obj.GetComponent<QuestObject>();
						if (questObject != null) {
							if (questObject.QuestInError == true) {
								Debug.LogWarning("Quest " + ActiveQuest.asset.questId + " object " + obj + " is in error!");
								causedError = true;
								break;
							}
						}
					}
				}
				if (causedError) {
					Debug.Log("Current map: " + map.SaveName + ", active quest: " + ((ActiveQuest.asset != null) ? ActiveQuest.asset.questId : "(missing!)"));
					Debug.LogError("Quest state is in error, aborting the quest..");
					HashSet<int> nodesToClose = new HashSet<int>();
					foreach (var questObjectID in ActiveQuest.questObjectIDs) {
						IdentifiableMapObject obj = map.FindMapObjectByID(questObjectID);
						if (obj != null) {
							map.DeleteMapObject(questObjectID);
							UnityEngine.Object.Destroy(obj.gameObject);
						}
						nodesToClose.Add(ActiveQuest.GetPathNodeID(questObjectID));
					}
					nodesToClose.Add(ActiveQuest.questBeginNodeID);
					foreach (var nodeID in nodesToClose) {
						map.PathManager.CreateLevelNodes(nodeID, 0.08f, 8);
					}
					map.PathManager.BakeNavMesh(true);
					CurrentMapQuests.activeQuest = null;
				}
			}
		}

		/// <summary>
		/// Only presence counts; the stored time is not checked.
		/// </summary>
		public bool HaveCompletedQuest(string questID) {
			return completedQuestTimes.ContainsKey(questID);
		}

		/// <summary>
		/// Calls to this are dropped unless DEBUG_LOG is defined where they are made, as it is at
		/// the top of this file.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_LOG")]
		public void PrintState() {
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<color=lime>QUEST STATE:</color>");
				foreach (var kvp in mapQuests) {
					sb.Append(" - " + kvp.Key + ": ");

					var quest = kvp.Value.activeQuest;
					if (quest != null) {
						sb.AppendFormat(" active quest={0}, phase={1}, spawned keys=[{2}], intro ID={3}", 
							quest.asset != null ? quest.asset.questId : "(missing!)",
							quest.CurrentPhase, 
							quest.spawnedKeys.ListToString(","), 
							quest.introObjectID);
					}
					else
						sb.Append("(no active quest)");
					sb.AppendLine();
				}
			sb.AppendLine();

			sb.AppendLine("<color=lime>QUEST_COMPLETION_TIMESTAMPS:</color>");
			foreach (var kvp in completedQuestTimes) {
				sb.Append(" - " + kvp.Key + ": " + kvp.Value);
				sb.AppendLine();
			}

			ErrorLog.LogWithoutConsole(sb.ToString());
		}
		
		/// <summary>
		/// Layout: version byte, map count as ushort, then each map name followed by its
		/// QuestMapState, completion count as ushort with string and long pairs, then the region
		/// counter as an int. The blob is stored with a setting that does not trigger a save to the
		/// server.
		/// </summary>
		public void SaveState() {
			using (var ms = new MemoryStream()) {
				using (var writer = new BinaryWriter(ms)) {
					writer.Write(BIN_VERSION);

					writer.Write((ushort)mapQuests.Count);
					if (mapQuests.Count > 0) {
						foreach (var kvp in mapQuests) {
							writer.Write(kvp.Key);
							kvp.Value.Serialize(writer);
						}
					}
 
					writer.Write((ushort)completedQuestTimes.Count);
					if (completedQuestTimes.Count > 0) {
						foreach (var kvp in completedQuestTimes) {
							writer.Write(kvp.Key);
							writer.Write(kvp.Value);
						}
					}
					writer.Write(questRegionCounter);

				}
				// MemoryStream.ToArray still works after the writer has closed the stream.
				byte[] questState = ms.ToArray();
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureQuestState, questState, DataChangeImportance.DoesNotTriggerSaveToServer);
				Log("Saved " + mapQuests.Count + " quest states. (" + questState.Length + " bytes)");
				PrintState();
			}
		}


		/// <summary>
		/// With no stored data the current state is kept. Otherwise the state is cleared before
		/// reading, so a read that fails midway leaves what was read so far. Exceptions are caught
		/// and logged, as warnings for version 1 data and as errors otherwise.
		/// </summary>
		public void LoadState() {

			byte[] data = null;
			int readVersion = 0;
			try {
				data = PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureQuestState, data);
				if (data == null || data.Length == 0)
					return;
				mapQuests.Clear();
				completedQuestTimes.Clear();
				using (var ms = new MemoryStream(data)) {
					using (var reader = new BinaryReader(ms)) {
						readVersion = reader.ReadByte();
						// Newer data is still read with this layout after the warning.
						if (readVersion > BIN_VERSION)
							Debug.LogWarning("QuestState version is too new, probably causes problems! " + readVersion + " vs " + BIN_VERSION);
						int count = reader.ReadUInt16();
						if (count > 0) {
							for (int i = 0; i < count; i++) {
								string instanceID = reader.ReadString();
								QuestMapState mapState = new QuestMapState();
								mapState.Deserialize(reader, readVersion);
								mapQuests[instanceID] = mapState;
							}
						}

						count = reader.ReadUInt16();
						for (int i = 0; i < count; i++) {
							string questID = reader.ReadString();
							long timestamp = reader.ReadInt64();
							completedQuestTimes[questID] = timestamp;
						}

						// Version 1 data has no counter, so the current value is kept.
						if (readVersion >= 2) {
							questRegionCounter = reader.ReadInt32();
						}
					}
				}
			}
			catch (Exception e) {
				if (readVersion != 1) {
					Debug.LogException(e);
					Debug.LogError("Error loading quest states. Data length: " + data.Length + " version " + readVersion);
				}
				else {
					Debug.LogWarning(e);
					Debug.LogWarning("Error loading quest states. Data length: " + data.Length + " version " + readVersion);
				}
			}
			Log("Loaded " + mapQuests.Count + " quest states.");
			PrintState();
				
		}

		/// <summary>
		/// Writes to the error log without the console.
		/// </summary>
		static void Log(string msg, UnityEngine.Object context = null) {
			ErrorLog.LogWithoutConsole(msg, context);
		}

		/// <summary>
		/// Empty text runs the callback at once. Text starting with "@" is a translation key in the
		/// "Quests" category; a missing translation shows the raw text in red. Uses the
		/// conversation system when it can begin a conversation, and otherwise pauses the game and
		/// shows a message dialog that unpauses and runs the callback when closed. After an
		/// exception the callback still runs unless the dialog already ran it, so EndQuest's
		/// bookkeeping still happens.
		/// </summary>
		public static void DisplayQuestText(string text, GameObject leftPortraitTarget, GameObject rightPortraitTarget, DefaultDelegate conversationEndCallback = null) {
			if (string.IsNullOrEmpty(text)) {
				if (conversationEndCallback != null)
					conversationEndCallback();
				return;
			}

			bool callbackDone = false;
			try {
				text = text.Trim();
				if (text.StartsWith("@")) {
					string textID = text.Substring(1);
					string translatedText = Language.Get(textID, "Quests");
					if (!string.IsNullOrEmpty(translatedText)) {
						text = translatedText;
					}
					else {
						Debug.LogError("Didn't find quest text translation for key '" + textID + "'!");
						text = string.Format("<color=#FF0000>{0}</color>", text);
					}
				}

				bool conversationBegun = false;
				if (ConversationSystem.HasInstance) {
					ConversationSystem.Instance.ParseDialogue(text);
					// Without a left portrait target, the avatar is shown on the left.
					if (leftPortraitTarget == null)
						leftPortraitTarget = AvatarNavigator.Instance.gameObject;
					ConversationSystem.Instance.SetParticipantPortraits(leftPortraitTarget, rightPortraitTarget);
					conversationBegun = ConversationSystem.Instance.BeginConversation(conversationEndCallback);
				}

				if (!conversationBegun) {
					Debug.LogWarning("ConversationSystem not usable!");
					Game.SetPaused(true, PauseCause.game);
					Log("QUEST TEXT:\n<color=white>" + text + "</color>");
					MenuManager.Instance.ShowMessageDialog("Quest updated", text, () => {
						Game.SetPaused(false, PauseCause.game);
						callbackDone = true;
						if (conversationEndCallback != null)
							conversationEndCallback();
					});
				}
			}
			catch (Exception e) {
				Debug.LogException(e);
				if (!callbackDone && conversationEndCallback != null)
					conversationEndCallback();
			}
		}
	}
}
