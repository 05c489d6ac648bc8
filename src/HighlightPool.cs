/*
 * Spawns a pooled Highlight that follows a transform at the given offset plus globalOffset, and
 * recycles it through Emit's callback into the pool that Awake creates.
 */
using UnityEngine;

public class HighlightPool : MonoBehaviour {
	#region UNITY UI ELEMENTS
	[SerializeField]
	private Highlight highlightPrefab;
	#endregion

	public Vector3 globalOffset = Vector3.zero;

	private void Awake () {
		ObjectPool.CreatePool<Highlight> (highlightPrefab, 1);
	}

	public void Highlight (Transform followObject, Vector3 offset, Highlight.HighlightType type) {
		var h = ObjectPool.Spawn<Highlight> (highlightPrefab);
		h.Emit (followObject, offset + globalOffset, type, delegate (GameObject go) {
			ObjectPool.Recycle (go);
		});
	}
}
