using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.ValtaNix.serialization;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// The player's state on the adventure map beyond a single map: the history of maps visited,
    /// the level being played from a level node, the level choices offered and the quests. Saved
    /// in the player's progress under ProgressID.AdventureState; each map's own objects are saved
    /// by AdventureMap under <see cref="CurrentMapInstance"/>.
    /// </summary>
    public class AdventureState : IGraphoSerializable
    {
        /// <summary>
        /// Written as the first byte; Deserialize reads the fields of this version.
        /// </summary>
        private const byte BIN_VERSION = 1;

        private const float LEVEL_CREATION_DELAY = 0.5f;

        private static AdventureState _instance;

        /// <summary>
        /// The current player's state; a fresh one until LoadState has run.
        /// </summary>
        public static AdventureState Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AdventureState();
                }
                return _instance;
            }
        }

        /// <summary>
        /// One visited map: its scene, the instance number that tells apart visits to new copies
        /// of the same scene, and how many times the player has entered it.
        /// </summary>
        private class MapHistoryEntry
        {
            public string sceneName;
            public int instance;
            public int visits;
        }

        private List<MapHistoryEntry> mapHistory = new List<MapHistoryEntry>();
        private int historyIndex = -1;
        private int mapInstanceCounter;

        private List<string> nextPlayLevels = new List<string>();

        private int startedLevelNodeID;
        private string startedLevelName;

        private List<int> queuedLevelCreations = new List<int>();
        private Coroutine levelCreationRoutine;

        private QuestState questState;

        /// <summary>
        /// The coin count last shown on the map, so the counter can count up from it.
        /// </summary>
        public int LastCoinCount { get; set; }

        public QuestState QuestState
        {
            get
            {
                if (questState == null)
                {
                    questState = new QuestState();
                }
                return questState;
            }
        }

        private MapHistoryEntry CurrentEntry
        {
            get { return historyIndex >= 0 && historyIndex < mapHistory.Count ? mapHistory[historyIndex] : null; }
        }

        /// <summary>
        /// Scene name of the current map, or null before any map.
        /// </summary>
        public string CurrentMap
        {
            get { return CurrentEntry != null ? CurrentEntry.sceneName : null; }
        }

        /// <summary>
        /// Name of the current copy of the map; the map's saved objects and quests are kept under it.
        /// </summary>
        public string CurrentMapInstance
        {
            get { return CurrentEntry != null ? CurrentEntry.sceneName + "_" + CurrentEntry.instance : null; }
        }

        /// <summary>
        /// The current map instance and visit; things that come back on every visit are kept under it.
        /// </summary>
        public string CurrentMapAndVisit
        {
            get { return CurrentEntry != null ? CurrentMapInstance + "_" + CurrentEntry.visits : null; }
        }

        public bool HasEarlierMapHistory
        {
            get { return historyIndex > 0; }
        }

        /// <summary>
        /// Starts a fresh state with no maps.
        /// </summary>
        public void Init()
        {
            CancelQueuedLevelCreation();
            mapHistory.Clear();
            historyIndex = -1;
            mapInstanceCounter = 0;
            nextPlayLevels.Clear();
            startedLevelNodeID = 0;
            startedLevelName = null;
            LastCoinCount = PlayerHandler.CurrentPlayer != null ? PlayerHandler.CurrentPlayer.progress.CoinCount : 0;
        }

        /// <summary>
        /// Goes to a new copy of a map. Maps ahead of the current one in the history are dropped.
        /// </summary>
        public void AddMapToHistory(string sceneName)
        {
            if (historyIndex + 1 < mapHistory.Count)
            {
                mapHistory.RemoveRange(historyIndex + 1, mapHistory.Count - historyIndex - 1);
            }
            mapInstanceCounter++;
            mapHistory.Add(new MapHistoryEntry { sceneName = sceneName, instance = mapInstanceCounter, visits = 1 });
            historyIndex = mapHistory.Count - 1;
        }

        /// <summary>
        /// Moves back (negative) or forward (positive) in the map history. Returns false, and stays,
        /// when there is no map there.
        /// </summary>
        public bool TravelMapHistory(int steps)
        {
            int newIndex = historyIndex + steps;
            if (newIndex < 0 || newIndex >= mapHistory.Count)
            {
                return false;
            }
            historyIndex = newIndex;
            mapHistory[historyIndex].visits++;
            return true;
        }

        /// <summary>
        /// The levels offered at level nodes. They stay the same until a level is played or they
        /// are recreated.
        /// </summary>
        public List<GameLevel> GetNextPlayLevels(int count)
        {
            List<GameLevel> levels = null;
            if (nextPlayLevels.Count > 0)
            {
                levels = new List<GameLevel>(nextPlayLevels.Count);
                foreach (string levelName in nextPlayLevels)
                {
                    GameLevel level = GameLevels.Instance.GetLevel(levelName, false);
                    if (level != null)
                    {
                        levels.Add(level);
                    }
                }
            }

            if (levels == null || levels.Count == 0)
            {
                levels = AdventureMapLevelSelector.Instance.FindNextPlayLevels(count);
                nextPlayLevels.Clear();
                if (levels != null)
                {
                    foreach (GameLevel level in levels)
                    {
                        nextPlayLevels.Add(level.FullName);
                    }
                }
            }

            return levels;
        }

        public void RecreateNextPlayLevels()
        {
            nextPlayLevels.Clear();
        }

        /// <summary>
        /// Remembers the level node whose level starts, so the node is completed when the player
        /// comes back from the level.
        /// </summary>
        public void WillStartLevel(GameLevel level, MapLevelNode levelNode)
        {
            startedLevelName = level.FullName;
            startedLevelNodeID = levelNode.GetComponent<IdentifiableMapObject>().mapObjectID;
        }

        /// <summary>
        /// On the return from a level started at a level node: completes the node when the level
        /// was finished, and offers new levels. Returns true when a node was completed.
        /// </summary>
        public bool HandleLevelPlayed(LastFinishedLevelInfo lastFinishedLevel, AdventureMap map, out Transform levelNodeTransform)
        {
            levelNodeTransform = null;
            if (startedLevelNodeID == 0)
            {
                return false;
            }

            bool completed = false;
            if (lastFinishedLevel != null && lastFinishedLevel.levelName == startedLevelName)
            {
                IdentifiableMapObject node = map.FindMapObjectByID(startedLevelNodeID);
                MapLevelNode levelNode = node != null ? node.GetComponent<MapLevelNode>() : null;
                if (levelNode != null)
                {
                    levelNode.OnLevelComplete();
                    levelNodeTransform = levelNode.transform;
                    completed = true;
                }
                RecreateNextPlayLevels();
            }

            startedLevelNodeID = 0;
            startedLevelName = null;
            return completed;
        }

        /// <summary>
        /// Level nodes are created on the paths from the node a moment later, once the node's own
        /// activation has run; several nodes activated at once are handled together.
        /// </summary>
        public void QueueLevelCreation(IdentifiableMapObject node)
        {
            if (node == null || queuedLevelCreations.Contains(node.mapObjectID))
            {
                return;
            }
            queuedLevelCreations.Add(node.mapObjectID);

            if (levelCreationRoutine == null && AdventureMapLevelSelector.HasInstance)
            {
                levelCreationRoutine = AdventureMapLevelSelector.Instance.StartCoroutine(CreateQueuedLevels());
            }
        }

        public void CancelQueuedLevelCreation()
        {
            if (levelCreationRoutine != null && AdventureMapLevelSelector.HasInstance)
            {
                AdventureMapLevelSelector.Instance.StopCoroutine(levelCreationRoutine);
            }
            levelCreationRoutine = null;
            queuedLevelCreations.Clear();
        }

        private IEnumerator CreateQueuedLevels()
        {
            yield return new WaitForSeconds(LEVEL_CREATION_DELAY);

            int created = 0;
            if (AdventureMap.HasInstance)
            {
                foreach (int nodeID in queuedLevelCreations)
                {
                    created += AdventureMap.Instance.PathManager.CreateLevelNodes(nodeID);
                }
                if (created > 0)
                {
                    AdventureMap.Instance.PathManager.BakeNavMesh(true);
                }
            }

            queuedLevelCreations.Clear();
            levelCreationRoutine = null;
        }

        /// <summary>
        /// Loads the current player's state, or starts a fresh one when there is none.
        /// </summary>
        public static void LoadState()
        {
            _instance = PlayerHandler.CurrentPlayer.progress.GetSetting<AdventureState>(ProgressID.AdventureState, null);
            if (_instance == null)
            {
                _instance = new AdventureState();
            }
            _instance.QuestState.LoadState();
        }

        public void SaveState()
        {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureState, this, DataChangeImportance.Normal);
            QuestState.SaveState();
        }

        /// <summary>
        /// Removes the saved state, the quests and the saved maps, and starts afresh.
        /// </summary>
        public void DeleteState()
        {
            CancelQueuedLevelCreation();
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            progress.RemoveSetting(ProgressID.AdventureState, DataChangeImportance.Normal);
            progress.RemoveSetting(ProgressID.AdventureQuestState, DataChangeImportance.Normal);
            progress.RemoveSetting(ProgressID.AdventureMapSaves, DataChangeImportance.Normal);
            _instance = new AdventureState();
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.AdventureState;
        }

        /// <summary>
        /// Layout: version byte; ushort history count and per map its scene, instance and visits;
        /// history index; instance counter; last coin count; ushort level count and the level
        /// names; the started level node ID and level name.
        /// </summary>
        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(BIN_VERSION);
                    writer.Write((ushort)mapHistory.Count);
                    foreach (var entry in mapHistory)
                    {
                        writer.Write(entry.sceneName);
                        writer.Write(entry.instance);
                        writer.Write(entry.visits);
                    }
                    writer.Write(historyIndex);
                    writer.Write(mapInstanceCounter);
                    writer.Write(LastCoinCount);
                    MapSerialization.WriteStringList(writer, nextPlayLevels);
                    writer.Write(startedLevelNodeID);
                    writer.Write(startedLevelName ?? "");
                }
                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(stream))
                {
                    int version = reader.ReadByte();
                    if (version > BIN_VERSION)
                    {
                        Debug.LogWarning("Loading newer data version (AdventureState), may not work..");
                    }
                    mapHistory.Clear();
                    int count = reader.ReadUInt16();
                    for (int i = 0; i < count; i++)
                    {
                        var entry = new MapHistoryEntry();
                        entry.sceneName = reader.ReadString();
                        entry.instance = reader.ReadInt32();
                        entry.visits = reader.ReadInt32();
                        mapHistory.Add(entry);
                    }
                    historyIndex = reader.ReadInt32();
                    mapInstanceCounter = reader.ReadInt32();
                    LastCoinCount = reader.ReadInt32();
                    nextPlayLevels = MapSerialization.ReadStringList(reader);
                    startedLevelNodeID = reader.ReadInt32();
                    startedLevelName = reader.ReadString();
                    if (startedLevelName.Length == 0)
                    {
                        startedLevelName = null;
                    }
                }
            }
        }
    }
}
