/*
 * At start, instantiates the model prefab as a child of this object and applies the configured
 * local position, Euler rotation and uniform scale.
 */
using UnityEngine;

namespace QuateVia.avatar
{
	public class RuntimeAvatarPrefab : MonoBehaviour {
		public GameObject modelPrefab;
		public Vector3 runtimePosition;
		public Vector3 runtimeRotation;
		public float runtimeScale = 1f;

		void Start () {
			GameObject instantiated = Instantiate(modelPrefab);
			// Assigning parent keeps the world transform, but the local values set next override
			// it.
			instantiated.transform.parent = transform;
			instantiated.transform.localPosition = runtimePosition;
			instantiated.transform.localRotation = Quaternion.Euler(runtimeRotation); 
			instantiated.transform.localScale = new Vector3(runtimeScale, runtimeScale, runtimeScale);
		}
	}
}
