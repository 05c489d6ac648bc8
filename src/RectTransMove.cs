using UnityEngine;

public class RectTransMove : MonoBehaviour {
    public Vector3 moveSpeed;
	// Update is called once per frame
	void Update () {
        // Moves in world space and scales by frame time, so moveSpeed is in units per second.
        transform.position += moveSpeed * Time.deltaTime;
	}
}
