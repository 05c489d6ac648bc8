using UnityEngine;

public class StayUpright : MonoBehaviour {

    private Transform _transform;

	// Use this for initialization
	void Start () {
        _transform = transform;
	}
	
	// Update is called once per frame
	void LateUpdate () {
        // Runs in LateUpdate so it overrides rotation applied during Update, pointing the object's
        // up axis along world up.
        _transform.up = Vector3.up;
	}
}
