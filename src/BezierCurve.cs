using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class is inspired by the Unity documentation about how to form a
/// normal curve by using Bezier curves, see
/// http://docs.unity3d.com/Documentation/Components/Bezier-path.js
/// 
/// Modified heavily to fit the game requirements (moved from procedural
/// script into MonoBehaviour etc)
/// </summary>
public class BezierCurve : MonoBehaviour
{
    /// <summary>
    /// Segments form a doubly linked chain in which each segment's end point is the next segment's
    /// P0, so moving one anchor can change control points up to two segments back.
    /// </summary>
    [System.Serializable]
    public class CubicSegment
    {
        /// <summary>
        /// A const is never serialized, so the attribute has no effect; the value only scales
        /// control point length.
        /// </summary>
        [SerializeField]
        private const float CONTROL_POINT_RELATIVE_LENGTH = 0.3f;
        [SerializeReference]
        private CubicSegment m_previous;
        [SerializeReference]
        private CubicSegment m_next;
        [SerializeField]
        private Vector3[] m_points = new Vector3[4];
        [SerializeField]
        private bool m_needsUpdate = true;
        /// <summary>
        /// Setting Previous links this segment into the chain and invalidates both sides.
        /// </summary>
        public CubicSegment(Vector3 from, Vector3 to, CubicSegment previous)
        {
            m_points[0] = from;
            m_points[3] = to;
            Previous = previous;
        }

        public CubicSegment()
        {

        }

        public CubicSegment(Vector3 from)
        {
            m_points[0] = from;
        }

        public CubicSegment(Vector3 from, CubicSegment previous)
        {
            m_points[0] = from;
            Previous = previous;
        }

        public Vector3 P0
        {
            get
            {
                return m_points[0];
            }
            // Changing P0 moves the end of the previous segment, and the previous-previous segment
            // uses this point when aiming its outgoing control point, so both must recompute.
            set
            {
                m_points[0] = value;
                Invalidate();
                // Invalidate previous of previous, because we have two control points
                // that rely on us
                if (m_previous != null)
                {
                    m_previous.Invalidate();
                    if (m_previous.m_previous != null)
                    {
                        m_previous.m_previous.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Control points are derived lazily: reading P1 or P2 recomputes them once after any
        /// invalidation.
        /// </summary>
        public Vector3 P1
        {
            get
            {
                if (m_needsUpdate)
                {
                    UpdateControlPoints();
                }
                return m_points[1];
            }
            protected set
            {
                m_points[1] = value;
            }
        }

        public Vector3 P2
        {
            get
            {
                if (m_needsUpdate)
                {
                    UpdateControlPoints();
                }
                return m_points[2];
            }
            protected set
            {
                m_points[2] = value;
            }
        }

        /// <summary>
        /// Only the last segment in a chain uses its own stored end point; every other segment
        /// reads the next segment's P0, so a stored value there is ignored.
        /// </summary>
        public Vector3 P3
        {
            get
            {
                if (m_next != null)
                {
                    return m_next.P0;
                }
                else
                {
                    return m_points[3];
                }
            }
            // The stored end point is always written, but it only takes effect, and only
            // invalidates, when there is no next segment.
            set
            {
                m_points[3] = value;
                if (m_next == null)
                {
                    Invalidate();
                    if (m_previous != null)
                    {
                        m_previous.Invalidate();
                    }
                }
            }
        }

        public CubicSegment Next
        {
            get
            {
                return m_next;
            }
            // Keeps both links consistent: the old next and the new value's old previous are
            // detached first, so a segment is never the next of two segments.
            set
            {
                // If there was a previous next, break it
                if (m_next != null)
                {
                    m_next.m_previous = null;
                    m_next.Invalidate();
                }
                // Break the previous of the new value
                if (value != null)
                {
                    if (value.m_previous != null)
                    {
                        value.m_previous.m_next = null;
                        value.m_previous.Invalidate();
                    }
                    value.m_previous = this;
                    value.Invalidate();
                }
                m_next = value;
                Invalidate();
            }
        }

        public CubicSegment Previous
        {
            get
            {
                return m_previous;
            }
            // Mirror of Next: detaches the old previous and the new value's old next before
            // linking.
            set
            {
                // If there was a previous next, break it
                if (m_previous != null)
                {
                    m_previous.m_next = null;
                    m_previous.Invalidate();
                }
                // Break the previous of the new value
                if (value != null)
                {
                    if (value.m_next != null)
                    {
                        value.m_next.m_previous = null;
                        value.m_next.Invalidate();
                    }
                    value.m_next = this;
                    value.Invalidate();
                }
                m_previous = value;
                Invalidate();
            }
        }

        private bool IsValid
        {
            get
            {
                return !m_needsUpdate;
            }
            set
            {
                m_needsUpdate = !value;
            }
        }

        private void Invalidate()
        {
            IsValid = false;
        }

        public float SegmentLength
        {
            get
            {
                return InterpolateLength(P0, P1, P2, P3);
            }
        }

        public override string ToString()
        {
            return String.Format("[CubicSegment: P0={0}, P1={1}, P2={2}, P3={3}]{4}", P0, P1, P2, P3, Next == null ? String.Empty : " -> " + Next.ToString());
        }

        /// <summary>
        /// Approximates arc length with a polyline of 0.05 steps in t. The loop runs while t is at
        /// most 1, so the final sample can lie a little past t = 1 and add a small extra span.
        /// </summary>
        private float InterpolateLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 lastPos = p0;
            float t = 0f;
            float length = 0f;
            while (t <= 1f)
            {
                t += 0.05f;
                Vector3 pos = PointAt(p0, p1, p2, p3, t);
                length += Vector3.Magnitude(lastPos - pos);
                lastPos = pos;
            }
            return length;
        }

        /// <summary>
        /// Returns a point from given position between anchor and control points.
        /// </summary>
        /// <param name="t">Position on the curve from 0 to 1.0f</param>
        /// <returns></returns>
        public Vector3 PointAt(float t)
        {
            return PointAt(P0, P1, P2, P3, t);
        }

        public Vector3 DirectionAt(float t)
        {
            return DirectionAt(P0, P1, P2, P3, t);
        }

        /// <summary>
        /// Control points start at the anchors and point toward the other anchor; with neighbours
        /// they are bent to the average of the incoming and outgoing directions so adjacent
        /// segments meet smoothly.
        /// </summary>
        private void UpdateControlPoints()
        {
            Vector3 p0 = P0;
            Vector3 p3 = P3;
            Vector3 p1 = p3 - p0;
            Vector3 p2 = p0 - p3;

            if (Previous != null)
            {
                // Update the direction of curve from our P0 to P3 by calculating an average between
                // previous CtrlPoints from previous point (which was replaced by our P0 by a call to Previous
                // property getter), and ourselves.
                p1 = Vector3.Slerp(Vector3.Normalize(p0 - Previous.P0), Vector3.Normalize(p3 - p0), 0.5f);
            }
            if (Next != null)
            {
                // Do the same but with forward segment. If there is no forward segment (e.g P3 actually
                // is last point in a CubicSegment chain), then CtrlPoint P2 is relative to P3 perpendicular
                // direction
                p2 = Vector3.Slerp(Vector3.Normalize(p3 - Next.P3), Vector3.Normalize(p0 - p3), 0.5f);
            }

            // The relative length of control points is dependant on distance between P0 and P3
            // scaled by CONTROL_POINT_RELATIVE_LENGTH
            var ctrlLength = Mathf.Max(Vector3.Distance(p0, p3) * CONTROL_POINT_RELATIVE_LENGTH, 0f);

            P1 = p0 + p1.normalized * ctrlLength;
            P2 = p3 + p2.normalized * ctrlLength;
            IsValid = true;
        }
        
        /// <summary>
        /// Builds a chain from at least two points and returns its head; n points give n - 1
        /// segments. With exactly one point the segment list stays empty and indexing it throws, so
        /// callers pass two or more points.
        /// </summary>
        public static CubicSegment FromPoints(IList<Vector3> points)
        {
            if (points.Count > 0)
            {
                List<CubicSegment> segments = new List<CubicSegment>(points.Count - 1);
                for (int i = 0; i < (points.Count - 1); ++i)
                {
                    CubicSegment seg = new CubicSegment();
                    seg.m_points[0] = points[i];
                    if (i < points.Count - 1)
                    {
                        // Set it's end point
                        seg.m_points[3] = points[i + 1];
                    }
                    if (i > 0)
                    {
                        // Set as next of previous
                        seg.m_previous = segments[i - 1];
                        // Set as previous of next
                        segments[i - 1].m_next = seg;
                    }

                    segments.Add(seg);
                }
                // Update control points of all to get nice curve
                foreach (var seg in segments)
                {
                    seg.UpdateControlPoints();
                }
                // Return the first "segment" to give access to the whole chain
                return segments[0];
            }
            return null;
        }

        /// <summary>
        /// Standard cubic Bezier evaluation; t = 0 gives p0 and t = 1 gives p3.
        /// </summary>
        public static Vector3 PointAt(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            var px = Mathf.Pow(1f - t, 3f) * p0.x + 3f * Mathf.Pow(1f - t, 2f) * t * p1.x + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2.x + Mathf.Pow(t, 3f) * p3.x;
            var py = Mathf.Pow(1f - t, 3f) * p0.y + 3f * Mathf.Pow(1f - t, 2f) * t * p1.y + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2.y + Mathf.Pow(t, 3f) * p3.y;
            var pz = Mathf.Pow(1f - t, 3f) * p0.z + 3f * Mathf.Pow(1f - t, 2f) * t * p1.z + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2.z + Mathf.Pow(t, 3f) * p3.z;
            return new Vector3(px, py, pz);
        }

        /// <summary>
        /// First derivative of the cubic; its length varies along the curve, so callers normalize
        /// it when they need a direction.
        /// </summary>
        public static Vector3 DirectionAt(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            var px = 3f * Mathf.Pow(1f - t, 2f) * (p1.x - p0.x) + 6f * (1f - t) * t * (p2.x - p1.x) + 3f * Mathf.Pow(t, 2f) * (p3.x - p2.x);
            var py = 3f * Mathf.Pow(1f - t, 2f) * (p1.y - p0.y) + 6f * (1f - t) * t * (p2.y - p1.y) + 3f * Mathf.Pow(t, 2f) * (p3.y - p2.y);
            var pz = 3f * Mathf.Pow(1f - t, 2f) * (p1.z - p0.z) + 6f * (1f - t) * t * (p2.z - p1.z) + 3f * Mathf.Pow(t, 2f) * (p3.z - p2.z);
            return new Vector3(px, py, pz);
        }
    }

    [SerializeReference]
    private CubicSegment m_segmentRoot;

    /// <summary>
    /// All points in curve serialized to a list
    /// </summary>
    public IList<Vector3> Points
    {
        get
        {
            if (m_segmentRoot == null)
            {
                return new List<Vector3>();
            }
            var points = new List<Vector3>();
            for (CubicSegment seg = m_segmentRoot; seg != null; seg = seg.Next)
            {
                points.Add(seg.P0);
                if (seg.Next == null)
                {
                    points.Add(seg.P3);
                }
            }
            return points;
        }
        // Fewer than two points clear the curve, after which From and To return zero.
        set
        {
            if (value.Count <= 1)
            {
                // If there's not enough points create
                // a null CubicSegment
                m_segmentRoot = null;
            }
            else
            {
                // Set the first curve segment
                m_segmentRoot = CubicSegment.FromPoints(value);
            }
        }
    }

    /// <summary>
    /// Sum of approximated segment lengths; recomputed on each read, so costly in loops.
    /// </summary>
    public float Length
    {
        get
        {
            float l = 0;
            for (var k = m_segmentRoot; k != null; k = k.Next)
            {
                l += k.SegmentLength;
            }
            return l;
        }

    }
    public Vector3 From
    {
        get
        {
            return m_segmentRoot == null ? Vector3.zero : m_segmentRoot.P0;
        }
    }

    public Vector3 To
    {
        get
        {
            if (m_segmentRoot == null)
            {
                return Vector3.zero;
            }
            var seg = m_segmentRoot;
            while (seg.Next != null)
            {
                seg = seg.Next;
            }
            return seg.P3;
        }
    }

    /// <summary>
    /// Maps a global t in 0..1 to a segment and a local t by arc length, so equal steps in t cover
    /// roughly equal distance even when segments differ in length.
    /// </summary>
    private QuateVia.Tuple<CubicSegment, float> SegmentAt(float t)
    {
        t = Mathf.Clamp(t, 0f, 1f);
        // Answer to simple cases fast
        if (Mathf.Abs(t) < Mathf.Epsilon || m_segmentRoot == null)
        {
            return new QuateVia.Tuple<CubicSegment, float>(m_segmentRoot, 0f);
        }
        if (Mathf.Abs(t - 1f) < Mathf.Epsilon)
        {
            // Figure out the last curve segment
            var seg = m_segmentRoot;
            while (seg.Next != null)
            { 
                seg = seg.Next;
            }
            return new QuateVia.Tuple<CubicSegment, float>(seg, 1f);
        }
        // Example: total length 20 and t = 0.5 seek 10 units; if the first segment is 6 long, the
        // second is used with local t 4 divided by its length.
        var goalDistance = Length * t;
        var distance = 0f;
        var p = m_segmentRoot;

        // Seek the segment of t, because what we really want is to
        // travel on the curve at constant speed, and not on curve
        // at constant speed -- they're not the same thing since
        // length of control polygon between points isn't the same.
        while (p != null)
        {
            var pDistance = p.SegmentLength;
            if (pDistance + distance >= goalDistance)
            {
                break;
            }
            distance += pDistance;
            p = p.Next;
        }

        // Floating point inaccuracy!
        if (p != null)
        {
            var remainder = goalDistance - distance;
            // Local t is a fraction of length but PointAt takes Bezier parameter, so speed within
            // a segment is only roughly even.
            var segT = remainder / p.SegmentLength;
            return new QuateVia.Tuple<CubicSegment, float>(p, segT);
        }
        else
        {
            Debug.LogWarning("Length at t=" + t + " is " + distance + " is larger than total target length " + goalDistance + " for curve " + m_segmentRoot.ToString());
            // Return the last point
            var seg = m_segmentRoot;
            while (seg.Next != null)
            {
                seg = seg.Next;
            }
            return new QuateVia.Tuple<CubicSegment, float>(seg, 1f);
        }
    }
    
    /// <summary>
    /// Returns a point from given position between anchor and control points.
    /// </summary>
    /// <param name="t">Position on the curve from 0 to 1.0f</param>
    /// <returns></returns>
    public Vector3 PointAt(float t)
    {
        var tuple = SegmentAt(t);
        if (tuple.First != null)
        {
            return tuple.First.PointAt(tuple.Second);
        }
        else
        {
            Debug.LogError("BezierCurve has no points at t=" + t + ", curve points:\r\n" + m_segmentRoot);
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Unlike PointAt this does not check for an empty curve.
    /// </summary>
    public Vector3 DirectionAt(float t)
    {
        var tuple = SegmentAt(t);
        return tuple.First.DirectionAt(tuple.Second);
    }
}
