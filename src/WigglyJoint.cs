/*
 * Pushes this rigidbody opposite to its parent's movement each physics step, so the part lags and
 * swings behind the parent.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class WigglyJoint : MonoBehaviour {
	private Rigidbody body;
	private Transform parent;
	private Vector3 prevParentPos;
	public float force = 1000f;
	
	void Start () {
		body = GetComponent<Rigidbody>();
		parent = transform.parent;
		prevParentPos = parent.position;
	}
	
	void FixedUpdate () {
		// The push equals the parent's movement since the last step times force, pointing the
		// opposite way.
		body.AddForce((prevParentPos - parent.position) * force);
		prevParentPos = parent.position;
		
	}
}
