using UnityEngine;

public class RelativeScaler : RelativeTransformerBase
{
	public enum AspectScaling
	{
		NO, FROM_VERTICAL, FROM_HORIZONTAL
	}

	[SerializeField]
	private AspectScaling m_aspectScaling;

	[SerializeField]
	private Vector2 m_relativeSize = Vector2.one; // parent.size * m_relativeSize

	public Vector2 Size
	{
		get {
			return m_relativeSize;
		}
		set {
			ApplyPropertyValue<Vector2>(ref m_relativeSize, value);
		}
	}

	public AspectScaling Aspect
	{
		get {
			return m_aspectScaling;
		}
		set {
			ApplyPropertyValue<AspectScaling>(ref m_aspectScaling, value);
		}
	}

	/******************************************************************//**
	 * Scales this object, if needed, so that it matches the
	 * relative size from the parent.
	 **********************************************************************/
	// This is unrelated to the size of the texture behind this, but if it
	// sounds odd, this means that basically this is the sprite's size.
	//
	// If the relative size is zero, then an "undefined" value is returned
	// (here just a (1,1,1) vector).
	// ---------------------------------------------------------------------
	private Vector3 GetRelativeScale(Bounds own, Bounds parent)
	{
		// A zero relative size means no scaling is applied, so zero is never used as a target.
		if (m_relativeSize.x == 0f || m_relativeSize.y == 0f)
		{
			return Vector3.one;
		}
		return new Vector3(
			(parent.size.x * m_relativeSize.x) / own.size.x,
			(parent.size.y * m_relativeSize.y) / own.size.y,
			1f);
	}

	protected override void OrderedUpdate()
	{
		Bounds parentBnds = ParentBounds;
		Bounds ownBnds = OwnBounds;

		// Zero-size bounds would divide by zero, so the scale is reset to one instead.
		if (parentBnds.size.x == 0 || parentBnds.size.y == 0 ||
			ownBnds.size.x == 0f || ownBnds.size.y == 0f)
		{
			transform.localScale = Vector3.one;
			return;
		}

		// Axis-aligned bounds are wrong for rotated objects, so scaling is refused and reset.
		if (transform.eulerAngles != Vector3.zero)
		{
			Debug.LogWarning("Unable to scale a rotated item " + name);
			transform.localScale = Vector3.one;
			return;
		}

		Vector3 relScale = GetRelativeScale(ownBnds, parentBnds);

		bool modifyScale = false;
		if (m_aspectScaling == AspectScaling.FROM_VERTICAL || m_aspectScaling == AspectScaling.NO)
		{
			// So we don't fuck up the sprites by scaling tiny bit around 1
			modifyScale = Mathf.Abs(relScale.y - 1f) > 0.01f;
		}
		if (!modifyScale)
		{
			if (m_aspectScaling == AspectScaling.FROM_HORIZONTAL || m_aspectScaling == AspectScaling.NO)
			{
				modifyScale = Mathf.Abs(relScale.x - 1f) > 0.01f;
			}
		}

		if (modifyScale)
		{
			float x = transform.localScale.x * relScale.x;
			float y = transform.localScale.y * relScale.y;

			// Note the switchup from vertical to x, horizontal to y!
			float useX = m_aspectScaling == AspectScaling.FROM_VERTICAL ? y : x;
			float useY = m_aspectScaling == AspectScaling.FROM_HORIZONTAL ? x : y;
			// In aspect modes z follows x, so depth scales uniformly too.
			float useZ = m_aspectScaling == AspectScaling.NO ? transform.localScale.z : useX;

			transform.localScale = new Vector3(useX, useY, useZ);

			OwnBoundsReader.Invalidate();
		}
	}
}
