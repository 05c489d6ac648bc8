/*
 * Destroys the GameObject it sits on as soon as it wakes.
 */
using UnityEngine;

public class EditorModelDisable : MonoBehaviour {

	void Awake () {
		Object.Destroy(gameObject);
	}
}
