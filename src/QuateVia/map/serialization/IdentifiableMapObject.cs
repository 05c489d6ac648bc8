/*
 * Gives a map object a scene ID through GameWorld.RegisterObject, along with its type.
 */
using UnityEngine;
using GraphoGameData;
using SaveDataSerializer;

namespace QuateVia.map.serialization {
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	public class IdentifiableMapObject : MonoBehaviour {
		/// <summary>
		/// Passed by ref to RegisterObject, so registration can change it.
		/// </summary>
		public int sceneObjectID;
	
		public virtual MapObjectType mapObjectType {
			get {
				return MapObjectType.Identifiable;
			}
		}

		/// <summary>
		/// Because of ExecuteInEditMode, this also registers in the editor, and the context menu
		/// can run it again.
		/// </summary>
		protected virtual void Awake() {
			HandleRegistration();
		}

		[ContextMenu("RegisterObject")]
		public void HandleRegistration() {
			if (GameWorld.RegisterObject(this, ref sceneObjectID, new IdentifiableObjectInfo(mapObjectType, this))) {
			}
		}
	}
}
