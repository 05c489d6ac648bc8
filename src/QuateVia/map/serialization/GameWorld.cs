using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.map.serialization
{
    public class GameWorld : MonoBehaviour
    {
        static GameWorld _instance;
        public bool debugLogging;
        public Dictionary<int, IdentifiableObjectInfo> sceneObjects = new Dictionary<int, IdentifiableObjectInfo>();
        
        System.Random _random;
        
        static GameWorld Instance
        {
            // Sometimes there is a need of a shorthand to find the instance.
            // Usually getters are used for this purpose.
            get { return _instance != null ? _instance : FindObjectOfType<GameWorld>(); }
        }

        public System.Random random { get; set; }

        void Awake()
        {
            _instance = this;
        }

        void OnDestroy()
        {
            _instance = null;
        }

        string worldName;
        /// <summary>
        /// Creates IslandsIdentifiableMapObject :s and objects, loads saved state and saves them from/to the gamestate.
        /// </summary>
        public void LoadContent(string worldName)
        {
            this.worldName = worldName;
            
            byte[] savedContent = null;

            savedContent = PlayerHandler.CurrentPlayer.progress.GetFromDictionary<string, byte[]>(ProgressID.AdventureMapSaves, worldName, savedContent);

            if (savedContent == null || savedContent.Length <= 0)
                return;
            
            List<Tuple<int, int>> parents = new List<Tuple<int, int>>();

            using (MemoryStream reader = new MemoryStream(savedContent, 0, savedContent.Length))
            using (BinaryReader binaryReader = new BinaryReader(reader))
            {
                long length = reader.Length;

                while (reader.Position < length)
                {
                    int sceneObjectID = binaryReader.ReadInt32();

                    MapObjectType mapObjectType = (MapObjectType)binaryReader.ReadByte();

                    if (mapObjectType == MapObjectType.Deleted)
                    {
                        IslandsIdentifiableMapObject obj = FindObjectByID(sceneObjectID, sceneObjects);
                        if (obj != null) Destroy(obj.gameObject);
                        DeleteObject(sceneObjectID, sceneObjects);
                        continue;
                    }

                    int dataLength = binaryReader.ReadInt32();
                    if (dataLength <= 0) throw new IOException("Invalid data length");
                    byte[] data = binaryReader.ReadBytes(dataLength);

                    IslandsSaveableMapObject loadedObject = null;
                    switch (mapObjectType)
                    {
                        case MapObjectType.Saveable:
                            loadedObject = (IslandsSaveableMapObject)FindObjectByID(sceneObjectID, sceneObjects);
		                    if (loadedObject == null)
			                {
			                    Debug.LogWarning("Could not find scene object " + sceneObjectID);
			                    continue;
			                }
                            loadedObject.Deserialize(data);
                            break;
                        
                        case MapObjectType.Dynamic:
                            loadedObject = IslandsDynamicMapObject.LoadObject(data);
                            break;

                        default:
                            throw new IOException("Unsupported type " + mapObjectType);
                    }

                    if (loadedObject.parentSceneObjectID != 0)
                    {
                        parents.Add(new Tuple<int, int>(loadedObject.sceneObjectID, loadedObject.parentSceneObjectID));
                    }
                }
            }

            for (int i = 0; i < parents.Count; i++)
            {
                var parentInfo = parents[i];
                IslandsIdentifiableMapObject child = FindObjectByID(parentInfo.First, sceneObjects);
                IslandsIdentifiableMapObject parent = FindObjectByID(parentInfo.Second, sceneObjects);

                child.transform.SetParent(parent.transform, false);
            }
        }

        public static IslandsIdentifiableMapObject FindObjectByID(int sceneObjectID, Dictionary<int, IdentifiableObjectInfo> registeredSceneObjects = null)
        {
            if (registeredSceneObjects == null) registeredSceneObjects = Instance.sceneObjects;
            if (registeredSceneObjects.ContainsKey(sceneObjectID))
            {
                return registeredSceneObjects[sceneObjectID].identifiableObject;
            }

            return null;
        }

        /// <summary>
        /// Saves the state to the gamestate.
        /// </summary>
        public void SaveContent()
        {
            List<int> dictionaryRemovals = null;

            using (MemoryStream writer = new MemoryStream())
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(writer))
                {
                    foreach (var item in sceneObjects)
                    {
                        int sceneObjectID = item.Key;
                        IdentifiableObjectInfo info = item.Value;
                        IslandsIdentifiableMapObject obj = info.identifiableObject;
                        MapObjectType type = info.mapObjectType;

                        if (obj == null && info.IsDynamic)
                        {
                            if (dictionaryRemovals == null) dictionaryRemovals = new List<int>();
                            dictionaryRemovals.Add(sceneObjectID);

                            continue;
                        }

                        if (type == MapObjectType.Identifiable)
                        {
                            continue; // not saved
                        }

                        binaryWriter.Write(sceneObjectID);
                        binaryWriter.Write((byte)type);

                        if (type != MapObjectType.Deleted)
                        {
                            var saveable = (IslandsSaveableMapObject)obj;
                            var data = saveable.Serialize();
                            binaryWriter.Write(data.Length);
                            binaryWriter.Write(data);
                        }
                    }
                }

                PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.AdventureMapSaves, worldName, writer.ToArray(), DataChangeImportance.Normal);

                if (dictionaryRemovals != null)
                {
                    for (int i = 0; i < dictionaryRemovals.Count; i++)
                    {
                        int removal = dictionaryRemovals[i];
                        sceneObjects.Remove(removal);
                    }
                }
            }
        }

        internal static bool RegisterObject(MonoBehaviour obj, ref int sceneObjectID, IdentifiableObjectInfo info, Dictionary<int, IdentifiableObjectInfo> registeredSceneObjects = null)
        {
            bool dirty = false;

            if (registeredSceneObjects == null) registeredSceneObjects = Instance.sceneObjects;

            if (sceneObjectID == 0 || registeredSceneObjects.ContainsKey(sceneObjectID))
            {
                if (sceneObjectID == 0)
                {
                    Debug.Log(string.Format("Registering new scene object ID for object {0}", obj), obj);
                }
                else
                {
                    Debug.LogWarning(string.Format("GameObject {0} scene ID {1} is already reserved, registering new ID", obj, sceneObjectID), obj);
                }

                do
                {
                    sceneObjectID = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                } while (sceneObjectID == 0 || registeredSceneObjects.ContainsKey(sceneObjectID));

                dirty = true;
            }

            registeredSceneObjects[sceneObjectID] = info;

            return dirty;
        }

        static void DeleteObject(int sceneObjectID, Dictionary<int, IdentifiableObjectInfo> objectsDic = null)
        {
            if (sceneObjectID == 0) throw new ArgumentException("Object ID cannot be 0");

            if (objectsDic == null) objectsDic = Instance.sceneObjects;

            IdentifiableObjectInfo info;
            if (objectsDic.ContainsKey(sceneObjectID))
            {
                info = objectsDic[sceneObjectID];

                if (info.IsDynamic) // mark dynamic as non existing
                {
                    objectsDic.Remove(sceneObjectID);
#if UNITY_EDITOR
                    if (Instance && Instance.debugLogging) Debug.Log("Dynamic object " + sceneObjectID + " not created, it has been removed from objects directory");
#endif
                    return; // nothing to remember
                }
            }

            info = new IdentifiableObjectInfo(MapObjectType.Deleted, null);

#if UNITY_EDITOR
		    if (Instance && Instance.debugLogging) Debug.Log("Saveable " + sceneObjectID + " deleted, it has been blocked from scene building process");
#endif
            objectsDic[sceneObjectID] = info;
        }

        public void DeleteSave()
        {
            Dictionary<string, byte[]> savedContent = null;

            savedContent = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdventureMapSaves, savedContent);

            if (savedContent != null && savedContent.ContainsKey(worldName))
            {
                savedContent.Remove(worldName);

                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureMapSaves, savedContent, DataChangeImportance.Normal);
            }
        }
    }
}
