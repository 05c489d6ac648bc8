using UnityEngine;

/// <summary>
/// Sets a prefab's position relative to the parent's bounding box.
/// This way you can maintain same absolute position for the prefab in given coordinates.
/// </summary>
[DisallowMultipleComponent]
public class RelativePositioner : RelativeTransformerBase
{
	public enum AnchorPoint
	{
		TOP_LEFT, TOP_CENTER, TOP_RIGHT,
		CENTER_LEFT, CENTER, CENTER_RIGHT,
		BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT
	}

	[SerializeField]
	private Vector2 m_relativePosition = Vector2.zero; // relative position in parent

	[SerializeField]
	private Vector2 m_absoluteOffset = Vector2.zero; // absolute offset from the position

	[SerializeField]
	private AnchorPoint m_anchor = AnchorPoint.BOTTOM_LEFT;

	[SerializeField]
	private RectOffset m_pixelMargins = new RectOffset();

	private Bounds old_ownBounds = new Bounds();
	private Bounds old_parentBounds = new Bounds();
	/// <summary>
	/// This threshold is compared with squared distances, so a movement of about 0.0001 units
	/// counts as a change.
	/// </summary>
	private const float diffLimit = 9.999999e-09f; // diff squared is threashold

	public Vector2 Position
	{
		get {
			return m_relativePosition;
		}
		set {
			ApplyPropertyValue<Vector2>(ref m_relativePosition, value);
		}
	}

	public Vector2 Offset
	{
		get {
			return m_absoluteOffset;
		}
		set {
			ApplyPropertyValue<Vector2>(ref m_absoluteOffset, value);
		}
	}

	/// <summary>
	/// Absolute anchor point in object coordinates.
	/// </summary>
	public AnchorPoint Anchor
	{
		get {
			return m_anchor;
		}
		set {
			ApplyPropertyValue<AnchorPoint>(ref m_anchor, value);
		}
	}

	public RectOffset PixelMargins
	{
		get {
			return m_pixelMargins;
		}
		set {
			ApplyPropertyValue<RectOffset>(ref m_pixelMargins, value);
		}
	}

	private void Awake()
	{
		if (m_pixelMargins == null)
		{
			m_pixelMargins = new RectOffset();
		}
	}

	/// <summary>
	/// Takes the targetBounds in 'world' coordinates and the relative position (0 to 1) within these targetBounds.
	/// </summary>
	/// <returns>The relative position.</returns>
	protected Vector3 GetRelativePosition(Vector2 relativePosition, Bounds targetBounds)
	{
		// par.x and par.y are from 0 to 1 without the parent's margin coverted in. Multiply
		// with these basis vectors to get the position.
		Vector3 parentBasis = new Vector3(targetBounds.min.x, targetBounds.min.y, 0.0f);
		// Relative (0,0) is the parent's bottom-left corner and (1,1) its top-right; for example,
		// (0.5,0.5) in a 10 by 4 box at the origin is (5,2).
		Vector3 parentTranslation = new Vector3(targetBounds.size.x * relativePosition.x, targetBounds.size.y * relativePosition.y);

		return parentBasis + parentTranslation;
	}

	/// <summary>
	/// Gets the anchor position in this object's bounds. Uses pixel margins from owner of the script.
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="anchor">Anchor on this object's bounds (closest side for example).</param>
	/// <param name="targetBounds">This object's bounds (in world space)</param>
	/// <param name="renderingCamera">Rendering camera determining pixels per unit.</param>
	/// <param name="margins">Possible pixel margins..</param>
	private static Vector3 GetAnchorPosition(AnchorPoint anchor, Bounds targetBounds, Camera renderingCamera, RectOffset margins)
	{
		float marginL = 0, marginR = 0, marginT = 0, marginB = 0;

		if (renderingCamera != null)
		{
			if (renderingCamera.orthographic)
			{
				// One screen pixel in world units: orthographicSize 5 at a height of 1000 pixels
				// gives 0.01, so a 10-pixel margin is 0.1 units.
				float pixelSizeInWorldCoords = renderingCamera.orthographicSize * 2.0f / renderingCamera.pixelHeight;
				marginL = margins.left * pixelSizeInWorldCoords;
				marginR = margins.right * pixelSizeInWorldCoords;
				marginT = margins.top * pixelSizeInWorldCoords;
				marginB = margins.bottom * pixelSizeInWorldCoords;
			}
			else
			{
				// Margins are supported only for orthographic cameras; with no camera they are
				// treated as zero.
				if (margins.left != 0 || margins.right != 0 || margins.top != 0 || margins.bottom != 0)
				{
					throw new System.NotImplementedException();
				}
			}
		}

		Vector3 result = Vector3.zero;
		switch (anchor)
		{
			case AnchorPoint.BOTTOM_LEFT:
				result = new Vector3(targetBounds.min.x, targetBounds.min.y) + new Vector3(-marginL, -marginB);
				break;
			case AnchorPoint.BOTTOM_CENTER:
				result = new Vector3(targetBounds.center.x, targetBounds.min.y) + new Vector3(0.0f, -marginB);
				break;
			case AnchorPoint.BOTTOM_RIGHT:
				result = new Vector3(targetBounds.max.x, targetBounds.min.y) + new Vector3(marginR, -marginB);
				break;
			case AnchorPoint.TOP_LEFT:
				result = new Vector3(targetBounds.min.x, targetBounds.max.y) + new Vector3(-marginL, marginT);
				break;
			case AnchorPoint.TOP_CENTER:
				result = new Vector3(targetBounds.center.x, targetBounds.max.y) + new Vector3(0, marginT);
				break;
			case AnchorPoint.TOP_RIGHT:
				result = new Vector3(targetBounds.max.x, targetBounds.max.y) + new Vector3(marginR, marginT);
				break;
			case AnchorPoint.CENTER_LEFT:
				result = new Vector3(targetBounds.min.x, targetBounds.center.y) + new Vector3(-marginL, 0.0f);
				break;
			case AnchorPoint.CENTER:
				// The center anchor ignores all margins.
				result = new Vector3(targetBounds.center.x, targetBounds.center.y);
				break;
			case AnchorPoint.CENTER_RIGHT:
				result = new Vector3(targetBounds.max.x, targetBounds.center.y) + new Vector3(marginR, 0.0f);
				break;
			default:
				break;
		}
		return result;
	}

	protected override void OrderedUpdate()
	{
		Bounds parent = ParentBounds;
		Bounds cur = OwnBounds;

		float parentsize = (parent.size - old_parentBounds.size).sqrMagnitude;
		float parentcenter = (parent.center - old_parentBounds.center).sqrMagnitude;
		float curDiff = (cur.size - old_ownBounds.size).sqrMagnitude;
		float curcenter = (cur.center - old_ownBounds.center).sqrMagnitude;

		bool parentChanged = parentsize > diffLimit || parentcenter > diffLimit;
		bool curChanged = curDiff > diffLimit || curcenter > diffLimit;
		if (parentChanged || curChanged || changedViaProperty)
		{
			if (parentChanged) {
				old_parentBounds = parent;
			}
			if (curChanged) {
				old_ownBounds = cur;
			}

			// The offset from the anchor to the pivot is kept, so the chosen anchor, not the
			// pivot, lands on the relative point.
			Vector3 curToAnchor = transform.position - GetAnchorPosition(m_anchor, cur, RenderingCamera, m_pixelMargins);

			Vector3 parentRelative = GetRelativePosition(m_relativePosition, parent);
			Vector3 parentPos = parentRelative + curToAnchor + new Vector3(m_absoluteOffset.x, m_absoluteOffset.y);

			// Only x and y are moved; depth is preserved.
			transform.position = new Vector3(parentPos.x, parentPos.y, transform.position.z);

			// Moving the object changes its own bounds, so the cache is dropped for children that
			// read it.
			OwnBoundsReader.Invalidate();
		}

		// Property changes force exactly one reposition, even when no bounds moved.
		changedViaProperty = false;
	}
}
