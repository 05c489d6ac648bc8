using UnityEngine;

/// <summary>
/// Keeps this object where the camera ray through a viewport point meets the target's plane, offset
/// from the target.
/// </summary>
public class RelativeFollower : MonoBehaviour {
	public Camera targetCamera;
	public float horizontal;
	public float vertical;
	public Transform target;
	private Vector3 m_targetLastPosition;
	private Plane m_yPlane;

	// Use this for initialization
	void Awake () {
		// Create plane in the orientation of the 'target',
		// or rather the area where target's attachment point is.
		m_yPlane = new Plane(Vector3.back, target.position);

		// Set correct position in Awake just in case.
		m_targetLastPosition = target.position + Vector3.one;
		Update();
	}
	
	// Update is called once per frame
	void Update () {
		// Update the position only when target has moved.
		if (m_targetLastPosition != target.position) {
			m_targetLastPosition = target.position;

			// Find intersection of board and camera ray.
			float distance;
			Ray ray = targetCamera.ViewportPointToRay(new Vector3(horizontal, vertical));
			// When the ray misses the plane, distance is zero and the follower sits on the target.
			m_yPlane.Raycast(ray, out distance);
			Vector3 newPosition = target.position - (ray.direction.normalized * distance);
			// Keeps this object's own depth so draw order stays as set.
			newPosition.z = transform.position.z; // Don't alter z.

			transform.position = newPosition;
		}
	}
}
