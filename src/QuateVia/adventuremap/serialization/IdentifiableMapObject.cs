using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// Base class for identifiable map objects, has a registered unique ID Number within map
    /// Use if needing to serialize some info alongside GameObject, basic serialization (bool is dirty, scene binary data, etc.) 
    /// provided by AdventureMap. Or custom serialization if needed..
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class IdentifiableMapObject : MonoBehaviour
    {
        /// <summary>
        /// Unique registered ID number for serialization
        /// </summary>
        public int mapObjectID;

        /// <summary>
        /// Stored in the registration info, so subclasses override this to tag what kind of object
        /// the map holds.
        /// </summary>
        public virtual MapObjectType mapObjectType { get { return MapObjectType.Identifiable; } }

        /// <summary>
        /// Adventure map. 
        /// </summary>
        public AdventureMap ParentMap { get; private set; }

        // NOTE: Messes with editor usage, Awake() wont be called
        protected virtual void Awake()
        {
            // Guards against registering twice when RegisterToMap was already called before Awake.
            if (ParentMap == null)
            {
                RegisterToMap();
            }
        }

        protected virtual void OnDestroy()
        {
            if (ParentMap != null)
            {
                UnregisterFromMap();
            }
        }

        /// <summary>
        /// Do not override! Or must call base method. Registers to map or no-op
        /// </summary>
        internal virtual void RegisterToMap()
        {
            var map = AdventureMap.Instance;
            // The ID is passed by ref, so the map may assign or change mapObjectID during
            // registration.
            if (map != null && map.RegisterMapObject(this, ref mapObjectID, new IdentifiableObjectInfo(mapObjectType, this)))
            {
            }
            if (map == null)
            {
                Debug.LogError("Didn't find adventure map for scene " + gameObject.scene.name);
            }
            // Map might change on registration?
            ParentMap = map;
        }

        /// <summary>
        /// Only clears the reference; the map keeps the entry until serialization removes it.
        /// </summary>
        protected virtual void UnregisterFromMap()
        {
            // NOTE: Don't delete here, track objects and remove when serializing.. (see ExtractMapObjectBytes())
            ParentMap = null;
        }
    }
}
