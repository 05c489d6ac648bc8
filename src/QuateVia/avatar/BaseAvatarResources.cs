using UnityEngine;

namespace QuateVia.avatar {
	/// <summary>
	/// Contains the base avatar resources used between different versions of avatars, like a prefab and an avatar.
	/// </summary>
	public abstract class BaseAvatarResources : ScriptableObject
	{
		/// <summary>
		/// Shared by both avatar types; the subclasses add the model-specific materials.
		/// </summary>
		public GameObject modelPrefab;
		public Avatar animatorAvatar;
	}
}
