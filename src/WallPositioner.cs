/*
 * Each frame, places this object at screen fractions x and y, at the target's depth from the
 * camera.
 */
using UnityEngine;

public class WallPositioner : MonoBehaviour 
{
	public Camera _camera;

	[Range(0f, 1f)]
	public float x;

	[Range(0f, 1f)]
	public float y;

	public Transform target;
	// Update is called once per frame
	void Update () 
	{
		Vector3 vec = _camera.ScreenToWorldPoint(new Vector3(Screen.width*x, Screen.height*y, target.position.z - _camera.transform.position.z));
		vec.z = target.position.z;
		transform.position = vec;
	}
}
