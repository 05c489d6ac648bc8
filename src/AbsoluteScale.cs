/*
 * Holds the object's world scale at absoluteScale whatever its parents' scale is, by recomputing
 * the local scale every frame.
 */
using QuateVia;
using UnityEngine;

public class AbsoluteScale : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		// With local scale at one, lossyScale is just the parents' combined scale, which is what
		// the division needs.
		base.transform.localScale = Vector3.one;
		Vector3 lossyScale = base.transform.lossyScale;
		// If any parent axis is zero or negative, no division happens and the local scale stays at
		// one.
		if (lossyScale.x > 0f && lossyScale.y > 0f && lossyScale.z > 0f)
		{
			base.transform.localScale = new Vector3(this.absoluteScale.x / lossyScale.x, this.absoluteScale.y / lossyScale.y, this.absoluteScale.z / lossyScale.z);
		}
	}

	public Vector3 absoluteScale = new Vector3(1f, 1f, 1f);
}
