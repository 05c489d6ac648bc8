/*
 * Rebinds a child skinned mesh onto another skinned mesh's bones by matching bone names, so it
 * deforms with that skeleton. Awake finds the child renderer and disables the component if there
 * is none. OnEnable builds a name lookup from the target, swaps each bone and the root bone, and
 * may then destroy a leftover armature object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuateVia.avatar
{
	/// <summary>
	/// Maps bones in this object (for example as part of a model with it's own bone hierarchy)
	/// to the parent skinned mesh that is given in targetSkinnedMesh.
	/// </summary>
	public class BoneSync : MonoBehaviour
	{
		[SerializeField]
		private SkinnedMeshRenderer targetSkinnedMesh;

		private SkinnedMeshRenderer ownRenderer;

		/// <summary>
		/// All instances share this as scratch space; it is filled and cleared within one OnEnable
		/// call, so nothing carries over between calls.
		/// </summary>
		private static Dictionary<string, Transform> boneMap;

		[SerializeField]
		[Tooltip("If true, the child Armature-hierarchy on this game object will be destroyed. It's unneeded after the bone switch.")]
		private bool destroyArmature = true;

		private void Awake()
		{
			ownRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
			if (ownRenderer == null)
			{
				this.enabled = false;
			}
		}

		private void OnEnable()
		{
			if (targetSkinnedMesh == null || ownRenderer == null)
			{
				return;
			}

			if (boneMap == null)
			{
				boneMap = new Dictionary<string, Transform>();
			}

			// Put bones in hash maps for faster references
			foreach (Transform bone in targetSkinnedMesh.bones)
			{
				// Indexer assignment means that when names repeat in the target, the last bone
				// with that name wins instead of throwing.
				boneMap[bone.name] = bone;
			}

			Transform[] bones = ownRenderer.bones;
			for (int i = 0; i < bones.Length; i++)
			{
				Transform bone = bones[i];
				if (bone == null)
				{
					continue;
				}

				Transform mappedBone = null;
				if (boneMap.TryGetValue(bone.name, out mappedBone))
				{
					bones[i] = mappedBone;
				}
				else
				{
					Debug.LogError("Unable to map bone '" + bones[i].name + "' of skinned mesh '" + ownRenderer.name + "' to the armature in skinned mesh '" + targetSkinnedMesh.name + "'!", gameObject);
				}
			}

			Transform newRootBone = null;
			if (boneMap.TryGetValue(ownRenderer.rootBone.name, out newRootBone))
			{
				ownRenderer.rootBone = newRootBone;
			}
			else
			{
				Debug.LogWarning("Unable to map root bone '" + ownRenderer.rootBone.name + "'!", gameObject);
			}

			boneMap.Clear();

			// Assigning the array back is what applies the remap; entries that failed to map keep
			// their original bone.
			ownRenderer.bones = bones;

			if (destroyArmature)
			{
				GameObject armature = transform.FindApproximate("armature");
				if (armature != null && armature.transform.childCount > 0)
				{
					Destroy(armature);
				}
			}
		}
	}
}
