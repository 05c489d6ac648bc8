/*
 * Eases this object toward the target plus offset with SmoothDamp each LateUpdate, keeping the z
 * it had when enabled.
 */
using UnityEngine;

public class Follow2D : FollowWithOffset
{
	float zPos;
	Vector3 speed;

	public float smoothTime = 0.2f;

	void OnEnable()
	{
		zPos = transform.position.z;

		Vector3 pos = transform.position + offset;
		pos.z = zPos;
	}

	void LateUpdate()
	{
		Vector3 diff = Vector3.SmoothDamp(transform.position, followTarget.position + offset, ref speed, smoothTime);
		diff.z = zPos;
		transform.position = diff;
	}
}
