/*
 * At start, picks one child at random, moves it by a random 0 to 15 on x and −10 to 10 on z, then
 * activates it.
 */
using UnityEngine;

public class EnableRandomChild : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		int index = Random.Range(0, transform.childCount);
		Transform child = transform.GetChild(index);
		Vector3 pos = Vector3.zero;
		pos.x = Random.value * 15f;
		pos.z = (Random.value - 0.5f) * 20f;
		child.transform.position += pos;

		child.gameObject.SetActive(true);
	}
}
