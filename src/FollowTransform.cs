/*
 * Snaps onto the target plus offset every Update, also in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowTransform : FollowWithOffset
{
	void Update ()
	{
		UpdatePosition();
	}

	public void UpdatePosition()
	{
		if (followTarget != null)
			transform.position = followTarget.position + offset;
	}
}
