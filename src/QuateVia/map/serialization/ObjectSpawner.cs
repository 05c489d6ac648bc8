/*
 * Creates a prefab from a stored path and makes it a child of the object named PossibleParent.
 */
using UnityEngine;

namespace QuateVia.map.serialization {
	public class ObjectSpawner : MonoBehaviour {
		public string spawnPrefabPath;

		public void Spawn() {
			var go = QuateVia.map.serialization.IslandsDynamicMapObject.Instantiate(spawnPrefabPath);
			go.transform.parent = GameObject.Find("PossibleParent").transform;
		}
	}
}
