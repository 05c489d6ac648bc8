/*
 * Evaluates a cubic Bezier curve from four control points, giving either the point or the
 * derivative at parameter t. Both methods clamp t to [0,1], so t = 1.5 acts as 1 and returns p3 or
 * the end tangent.
 */
using UnityEngine;

public static class BezierUtil
{

    public static Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1.0f - t;
        float uu = u * u;
        float uuu = uu * u;

        float tt = t * t;
        float ttt = tt * t;

        return (uuu * p0) + (3 * uu * t * p1) + (3 * u * tt * p2) + (ttt * p3);
    }
    
    public static Vector3 GetBezierDirection(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1.0f - t;
        float uu = u * u;

        float tt = t * t;

        // The derivative is unnormalized; at t = 0 it reduces to 3*(p1 - p0).
        float x = 3 * uu * (p1.x - p0.x) + 6 * u * t * (p2.x - p1.x) + 3 * tt * (p3.x - p2.x);
        float y = 3 * uu * (p1.y - p0.y) + 6 * u * t * (p2.y - p1.y) + 3 * tt * (p3.y - p2.y);
        float z = 3 * uu * (p1.z - p0.z) + 6 * u * t * (p2.z - p1.z) + 3 * tt * (p3.z - p2.z);

        return new Vector3(x, y, z);
    }
}
