/*
 * Gives a scene object an integer ID and registers it with GameWorld on Awake, which also runs in
 * edit mode, or on demand from the context menu.
 */
using UnityEngine;

namespace QuateVia.map.serialization
{
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class IslandsIdentifiableMapObject : MonoBehaviour
    {
        /// <summary>
        ///     The object's ID in the scene.
        /// </summary>
        public int sceneObjectID;

        public virtual MapObjectType mapObjectType => MapObjectType.Identifiable;

        protected virtual void Awake()
        {
            HandleRegistration();
        }

        [ContextMenu("RegisterObject")]
        public void HandleRegistration()
        {
            // The ID is passed by ref, so registration can change the stored sceneObjectID.
            GameWorld.RegisterObject(this, ref sceneObjectID, new IdentifiableObjectInfo(mapObjectType, this));
        }
    }
}
