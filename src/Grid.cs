/*
 * A Grid component maps row and column cells to world positions and back, on either the XY plane
 * or the XZ plane, placing the grid relative to transform.position plus anchorOffset according to
 * the chosen anchor and margins. GetWorldPositionOnCoordinates does the core mapping. GetBounds
 * builds the outer box from the centres of the first and last cells, and
 * GetCoordinatesOnWorldPosition inverts the mapping inside that box. Coordinate is a serializable
 * row/column value and MarginValues holds the four edge margins. Each frame, Update compares the
 * layout fields and the camera aspect with copies saved earlier and notifies registered observers
 * when any of them changes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using QuateVia.ValtaNix.serialization;
using UnityEngine;

/// <summary>
/// A grid where the coordinates and step size can be queried.
/// </summary>
[Serializable]
public class Grid : MonoBehaviour
{

	/// <summary>
	/// Part of the snapshot of previous layout values that Update compares against to detect
	/// changes.
	/// </summary>
	private Vector3 old_anchorOffset;

	[Serializable]
	public struct Coordinate : ICustomSerializable, IEquatable<Coordinate>
	{
		/// <summary>
		/// IsValid compares only against this exact (-1, -1) value, so other negative coordinates
		/// still count as valid.
		/// </summary>
		public static readonly Coordinate Invalid = new Coordinate(-1, -1);

		public int Row;

		public int Column;

		public Coordinate(int row, int column)
		{
			Row = row;
			Column = column;
		}

		public bool IsValid()
		{
			return !Equals(Invalid);
		}

		public static Coordinate operator +(Coordinate a, Coordinate b)
		{
			return new Coordinate(a.Row + b.Row, a.Column + b.Column);
		}

		public static Coordinate operator -(Coordinate a, Coordinate b)
		{
			return new Coordinate(a.Row - b.Row, a.Column - b.Column);
		}

		public static bool operator ==(Coordinate a, Coordinate b)
		{
			return a.Row == b.Row && a.Column == b.Column;
		}

		public static bool operator !=(Coordinate a, Coordinate b)
		{
			return !(a == b);
		}

		public bool Equals(Coordinate other)
		{
			return (this == other);
		}

		public override bool Equals(object o)
		{
			// Only another boxed Coordinate can compare equal; any other type gives false.
			if (GetType() == o.GetType())
			{
				return Equals((Coordinate) o);
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Row goes in the upper bits and column in the lower bits; for example (2, 3) hashes
			// to 131072 + 3 = 131075.
			return (Row << 16) + Column;
		}

		public override String ToString()
		{
			return String.Format("(r:{0}, c:{1})", Row, Column);
		}

		/// <summary>
		/// Writes Row then Column as 16-bit shorts, 4 bytes in total; values outside the short
		/// range do not survive a round trip.
		/// </summary>
		public byte[] Serialize()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write((short) Row);
					writer.Write((short) Column);

					writer.Flush();
				}

				return stream.ToArray();
			}
		}

		/// <summary>
		/// Expects the 4-byte layout produced by Serialize and reads Row before Column.
		/// </summary>
		public void Deserialize(byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data, 0, data.Length))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					Row = (int) reader.ReadInt16();
					Column = (int) reader.ReadInt16();
				}
			}
		}

		public CustomSerializationType GetCustomSerializationType()
		{
			return CustomSerializationType.GRID_COORDINATE;
		}
	}

	/// <summary>
	/// Delegates to Coordinate's own equality and hash, so it can be passed to dictionaries and
	/// sets keyed by Coordinate.
	/// </summary>
	public class CoordinateEqualityComparer : IEqualityComparer<Coordinate>
	{
		public bool Equals(Coordinate a, Coordinate b)
		{
			return a.Equals(b);
		}

		public int GetHashCode(Coordinate a)
		{
			return a.GetHashCode();
		}
	}

	/// <summary>
	/// Pre-hardcoded anchor coordinates
	/// </summary>
	public enum AnchorPoint
	{
		CENTER = 0, // Middle of the grid
		LEFT, // Middle of the left edge, vertically centered
		RIGHT, // Middle of the right edge, vertically centered
		TOP_CENTER, // Middle of the top edge, horizontally centered
		TOP_LEFT, // Topmost left corner
		TOP_RIGHT, // Topmost right corner
		BOTTOM_CENTER, // Middle of the bottom edge, horizontally centered
		BOTTOM_LEFT, // Lowermost left corner
		BOTTOM_RIGHT // Lowermost right corner
	}

	/// <summary>
	/// Selects the anchor point
	/// </summary>
	public AnchorPoint anchor;

	public MarginValues margins;

	/// <summary>
	/// Starts at the shared zero instance; Update replaces it with a copy of margins, so in-place
	/// edits to margins still show up as a difference.
	/// </summary>
	private Grid.MarginValues old_margins = MarginValues.zero;

	[Serializable]
	public class MarginValues : IEquatable<MarginValues>
	{
		public static readonly MarginValues zero = new MarginValues(0, 0, 0, 0);

		public float top;
		public float bottom;
		public float right;
		public float left;

		/// <summary>
		/// The parameter order is top, bottom, left, right, which differs from the field order.
		/// </summary>
		public MarginValues(float top, float bottom, float left, float right)
		{
			this.top = top;
			this.bottom = bottom;
			this.left = left;
			this.right = right;
		}

		/// <summary>
		/// With a null argument, all four margins stay at 0.
		/// </summary>
		public MarginValues(MarginValues other)
		{
			if (other != null)
			{
				this.top = other.top;
				this.bottom = other.bottom;
				this.left = other.left;
				this.right = other.right;
			}
		}

		public bool Equals(MarginValues other)
		{
			if (other == null)
			{
				return false;
			}
			return top == other.top && bottom == other.bottom && left == other.left && right == other.right;
		}

		public override bool Equals(object o)
		{
			if (o != null && GetType() == o.GetType())
			{
				MarginValues otherMargins = (MarginValues) o;
				return Equals(otherMargins);
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Combines the hashes of the four margins with XOR.
			return top.GetHashCode() ^ bottom.GetHashCode() ^ left.GetHashCode() ^ right.GetHashCode();
		}
	}

	/// <summary>
	/// Sets the anchor offset that is used when calculating world positions
	/// </summary>
	public Vector3 anchorOffset = Vector3.zero;

	/// <summary>
	/// In world space
	/// </summary>
	public Vector2 cellSize = new Vector2(0.2f, 0.2f);

	/// <summary>
	/// Number of rows
	/// </summary>
	public int rows = 5;

	/// <summary>
	/// Number of columns
	/// </summary>
	public int columns = 5;

	public enum GridPlane
	{
		XY, // side view
		XZ // birds eye view
	}

	//Remember old values
	private GridPlane old_plane;
	/// <summary>
	/// The camera aspect is tracked so that screen shape changes also trigger observer
	/// notification.
	/// </summary>
	private float old_cameraAspect;
	private int old_rows, old_columns;
	private AnchorPoint old_anchor;
	private Vector2 old_cellSize;

	/// <summary>
	/// Resolved lazily in Update on first use.
	/// </summary>
	private Camera renderingCamera; // Camera that renders this object
	public GridPlane plane;

	public Bounds GetBoundsWithMargins()
	{
		return GetBounds(true);
	}

	public Bounds GetBoundsWithoutMargins()
	{
		return GetBounds(false);
	}

	/// <summary>
	/// Starts from the centres of cell (0,0) and the last cell, pushes each outward by half a cell
	/// to reach the outer edges, then optionally by the margins. In the XY plane y is up; in XZ, z
	/// is up. For example, 5x5 cells of 0.2 without margins: the centres are 0.8 apart, plus 0.2,
	/// giving size 1.0 x 1.0.
	/// </summary>
	private Bounds GetBounds(bool includeMargins = true)
	{
		var topLeft = GetWorldPositionOnCoordinates(0, 0);

		var bottomRight = GetWorldPositionOnCoordinates(rows - 1, columns - 1);

		Vector3 size;
		if (plane == GridPlane.XY)
		{
			topLeft += new Vector3(-cellSize.x, cellSize.y, 0f) * 0.5f;
			// The two-argument Vector3 leaves z at 0, so only x and y move.
			bottomRight += new Vector3(cellSize.x, -cellSize.y) * 0.5f;

			if (includeMargins)
			{
				topLeft += new Vector3(-margins.left, margins.top, 0.0f);
				bottomRight += new Vector3(margins.right, -margins.bottom);
			}

			size = new Vector3(bottomRight.x - topLeft.x, topLeft.y - bottomRight.y, 0f);
		}
		else
		{
			topLeft += new Vector3(-cellSize.x, 0f, cellSize.y) * 0.5f;
			bottomRight += new Vector3(cellSize.x, 0f, -cellSize.y) * 0.5f;

			if (includeMargins)
			{
				topLeft += new Vector3(-margins.left, 0.0f, margins.top);
				bottomRight += new Vector3(margins.right, 0f, -margins.bottom);
			}

			size = new Vector3(bottomRight.x - topLeft.x, 0, topLeft.z - bottomRight.z);
		}

		// The centre is the midpoint of the two outer corners.
		return new Bounds(Vector3.Lerp(topLeft, bottomRight, 0.5f), size);
	}

	private List<IObserver> m_observers = new List<IObserver>();

	/// <summary>
	/// A duplicate registration is ignored.
	/// </summary>
	public void Register(IObserver observer)
	{
		if (m_observers != null && !m_observers.Contains(observer))
		{
			m_observers.Add(observer);
		}
	}

	public bool Unregister(IObserver observer)
	{
		if (m_observers == null)
		{
			return false;
		}
		return m_observers.Remove(observer);
	}

	/// <summary>
	/// Each observer is passed this grid, in registration order.
	/// </summary>
	public virtual void NotifyObservers()
	{
		for (int i = 0; i < m_observers.Count; ++i)
		{
			m_observers[i].Notify(this);
		}
	}

	public Vector3 GetWorldPositionOnCoordinates(Coordinate c)
	{
		return GetWorldPositionOnCoordinates(c.Row, c.Column);
	}

	/// <summary>
	/// Calculates the cell size that results in whole grid fitting the desired width and height
	/// </summary>
	public Vector2 CellSizeFor(float gridWidth, float gridHeight)
	{
		// Width and height are fitted independently, so the resulting cells need not be square.
		float dx = CellSizeForWidth(gridWidth).x; // Aspect not needed as its 1
		float dy = CellSizeForHeight(gridHeight).y;
		return new Vector2(dx, dy);
	}

	/// <summary>
	/// Calculates the cell size that results in whole grid fitting the desired width
	/// </summary>
	public Vector2 CellSizeForWidth(float gridWidth, float checkAspect = 1.0f)
	{
		// For example, a width of 1.2 with left and right margins of 0.1 and 5 columns gives dx =
		// 1.0 / 5 = 0.2; the height is dx divided by checkAspect.
		float dx = (gridWidth - this.margins.left - this.margins.right) / this.columns;
		return new Vector2(dx, dx / checkAspect);
	}

	/// <summary>
	/// Calculates the cell size that results in whole grid fitting the desired height
	/// </summary>
	public Vector2 CellSizeForHeight(float gridHeight, float checkAspect = 1.0f)
	{
		// The row height comes from the usable height; the width is dy times checkAspect.
		float dy = (gridHeight - this.margins.top - this.margins.bottom) / this.rows;
		return new Vector2(dy * checkAspect, dy);
	}

	public Coordinate GetCoordinatesOnWorldPosition(Vector3 worldPosition)
	{
		// The bounds exclude margins, so a point in a margin returns Invalid.
		var bounds = GetBounds(false);
		if (plane == GridPlane.XY)
		{
			// The depth axis is set to the box centre, so Contains tests only the two in-plane
			// axes.
			worldPosition.z = bounds.center.z;
		}
		else if (plane == GridPlane.XZ)
		{
			worldPosition.y = bounds.center.y;
		}
		if (bounds.Contains(worldPosition))
		{
			float d = 0.0f;
			float l = worldPosition.x - bounds.min.x;
			if (plane == GridPlane.XY)
			{
				// Distance is measured down from the top edge because rows increase downward.
				d = bounds.max.y - worldPosition.y;
			}
			else if (plane == GridPlane.XZ)
			{
				d = bounds.max.z - worldPosition.z;
			}
			// Truncation picks the cell. The column is clamped because a point exactly on the
			// right edge divides to columns; for example l = 1.0 with cellSize 0.2 gives 5, which
			// becomes 4.
			int row = (int)(d / cellSize.y);
			int col = (int)(l / cellSize.x);
			return new Coordinate(row, Mathf.Min(columns - 1, col));
		}
		else
		{
			return Coordinate.Invalid;
		}
	}

	public Vector3 GetWorldPositionOnCoordinates(int row, int column)
	{
		var baseOffset = transform.position + anchorOffset;

		Vector2 offset = Vector2.zero;
		Vector2 anchorPoint = Vector2.zero;

		// Offset for size of the whole grid
		Vector2 gridSize = new Vector2(cellSize.x * (columns - 1), cellSize.y * (rows - 1));

		// anchorPoint shifts the centre of cell (0,0) so that the chosen anchor lands on
		// baseOffset, and offset pushes the grid inward by the margins on the anchored edges. For
		// example, CENTER with 5x5 cells of 0.2 gives anchorPoint (-0.4, 0.4), so cell (2,2) sits
		// exactly at baseOffset; CENTER ignores margins.
		switch (anchor)
		{
			case AnchorPoint.CENTER:
				anchorPoint = new Vector2(-gridSize.x * 0.5f, gridSize.y * 0.5f);
				break;
			case AnchorPoint.LEFT:
				// The half cell puts the left outer edge, not the first cell centre, on the
				// anchor.
				anchorPoint = new Vector2(0, gridSize.y * 0.5f) + new Vector2(cellSize.x * 0.5f, 0);
				offset += new Vector2(margins.left, 0);
				break;
			case AnchorPoint.RIGHT:
				anchorPoint = new Vector2(-gridSize.x, gridSize.y * 0.5f) + new Vector2(-cellSize.x * 0.5f, 0);
				offset += new Vector2(-margins.right, 0);
				break;
			case AnchorPoint.TOP_CENTER:
				anchorPoint = new Vector2(-gridSize.x * 0.5f, 0) + new Vector2(0, -cellSize.y * 0.5f);
				offset += new Vector2(0, -margins.top);
				break;
			case AnchorPoint.TOP_LEFT:
				anchorPoint = new Vector2(cellSize.x * 0.5f, -cellSize.y * 0.5f);
				offset += new Vector2(margins.left, -margins.top);
				break;
			case AnchorPoint.TOP_RIGHT:
				anchorPoint = new Vector2(-gridSize.x, 0) - new Vector2(cellSize.x, cellSize.y) * 0.5f;
				offset += new Vector2(-margins.right, -margins.top);
				break;
			case AnchorPoint.BOTTOM_CENTER:
				anchorPoint = new Vector2(-gridSize.x * 0.5f, gridSize.y) + new Vector2(0, cellSize.y * 0.5f);
				offset += new Vector2(0, margins.bottom);
				break;
			case AnchorPoint.BOTTOM_LEFT:
				anchorPoint = new Vector2(0, gridSize.y) + new Vector2(cellSize.x, cellSize.y) * 0.5f;
				offset += new Vector2(margins.left, margins.bottom);
				break;
			case AnchorPoint.BOTTOM_RIGHT:
				anchorPoint = new Vector2(-gridSize.x, gridSize.y) + new Vector2(-cellSize.x * 0.5f, cellSize.y * 0.5f);
				offset += new Vector2(-margins.right, margins.bottom);
				break;
		}

		Vector3 pos = baseOffset;
		// The 2D y component maps to world y in XY and to world z in XZ; rows step in the negative
		// direction.
		if (plane == GridPlane.XY)
		{
			pos += new Vector3(offset.x, offset.y, 0) + new Vector3(anchorPoint.x, anchorPoint.y, 0) +
			       new Vector3(column * cellSize.x, row * -cellSize.y, 0);
		}
		else if (plane == GridPlane.XZ)
		{
			pos += new Vector3(offset.x, 0, offset.y) + new Vector3(anchorPoint.x, 0, anchorPoint.y) +
			       new Vector3(column * cellSize.x, 0, row * -cellSize.y);
		}

		return pos;
	}

	// Update is called once per frame
	protected virtual void Update()
	{
		if (renderingCamera == null)
		{
			// Uses the first camera returned by RenderingCameras.
			renderingCamera = gameObject.RenderingCameras(true)[0];
		}


		//If value changed, notify observers
		if (old_plane != plane || old_anchor != anchor || old_cellSize != cellSize || !old_margins.Equals(margins) ||
		    old_rows != rows || old_columns != columns || old_anchorOffset != anchorOffset ||
		    Math.Abs(old_cameraAspect - renderingCamera.aspect) > Mathf.Epsilon)
		{
			old_plane = plane;
			old_anchor = anchor;
			old_cellSize = cellSize;
			// A copy is stored so that later edits to margins are not mirrored into the snapshot.
			old_margins = new MarginValues(margins);
			old_rows = rows;
			old_columns = columns;
			old_anchorOffset = anchorOffset;
			old_cameraAspect = renderingCamera.aspect;
			NotifyObservers();
		}
	}
}
