/*
 * Lays out a grid of rows by columns cells on the XY or XZ plane, placed at the object's transform
 * plus anchorOffset and shifted by an anchor point, the cell size and the margins.
 * GetWorldPositionOnCoordinates maps a cell to the world position of its centre. GetBounds builds
 * on it from the first and last cell centres, and GetCoordinatesOnWorldPosition inverts it through
 * the margin-free bounds. Each Update compares the public layout fields and the camera aspect with
 * cached copies and, on any difference, refreshes the cache and notifies every registered
 * observer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.ValtaNix.serialization;
using UnityEngine;

[Serializable]
public class MapScreenGrid : MonoBehaviour {

    /// <summary>
    /// Cached copies of the layout as last seen by Update. old_cameraAspect starts at 0, so a
    /// camera with a nonzero aspect triggers a notification on the first Update.
    /// </summary>
    private GridPlane old_plane;
    private float     old_cameraAspect; 
    private int       old_rows;
    private int       old_columns;
    private AnchorPoint     old_anchor;
    private Vector2         old_cellSize;
    /// <summary>
    /// Starts as the shared MarginValues.zero instance, but Update only ever replaces it with a
    /// fresh copy and never writes through it.
    /// </summary>
    private MarginValues    old_margins   = MarginValues.zero;
    private Vector3         old_anchorOffset;
    private Camera          renderingCamera;
    private List<IObserver> m_observers = new List<IObserver>();

    public GridPlane plane;

    public AnchorPoint anchor;

    public MarginValues margins;

    /// <summary>
    /// Added to transform.position to give the anchor point that every cell position is measured
    /// from.
    /// </summary>
    public Vector3 anchorOffset = Vector3.zero;
    
    public Vector2 cellSize = new Vector2(0.2f, 0.2f);

    public int rows = 5;
    public int columns = 5;

    public enum AnchorPoint
    {
        CENTER,
        LEFT,
        RIGHT,
        TOP_CENTER,
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_CENTER,
        BOTTOM_LEFT,
        BOTTOM_RIGHT
    }

    public enum GridPlane
    {
        XY,
        XZ
    }

    [Serializable]
    public struct Coordinate : ICustomSerializable, IEquatable<Coordinate>
    {
        /// <summary>
        /// IsValid rejects only this exact pair, so other negative or out-of-range coordinates
        /// still count as valid.
        /// </summary>
        public static readonly Coordinate Invalid = new Coordinate(-1, -1);

        public int Row;
        public int Column;

        public Coordinate(int row, int column)
        {
            this.Row    = row;
            this.Column = column;
        }

        public bool IsValid()
        {
            return !Equals(Coordinate.Invalid);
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
            return this == other;
        }

        public override bool Equals(object o)
        {
            return (this.GetType() == o.GetType()) ? this.Equals((Coordinate) o) : false;
        }

        public override int GetHashCode()
        {
            // Row fills the high bits and Column the low bits, e.g. (2, 3) hashes to 131072 + 3 =
            // 131075.
            return (this.Row << 16) + Column;
        }

        public override string ToString()
        {
            return string.Format("(r:{0}, c:{1})", this.Row, this.Column);
        }

        /// <summary>
        /// Writes Row then Column as two 16-bit values, four bytes in all, so only values in
        /// -32768..32767 round-trip.
        /// </summary>
        public byte[] Serialize()
        {
            using(var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write((short) this.Row);
                    writer.Write((short) this.Column);
                    writer.Flush();
                }

                return stream.ToArray();
            }
        }
        /// <summary>
        /// Reads the two 16-bit values in the order Serialize wrote them. Data shorter than four
        /// bytes makes ReadInt16 throw EndOfStreamException.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            using(MemoryStream stream = new MemoryStream(data, 0, data.Length))
            {
                using(BinaryReader reader = new BinaryReader(stream))
                {
                    this.Row    = reader.ReadInt16();
                    this.Column = reader.ReadInt16();
                }
            }
        }

        public CustomSerializationType GetCustomSerializationType()
        {
            return CustomSerializationType.GRID_COORDINATE;
        }
    }

    /// <summary>
    /// A class rather than a struct, so assigning it shares the instance; Update therefore caches a
    /// copy to detect in-place edits of the four fields.
    /// </summary>
    [Serializable]
    public class MarginValues : IEquatable<MarginValues>
    {
        public static readonly MarginValues zero = new MarginValues(0, 0, 0, 0);

        public float top;
        public float bottom;
        public float right;
        public float left;

        /// <summary>
        /// The parameters are ordered top, bottom, left, right, which differs from the order the
        /// fields are declared in.
        /// </summary>
        public MarginValues(float top, float bottom, float left, float right)
        {
            this.top    = top;
            this.bottom = bottom;
            this.left   = left;
            this.right  = right;
        }

        /// <summary>
        /// A null argument leaves all four margins at 0.
        /// </summary>
        public MarginValues(MarginValues other)
        {
            if(other != null)
            {
                this.top    = other.top;
                this.bottom = other.bottom;
                this.left   = other.left;
                this.right  = other.right;
            }
        }

        public bool Equals(MarginValues other)
        {
            if(other == null)
            {
                return false;
            }

            return 
                this.top    == other.top    &&
                this.bottom == other.bottom &&
                this.left   == other.left   &&
                this.right  == other.right;
        }

        public override bool Equals(object o)
        {
            return (this.GetType() == o.GetType()) ? this.Equals((MarginValues) o) : false;
        }

        public override int GetHashCode()
        {
            return this.top.GetHashCode() ^ this.bottom.GetHashCode() ^ this.left.GetHashCode() ^ this.right.GetHashCode();
        }
    }
    
    /// <summary>
    /// Delegates to Coordinate's own equality and hash, for collections that take an explicit
    /// comparer.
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
    
    public Bounds GetBoundsWithMargins()
    {
        return this.GetBounds(true);
    }

    public Bounds GetBoundsWithoutMargins()
    {
        return this.GetBounds(false);
    }

    /// <summary>
    /// Takes the centres of cell (0, 0) and cell (rows-1, columns-1) and pushes each outward by
    /// half a cell and, optionally, by the margins. Example: a 5x5 grid of 0.2 cells, CENTER anchor
    /// at the origin, gives centres (-0.4, 0.4) and (0.4, -0.4), so the corners are (-0.5, 0.5) and
    /// (0.5, -0.5), and the result is a 1x1 box centred on the origin.
    /// </summary>
    private Bounds GetBounds(bool includeMargins=true)
    {
        var topLeft     = this.GetWorldPositionOnCoordinates(0, 0);
        var bottomRight = this.GetWorldPositionOnCoordinates(rows - 1, columns - 1);
        Vector3 size;

        if(this.plane == GridPlane.XY)
        {
            topLeft     += new Vector3(-this.cellSize.x,  this.cellSize.y, 0) * 0.5f;
            bottomRight += new Vector3( this.cellSize.x, -this.cellSize.y) * 0.5f;

            if(includeMargins)
            {
                topLeft     += new Vector3(-margins.left, margins.top, 0);
                bottomRight += new Vector3(margins.right, -margins.bottom, 0);
            }

            // Zero thickness on the axis off the plane; the centre is the midpoint of the two
            // corners.
            size = new Vector3(bottomRight.x - topLeft.x, topLeft.y - bottomRight.y, 0);
        }
        else
        {
            // On XZ the grid's "top" is +z, so the vertical margins and half cells move along z.
            topLeft     += new Vector3(-this.cellSize.x, 0,  this.cellSize.y) * 0.5f;
            bottomRight += new Vector3( this.cellSize.x, 0, -this.cellSize.y) * 0.5f;

            if(includeMargins)
            {
                topLeft     += new Vector3(-margins.left, 0, margins.top);
                bottomRight += new Vector3(margins.right, 0, -margins.bottom);
            }

            size = new Vector3(bottomRight.x - topLeft.x, 0, topLeft.z - bottomRight.z);
        }

        return new Bounds(Vector3.Lerp(topLeft, bottomRight, 0.5f), size);
    }

    /// <summary>
    /// Duplicate registrations are ignored, so each observer is notified once per change.
    /// </summary>
    public void Register(IObserver observer)
    {
        if(m_observers != null && !m_observers.Contains(observer))
        {
            m_observers.Add(observer);
        }
    }

    public bool Unregister(IObserver observer)
    {
        if(m_observers == null)
        {
            return false;
        }

        return m_observers.Remove(observer);
    }

    /// <summary>
    /// Each observer receives this grid, so it can read the new layout back through the public
    /// methods.
    /// </summary>
    public virtual void NotifyObservers()
    {
        for(int i = 0; i < m_observers.Count; ++i)
        {
            m_observers[i].Notify(this);
        }
    }
    
    /// <summary>
    /// Returns a world position given grid coordinate.
    /// </summary>
    public Vector3 GetWorldPositionOnCoordinates(Coordinate c)
    {
        return this.GetWorldPositionOnCoordinates(c.Row, c.Column);
    }

    /// <summary>
    /// Calculates a cell size given width and height. It adapts to the grid's columns and rows and maintains the cell's aspect ratio.
    /// </summary>
    public Vector2 CellSizeFor (float gridWidth, float gridHeight)
    {
        // Fits x to the width and y to the height independently, each with an aspect of 1, so the
        // returned cell is not kept at a fixed ratio.
        float width  = this.CellSizeForWidth(gridWidth).x;
        float height = this.CellSizeForHeight(gridHeight).y;

        return new Vector2(width, height);
    }

    /// <summary>
    /// Calculates a cell size given width. It adapts to the grid's columns and maintains the cell's aspect ratio.
    /// </summary>
    public Vector2 CellSizeForWidth (float gridWidth, float checkAspect = 1)
    {
        // Example: gridWidth 2, left and right margins 0.25, 5 columns gives (2 - 0.5) / 5 = 0.3;
        // with checkAspect 1.5 the result is (0.3, 0.2). Zero columns gives an infinite or NaN
        // size, since this is float division.
        float size = (gridWidth - this.margins.left - this.margins.right)/this.columns;
        return new Vector2(size, size / checkAspect);
    }

    /// <summary>
    /// Calculates a cell size given height. It adapts to the grid's rows and maintains the cell's aspect ratio.
    /// </summary>
    public Vector2 CellSizeForHeight(float gridHeight, float checkAspect = 1)
    {
        // Same as the width case, but the aspect scales x up instead of y down.
        float size = (gridHeight - this.margins.top - this.margins.bottom) / this.rows;
        return new Vector2(size * checkAspect, size);
    }

    /// <summary>
    /// Works against the bounds without margins, so points in the margin area return Invalid.
    /// </summary>
    public Coordinate GetCoordinatesOnWorldPosition(Vector3 worldPosition)
    {
        var bounds = this.GetBounds(false);

        if(this.plane == GridPlane.XY)
        {
            // Moves the point onto the grid's plane so Contains only tests the two in-plane axes.
            worldPosition.z = bounds.center.z;
        }
        else if (this.plane == GridPlane.XZ)
        {
            worldPosition.y = bounds.center.y;
        }

        if(bounds.Contains(worldPosition))
        {   
            // Lets find how many columns and rows each axis has

            float yLen = 0;

            float xDiff = worldPosition.x - bounds.min.x;

            if(this.plane == GridPlane.XY)
            {
                // Rows count down from the top edge and columns right from the left edge. Example
                // with the 5x5, 0.2 grid: the point (0.05, 0.12) gives xDiff 0.55, so column 2,
                // and yLen 0.38, so row 1.
                yLen = bounds.max.y - worldPosition.y;
            }
            else if (this.plane == GridPlane.XZ)
            {
                yLen = bounds.max.z - worldPosition.z;
            }

            var row = (int)(yLen/this.cellSize.y);
            var column = (int)(xDiff / this.cellSize.x);

            // The column is clamped so that an xDiff equal to the full width maps to the last
            // column rather than to columns.
            return new Coordinate(row,  Mathf.Min(this.columns - 1, column));
        }

        return Coordinate.Invalid;
    }

    /// <summary>
    /// Cell positions are not range-checked; coordinates outside the grid extrapolate along the
    /// same spacing.
    /// </summary>
    public Vector3 GetWorldPositionOnCoordinates(int row, int column)
    {   
        var anchoredPosition = this.transform.position + this.anchorOffset;
        
        var positionOffset = Vector2.zero;
        var gridOffset     = Vector2.zero;

        // Distance between the centres of the first and last cell on each axis.
        var grid = new Vector2(this.cellSize.x*(this.columns-1), this.cellSize.y*(this.rows-1));

        switch (this.anchor)
        {
        // With CENTER the anchor is the grid's middle, so neither margins nor half cells apply;
        // the edge anchors treat the anchor as the outer edge and add half a cell plus the margin
        // on the anchored sides.
        case AnchorPoint.CENTER:
            gridOffset = new Vector2(-grid.x*0.5f, grid.y*0.5f);
            break;

        case AnchorPoint.LEFT:
            gridOffset = new Vector2(0, grid.y*0.5f) + new Vector2(cellSize.x*0.5f, 0);
            positionOffset += new Vector2(margins.left, 0);
            break;

        case AnchorPoint.RIGHT:
            gridOffset = new Vector2(-grid.x, grid.y*0.5f) + new Vector2(-cellSize.x*0.5f, 0);
            positionOffset += new Vector2(-margins.right, 0);
            break;

        case AnchorPoint.TOP_CENTER:
            gridOffset = new Vector2(-grid.x*0.5f, 0) + new Vector2(0, -cellSize.y*0.5f);
            positionOffset += new Vector2(0, -margins.top);
            break;

        case AnchorPoint.TOP_LEFT:
            // Example: cellSize 0.2, left margin 0.1, top margin 0.05 puts cell (0, 0) at anchor +
            // (0.2, -0.15) and cell (1, 2) at anchor + (0.6, -0.35).
            gridOffset = new Vector2(cellSize.x*0.5f, -cellSize.y*0.5f);
            positionOffset += new Vector2(margins.left, -margins.top);
            break;

        case AnchorPoint.TOP_RIGHT:
            gridOffset = new Vector2(-grid.x, 0) - new Vector2(cellSize.x, cellSize.y)*0.5f;
            positionOffset += new Vector2(-margins.right, -margins.top);
            break;

        case AnchorPoint.BOTTOM_CENTER:
            gridOffset = new Vector2(-grid.x*0.5f, grid.y) + new Vector2(0, cellSize.y*0.5f);
            positionOffset += new Vector2(0, margins.bottom);
            break;

        case AnchorPoint.BOTTOM_LEFT:
            gridOffset = new Vector2(0, grid.y) + new Vector2(cellSize.x, cellSize.y)*0.5f;
            positionOffset += new Vector2(margins.left, margins.bottom);
            break;

        case AnchorPoint.BOTTOM_RIGHT:
            gridOffset = new Vector2(-grid.x, grid.y) + new Vector2(-cellSize.x*0.5f, cellSize.y*0.5f);
            positionOffset += new Vector2(-margins.right, margins.bottom);
            break;
        }
    
        var world = anchoredPosition;
        
        if(this.plane == GridPlane.XY)
        {
            // Columns advance along +x and rows along -y, so row 0 is the top row.
            world += new Vector3(positionOffset.x, positionOffset.y, 0) +
                     new Vector3(gridOffset.x, gridOffset.y, 0) +
                     new Vector3(column*(this.cellSize.x), row*-(this.cellSize.y), 0);
        }
        else if (this.plane == GridPlane.XZ)
        {
            // The 2D y component is mapped onto z for the XZ plane.
            world += new Vector3(positionOffset.x, 0, positionOffset.y) +
                     new Vector3(gridOffset.x, 0, gridOffset.y) +
                     new Vector3(column*this.cellSize.x, 0, row*-this.cellSize.y);
        }
        return world;
    }

    protected virtual void Update()
    {
        if (this.renderingCamera == null)
        {
            // The camera is cached after the first lookup, and the first camera returned by
            // RenderingCameras is used.
            this.renderingCamera = gameObject.RenderingCameras()[0];
        }

        // The camera aspect plays no part in the grid maths; it is watched only so observers
        // re-lay out when the view's shape changes.
        if (this.old_plane != this.plane || 
            this.old_anchor != this.anchor ||
            this.old_cellSize != this.cellSize ||
            !this.old_margins.Equals(this.margins) ||
            this.old_rows != this.rows ||
            this.old_columns != this.columns ||
            this.old_anchorOffset != this.anchorOffset ||
            Math.Abs(this.old_cameraAspect - this.renderingCamera.aspect) > Mathf.Epsilon)
        {
            this.old_plane = this.plane;
            this.old_anchor = this.anchor;
            this.old_cellSize = this.cellSize;
            // Stores a copy, so later edits to the fields of margins still show up as a
            // difference.
            this.old_margins = new MarginValues(this.margins);
            this.old_rows = this.rows;
            this.old_columns = this.columns;
            this.old_anchorOffset = this.anchorOffset;
            this.old_cameraAspect = this.renderingCamera.aspect;

            // Called after the cache is updated, so an observer that changes a field during Notify
            // triggers one more notification on the next frame.
            this.NotifyObservers();
        }
    }
}
