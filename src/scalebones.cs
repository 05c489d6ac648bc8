/*
 * On Start, multiplies each listed bone's local scale under root by its configured factor,
 * skipping names with no match.
 */
using UnityEngine;

public class ScaleBones : MonoBehaviour {
	public Transform root;
	public BoneScale[] boneScales;

	[System.Serializable]
	public struct BoneScale {
		public string bone;
		public Vector3 scale;
	}

	private void Start() {
		if (root != null && boneScales != null && boneScales.Length > 0) {
			foreach (var pair in boneScales) {
				Transform t = root.FindTransformInChildrenIgnoreCase(pair.bone);
				if (t != null) {
					Vector3 v = t.localScale;
					// Component-wise multiply keeps the existing scale: (0.5,2,1) applied to
					// (2,1,1) gives (1,2,1).
					t.localScale = Vector3.Scale(v, pair.scale);
				}
			}
		}
	}
}
