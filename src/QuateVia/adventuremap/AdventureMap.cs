using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// The root of an adventure map scene. Every IdentifiableMapObject of the map registers here
    /// under its map object ID; the map saves the state of its saveable and dynamic objects to the
    /// player's progress under <see cref="SaveName"/> and loads it back.
    /// </summary>
    [RequireComponent(typeof(MapPathManager))]
    [RequireComponent(typeof(MapNodeManager))]
    public class AdventureMap : MonoBehaviour
    {
        private static AdventureMap _instance;

        public static AdventureMap Instance
        {
            get { return _instance != null ? _instance : FindObjectOfType<AdventureMap>(); }
        }

        public static bool HasInstance
        {
            get { return Instance != null; }
        }

        public bool debugLogging;

        [Header("Map")]
        public Camera MapCamera;
        public Light sunLight;
        public int startPortalID;
        public int endPortalID;

        [Header("Level Nodes")]
        public IdentifiableMapObject levelNodesHolder;
        public GameObject levelNodePrefab;

        [Header("Spawning")]
        public MapRandomSpawns randomSpawnables;
        public DynamicMapAssets dynamicMapAssets;

        [Header("Scenes loaded with the map")]
        public SceneField[] additionalScenes;

        /// <summary>
        /// The key of this map's saved state in the player's progress.
        /// </summary>
        public string SaveName { get; set; }

        private Dictionary<int, IdentifiableObjectInfo> mapObjects = new Dictionary<int, IdentifiableObjectInfo>();

        private MapPathManager _pathManager;
        public MapPathManager PathManager
        {
            get
            {
                if (_pathManager == null) { _pathManager = GetComponent<MapPathManager>(); }
                return _pathManager;
            }
        }

        private MapNodeManager _nodeManager;
        public MapNodeManager NodeManager
        {
            get
            {
                if (_nodeManager == null) { _nodeManager = GetComponent<MapNodeManager>(); }
                return _nodeManager;
            }
        }

        void Awake()
        {
            _instance = this;
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Registers a map object under its ID. An ID of zero or one already taken is replaced by
        /// a new random one; the return value tells whether the ID changed.
        /// </summary>
        internal bool RegisterMapObject(IdentifiableMapObject obj, ref int mapObjectID, IdentifiableObjectInfo info)
        {
            bool dirty = false;

            if (mapObjectID == 0 || (mapObjects.TryGetValue(mapObjectID, out var registered) && registered.identifiableObject != obj && registered.identifiableObject != null))
            {
                if (mapObjectID != 0)
                {
                    Debug.LogWarning(string.Format("Map object {0} ID {1} is already reserved, registering new ID", obj, mapObjectID), obj);
                }

                do
                {
                    mapObjectID = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                } while (mapObjectID == 0 || mapObjects.ContainsKey(mapObjectID));

                dirty = true;
            }

            mapObjects[mapObjectID] = info;

            return dirty;
        }

        /// <summary>
        /// The registered object with the ID, or null when there is none or it was destroyed.
        /// </summary>
        public IdentifiableMapObject FindMapObjectByID(int mapObjectID)
        {
            IdentifiableObjectInfo info;
            if (mapObjects.TryGetValue(mapObjectID, out info) && info.identifiableObject != null)
            {
                return info.identifiableObject;
            }
            return null;
        }

        /// <summary>
        /// Forgets a dynamic object; a scene object is remembered as deleted, so it is removed
        /// again when the map is loaded.
        /// </summary>
        public void DeleteMapObject(int mapObjectID)
        {
            if (mapObjectID == 0) throw new ArgumentException("Object ID cannot be 0");

            IdentifiableObjectInfo info;
            if (mapObjects.TryGetValue(mapObjectID, out info) && info.IsDynamic)
            {
                mapObjects.Remove(mapObjectID);
                return;
            }

            mapObjects[mapObjectID] = new IdentifiableObjectInfo(MapObjectType.Deleted, null);
        }

        /// <summary>
        /// Builds a map that has no saved state: the random nodes get their content.
        /// </summary>
        public void InitializeMap()
        {
            List<MapRandomNode> randomNodes = NodeManager.FindRandomNodes();
            if (randomNodes != null)
            {
                foreach (MapRandomNode node in randomNodes)
                {
                    node.Spawn(randomSpawnables, this);
                }
            }
        }

        /// <summary>
        /// Loads the map's saved state. Returns false when there is none.
        /// </summary>
        public bool LoadContent()
        {
            byte[] savedContent = null;
            savedContent = PlayerHandler.CurrentPlayer.progress.GetFromDictionary<string, byte[]>(ProgressID.AdventureMapSaves, SaveName, savedContent);

            if (savedContent == null || savedContent.Length <= 0)
                return false;

            LoadMapObjectBytes(savedContent);
            return true;
        }

        /// <summary>
        /// Saves the map's state to the player's progress.
        /// </summary>
        public void SaveContent()
        {
            PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.AdventureMapSaves, SaveName, ExtractMapObjectBytes(), DataChangeImportance.Normal);
        }

        /// <summary>
        /// Writes each saveable, dynamic and deleted object as its ID, type byte and, unless
        /// deleted, the length and bytes of its data. Destroyed dynamic objects are dropped from
        /// the registry here; a destroyed scene object is written as deleted.
        /// </summary>
        internal byte[] ExtractMapObjectBytes()
        {
            List<int> removals = new List<int>();

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    foreach (var item in mapObjects)
                    {
                        int mapObjectID = item.Key;
                        IdentifiableObjectInfo info = item.Value;
                        MapObjectType type = info.mapObjectType;

                        if (type == MapObjectType.Identifiable || type == MapObjectType.DeletedInEditor)
                        {
                            continue; // not saved
                        }

                        if (info.identifiableObject == null && type != MapObjectType.Deleted)
                        {
                            if (info.IsDynamic)
                            {
                                removals.Add(mapObjectID);
                                continue;
                            }
                            type = MapObjectType.Deleted;
                        }

                        writer.Write(mapObjectID);
                        writer.Write((byte)type);

                        if (type != MapObjectType.Deleted)
                        {
                            MapSerialization.WriteBytesOrZero(writer, ((SaveableMapObject)info.identifiableObject).Serialize());
                        }
                    }
                }

                foreach (int removal in removals)
                {
                    mapObjects.Remove(removal);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads what ExtractMapObjectBytes wrote. Children are put under their parents, and the
        /// scripts' data loaded, only when every object has loaded.
        /// </summary>
        internal void LoadMapObjectBytes(byte[] bytes)
        {
            List<SaveableMapObject> loadedObjects = new List<SaveableMapObject>();

            using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                long length = stream.Length;

                while (stream.Position < length)
                {
                    int mapObjectID = reader.ReadInt32();
                    MapObjectType type = (MapObjectType)reader.ReadByte();

                    if (type == MapObjectType.Deleted)
                    {
                        IdentifiableMapObject obj = FindMapObjectByID(mapObjectID);
                        if (obj != null) Destroy(obj.gameObject);
                        DeleteMapObject(mapObjectID);
                        continue;
                    }

                    byte[] data = MapSerialization.ReadBytesOrNull(reader);
                    if (data == null) throw new IOException("Invalid data length");

                    SaveableMapObject loadedObject = null;
                    switch (type)
                    {
                        case MapObjectType.Saveable:
                            loadedObject = FindMapObjectByID(mapObjectID) as SaveableMapObject;
                            if (loadedObject == null)
                            {
                                Debug.LogWarning("Could not find map object " + mapObjectID);
                                continue;
                            }
                            loadedObject.Deserialize(data);
                            break;

                        case MapObjectType.Dynamic:
                            loadedObject = DynamicMapObject.LoadObject(data, this);
                            break;

                        default:
                            throw new IOException("Unsupported type " + type);
                    }

                    if (debugLogging) Debug.Log("Loaded map object " + mapObjectID + " (" + type + ")");
                    loadedObjects.Add(loadedObject);
                }
            }

            foreach (var loadedObject in loadedObjects)
            {
                if (loadedObject.parentMapObjectID != 0)
                {
                    IdentifiableMapObject parent = FindMapObjectByID(loadedObject.parentMapObjectID);
                    if (parent != null)
                    {
                        loadedObject.transform.SetParent(parent.transform, true);
                        loadedObject.ApplyChildLocalTransform();
                    }
                }
            }

            foreach (var loadedObject in loadedObjects)
            {
                loadedObject.LoadSaveableScripts();
            }
        }

        /// <summary>
        /// Loads the scenes that belong to this map beside it.
        /// </summary>
        public IEnumerator LoadAdditionalScenes()
        {
            if (additionalScenes == null) yield break;

            foreach (SceneField scene in additionalScenes)
            {
                yield return SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            }
        }

        public IEnumerator UnloadAdditionalScenes()
        {
            if (additionalScenes == null) yield break;

            foreach (SceneField scene in additionalScenes)
            {
                yield return SceneManager.UnloadSceneAsync(scene);
            }
        }
    }
}
