/*
 * Saves and restores map objects that may be spawned at runtime, so that loading can recreate them
 * from a prefab instead of only updating objects already in the scene. Serialize writes two
 * version bytes, the prefab path, the object ID and then the SaveData output. LoadObject reads
 * these back in the same order and hands off to CreateDynamicObject. That method either reloads an
 * object already registered under the ID, or finds the prefab and instantiates it inactive while
 * InitDynamicObject assigns the ID and reads the data.
 */
using System;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// Dynamic map object, whose actual object content CAN be serialized.
    /// Needs to be instantiated using DynamicMapObject.InstantiatePrefab()
    /// </summary>
    [DisallowMultipleComponent]
    public class DynamicMapObject : SaveableMapObject
    {
        /// <summary>
        /// Written as the first byte of every Serialize output. LoadObject only warns, and does not
        /// fail, when the stored value is higher.
        /// </summary>
        private const byte DYNAMIC_OBJ_VERSION = 1;

        /// <summary>
        /// Struct for passing parameters to instantiation
        /// </summary>
        public struct DynamicMapObjectData
        {
            public int mapObjectID;
            public int baseVersion;
            public string prefabAssetPath;
        	/// <summary>
        	/// The reader travels inside the struct because the initializer is an Action delegate.
        	/// It is used before LoadObject's using blocks dispose it, because instantiation and
        	/// the initializer run synchronously.
        	/// </summary>
        	public BinaryReader reader;       
        }
        
        [Tooltip("ID of the prefab in the dynamic map assets collection, OR a Resources prefab path")]
        public string prefabPath;

        public override MapObjectType mapObjectType { get { return MapObjectType.Dynamic; } }

        /// <summary>
        /// Removes the object's record from its parent map by ID before destroying it. Plain
        /// destruction only clears ParentMap in IdentifiableMapObject.UnregisterFromMap and leaves
        /// the record in the map.
        /// </summary>
        public static void DestroyDynamic(GameObject obj)
        {
            var dynObj = obj.GetComponent<DynamicMapObject>();
            if (dynObj != null && dynObj.ParentMap != null)
            {
                dynObj.ParentMap.DeleteMapObject(dynObj.mapObjectID);
            }
            GameObject.Destroy(obj);
        }

        // Serialization
        public override byte[] Serialize()
        {
            using (MemoryStream memOut = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(memOut))
                {
                    // This field order is the format. CreateDynamicObject reads the version bytes,
                    // path and ID back in exactly this order and then hands the rest to LoadData,
                    // so any change must be made on both sides.
                    bw.Write(DYNAMIC_OBJ_VERSION);
                    bw.Write(SAVEABLE_OBJ_VERSION);
                    // save prefab path
                    bw.Write(prefabPath);
                    bw.Write(mapObjectID);
                    SaveData(bw);
                }
                return memOut.ToArray();
            }
        }

        public override void Deserialize(byte[] bytes)
        {
            // Loading may first have to create the object from its prefab, which only the static
            // LoadObject can do.
            throw new InvalidOperationException("Use DynamicMapObject.LoadObject() to deserialize!");
        }

        public static DynamicMapObject LoadObject(byte[] bytes, AdventureMap map)
        {
            DynamicMapObject ret = null;
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Versions are only compared for a warning. A higher stored version still
                    // proceeds and is passed on to CreateDynamicObject and LoadData.
                    int objVersion = reader.ReadByte();
                    if (objVersion > DYNAMIC_OBJ_VERSION)
                    {
                        Debug.LogWarning("Loading newer data version (DynamicMapObject), may not work..");
                    }
                    int baseVersion = reader.ReadByte();
                    if (baseVersion > SAVEABLE_OBJ_VERSION)
                    {
                        Debug.LogWarning("Loading newer data version (SaveableMapObject), may not work..");
                    }

                    ret = CreateDynamicObject(reader, objVersion, baseVersion, map);
                }
            }
            return ret;
        }

        protected static DynamicMapObject CreateDynamicObject(BinaryReader reader, int version, int baseVersion, AdventureMap map)
        {
            string prefabAssetPath = reader.ReadString();
            int id = reader.ReadInt32();
            // An ID already registered as a DynamicMapObject, such as one placed in the scene, is
            // reused and only its data is reloaded. Otherwise a new instance is built from the
            // stored path.
            var obj = map.FindMapObjectByID(id) as DynamicMapObject;
            var isInScene = obj != null;
            if (!isInScene)
            {
                // Actually load a prefab from the map dynamic objects collection
                // Check that prefab path not null
                if (string.IsNullOrEmpty(prefabAssetPath))
                {
                    throw new ArgumentNullException("No prefab asset path for object " + id);
                }
                GameObject prefab = null;
                // The map's asset collection is searched first and Resources second, so a path
                // found in both resolves to the collection's prefab.
                if (map.dynamicMapAssets != null)
                {
                    prefab = map.dynamicMapAssets.GetAsset(prefabAssetPath);
                }
                if (prefab == null)
                {
                    // Maybe in Resources?
                    prefab = Resources.Load<GameObject>(prefabAssetPath);
                }
                if (prefab == null)
                {
                    // Couldn't find prefab
                    throw new IOException("Could not load prefab " + prefabAssetPath);
                }
                var data = new DynamicMapObjectData();
                data.mapObjectID = id;
                data.prefabAssetPath = prefabAssetPath;
                data.baseVersion = baseVersion;
                // can't pass native "ref" to delegate
                data.reader = reader;
                // InitDynamicObject runs while the clone is still inactive, so the ID, prefab path
                // and loaded data are set before the instance is activated and its Awake runs.
                var newObj = Instantiate(prefab, data, InitDynamicObject);
                obj = newObj.GetComponent<DynamicMapObject>();
            }
            else
            {
                // A mismatch only warns. The existing object keeps its own prefabPath and still
                // reads the saved data.
                if (obj.prefabPath != prefabAssetPath)
                {
                    Debug.LogWarning("DynamicMapObject prefab asset path mismatch: " + obj.prefabPath + " vs " + prefabAssetPath);
                }

                obj.LoadData(reader, baseVersion);
            }
            return obj;
        }

        private static void InitDynamicObject(DynamicMapObject obj, DynamicMapObject.DynamicMapObjectData data)
        {
            obj.mapObjectID = data.mapObjectID;
            obj.prefabPath = data.prefabAssetPath;
            obj.LoadData(data.reader, data.baseVersion);
        }

        internal static GameObject Instantiate(GameObject prefab, DynamicMapObjectData data, Action<DynamicMapObject, DynamicMapObjectData> initializer = null)
        {
            // Deactivating the source prefab makes GameObject.Instantiate produce an inactive
            // clone, so the initializer can act before Awake or OnEnable on it. The prefab's own
            // active state is restored afterwards.
            var wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            var instantiatedPrefab = GameObject.Instantiate(prefab);
            if (instantiatedPrefab == null)
            {
                throw new InvalidOperationException("Failed to instantiate dynamic map object prefab " + prefab);
            }
            bool instancedWasActive = wasActive;

            if (initializer != null)
            {
                var mapObj = instantiatedPrefab.GetComponent<DynamicMapObject>();
                if (mapObj == null)
                {
                    mapObj = instantiatedPrefab.AddComponent<DynamicMapObject>();
                }
                initializer(mapObj, data);
                // if initializer deactivates, don't reactivate
                instancedWasActive = instantiatedPrefab.activeSelf;
            }

            prefab.SetActive(wasActive);
            // The clone ends with the state held in instancedWasActive. For example, with an
            // active prefab whose initializer deactivates the clone, this line activates the clone
            // and the next deactivates it. With no initializer, the clone just matches the prefab.
            instantiatedPrefab.SetActive(wasActive);
            instantiatedPrefab.SetActive(instancedWasActive);

            return instantiatedPrefab;
        }

        /// <summary>
        /// Creates an instance of a map object from its asset path ID
        /// </summary>
        /// <param name="prefabAssetPath"></param>
        /// <param name="map">Optional map reference for looking up dynamic map assets</param>
        /// <returns></returns>
        internal static GameObject Instantiate(string prefabAssetPath, AdventureMap map = null)
        {
            GameObject prefab = null;
            // Unlike CreateDynamicObject, this looks in the collection only when a map is given.
            // Here prefabPath is assigned after GameObject.Instantiate, without holding the clone
            // inactive.
            if (map != null)
            {
                prefab = map.dynamicMapAssets.GetAsset(prefabAssetPath);
            }
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabAssetPath);
            }
            var instantiatedPrefab = GameObject.Instantiate(prefab);
            var mapObj = instantiatedPrefab.AddOrGetComponent<DynamicMapObject>();
            mapObj.prefabPath = prefabAssetPath;
            return instantiatedPrefab;
        }

        /// <summary>
        /// Instantiate a prefab as a new DynamicMapObject, need to save the prefab as part of the serialized object data..
        /// </summary>
        internal static GameObject InstantiatePrefab(GameObject prefab, AdventureMap map)
        {
            var prefabAssetPath = map.dynamicMapAssets.GetAssetID(prefab);
            // NOTE: Another instantiation method "Instantiate" uses an asset ID instead of the prefab..
            var instatiatedPrefab = map.dynamicMapAssets.InstantiateDynamicPrefab(prefab, prefabAssetPath, map);
            var mapObj = instatiatedPrefab.AddOrGetComponent<DynamicMapObject>();
            // A prefabPath already set on the prefab's component, such as a Resources path, is
            // kept. The collection's asset ID fills it only when it is empty.
            if (string.IsNullOrEmpty(mapObj.prefabPath))
            {
                mapObj.prefabPath = prefabAssetPath;

                // An empty path here means CreateDynamicObject would throw for this object on
                // load, unless an object with its ID is already in the scene.
                if (string.IsNullOrEmpty(mapObj.prefabPath))
                {
                    Debug.LogError(
                        $"Dynamic map prefab '{prefab}' needs to be added to maps dynamic map assets collection, OR moved into Resources and prefab path set using the 'DynamicMapObject' component, so it can be recreated when deserializing!",
                        prefab);
                }
            }

            return instatiatedPrefab;
        }
    }
}
