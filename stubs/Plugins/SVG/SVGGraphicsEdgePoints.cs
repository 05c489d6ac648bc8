// Stand-in for the SVG reading plug-in that SVGGrapho uses: not its code.
using UnityEngine;

/// <summary>The outline points that the shapes of an SVG file are turned into.</summary>
public class SVGGraphicsEdgePoints
{
    /// <summary>
    /// One point of an outline, in the file's pixel space (y down). Root is the outline's first
    /// point; previous is the point before (the last point, for the first point of a closed
    /// outline; null for the first point of an open one).
    /// </summary>
    public class Point
    {
        public Vector2 position;

        public Point Root;

        public Point previous;
    }
}
