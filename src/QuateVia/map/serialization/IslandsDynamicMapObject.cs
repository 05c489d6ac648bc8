using System;
using System.IO;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.GameObject;
using UnityEngine;

namespace QuateVia.map.serialization
{
    [DisallowMultipleComponent]
    public class IslandsDynamicMapObject : IslandsSaveableMapObject
    {
        private const byte VERSION = 1;

        /// <summary>
        ///     The relative asset path of the prefab that this object was instantiated from, if it was created at runtime from a
        ///     prefab. Relative to the Resources folder.
        /// </summary>
        public string prefabPath;

        private delegate void PreAwakeDelegate(IslandsDynamicMapObject obj, ProtoDynamicPrefab data);

        public override MapObjectType mapObjectType => MapObjectType.Dynamic;

        public override byte[] Serialize()
        {
            // GameMapObject
            var protoGameObject = new ProtoDynamicPrefab();
            // The prefab path is stored first so the object can be rebuilt from its prefab when it
            // no longer exists in the scene.
            protoGameObject.prefabAssetPath = prefabPath;
            GetProtoGameObject(protoGameObject);

            // Serialize
            return ProtoSerializer.SerializeProtoObject(protoGameObject);
        }

        /// <summary>
        ///     Restores an object from byte[]. If the object is not currently loaded, new object is created.
        /// </summary>
        /// <param name="bytes"></param>
        public static IslandsDynamicMapObject LoadObject(byte[] bytes)
        {
            ProtoDynamicPrefab dynamicMapObject = ProtoSerializer.DeserializeProtoObject<ProtoDynamicPrefab>(bytes);

            return LoadDynamicObjectData(dynamicMapObject);
        }

        /// <summary>
        /// An object already registered under the saved ID is updated in place; otherwise a new one
        /// is built from the prefab path.
        /// </summary>
        protected static IslandsDynamicMapObject LoadDynamicObjectData(ProtoDynamicPrefab data)
        {
            // Get game object to be loaded
            var obj = GameWorld.FindObjectByID(data.objectSceneID) as IslandsDynamicMapObject;
            if (obj == null)
            {
                // Without a prefab path a missing object cannot be rebuilt, so loading stops with
                // an exception.
                if (string.IsNullOrEmpty(data.prefabAssetPath))
                    throw new ArgumentNullException("No prefab asset path for object " + data.objectSceneID);

                // Load prefab
                GameObject prefab = Resources.Load(data.prefabAssetPath) as GameObject;
                if (prefab == null) throw new IOException("Could not load prefab at " + data.prefabAssetPath);


                // The saved data is applied while the clone is still inactive, before its Awake
                // registers it.
                PreAwakeDelegate preAwake = InitObject;
                GameObject go = Instantiate(prefab, data, preAwake);
                obj = go.GetComponent<IslandsDynamicMapObject>();
            }
            else
            {
                obj.LoadProtoGameObject(data);
            }
            return obj;
        }

        private static void InitObject(IslandsDynamicMapObject obj, ProtoDynamicPrefab data)
        {
            obj.prefabPath = data.prefabAssetPath;

            obj.LoadProtoGameObject(data);
        }

        /// <summary>
        ///     Instantiate method for IslandsDynamicMapObject, which loads an object from a prefab, with the given data, and
        ///     performs a given initialization when the object is ready, but before Awake is called on the emerging object. The
        ///     object gets the prefab's name with the added suffice " (Clone)" added to it.
        /// </summary>
        private static GameObject Instantiate(GameObject prefab, ProtoDynamicPrefab data,
            PreAwakeDelegate initializer = null)
        {
            // The prefab is switched off for the copy so the clone starts inactive and Awake waits
            // until the saved state, including the ID, is applied.
            bool activeSelf = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go = Instantiate(prefab);
            if (go == null) throw new InvalidOperationException("Failed to instantiate Object " + prefab);
            if (initializer != null)
            {
                var im = go.GetComponent<IslandsDynamicMapObject>();
                // A prefab without the component still gets one so the initializer has a target.
                if (im == null) im = go.AddComponent<IslandsDynamicMapObject>();
                initializer(im, data);
            }
            // Both the prefab and the clone get the prefab's original active flag back, even if
            // the saved data said otherwise.
            prefab.SetActive(activeSelf);
            go.SetActive(activeSelf);
            return go;
        }

        /// <summary>
        ///     Instantiate the IslandsDynamicMapObject with the prefab given in path though Unity's Resources system.
        /// </summary>
        /// <param name="prefabAssetPath"></param>
        /// <returns></returns>
        internal static GameObject Instantiate(string prefabAssetPath)
        {
            // Unlike the loader, this path neither checks the prefab for null nor defers Awake.
            var prefab = Resources.Load<GameObject>(prefabAssetPath);
            var go = Instantiate(prefab);
            var im = go.GetComponent<IslandsDynamicMapObject>();
            if (im == null) im = go.AddComponent<IslandsDynamicMapObject>();
            im.prefabPath = prefabAssetPath;
            return go;
        }
    }
}
