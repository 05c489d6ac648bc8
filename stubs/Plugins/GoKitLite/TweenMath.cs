// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using UnityEngine;

namespace Prime31.GoKitLite
{
    /// <summary>Unclamped interpolation of the tweened value types, component by component.</summary>
    internal static class TweenMath
    {
        public static Vector3 Diff(Vector3 start, Vector3 end, bool isRelative)
        {
            if (isRelative)
                return end;
            return new Vector3(end.x - start.x, end.y - start.y, end.z - start.z);
        }

        public static Vector3 Step(Vector3 start, Vector3 diff, float t)
        {
            return new Vector3(start.x + diff.x * t, start.y + diff.y * t, start.z + diff.z * t);
        }

        public static Vector3 Lerp(Vector3 from, Vector3 to, float t)
        {
            return Step(from, Diff(from, to, false), t);
        }

        public static Color Lerp(Color from, Color to, float t)
        {
            Color c = from;
            c.r += (to.r - from.r) * t;
            c.g += (to.g - from.g) * t;
            c.b += (to.b - from.b) * t;
            c.a += (to.a - from.a) * t;
            return c;
        }

        /// <summary>The signed difference from angle a to angle b in degrees, in (-180, 180].</summary>
        public static float DeltaAngle(float a, float b)
        {
            float d = (b - a) % 360f;
            if (d > 180f)
                d -= 360f;
            else if (d <= -180f)
                d += 360f;
            return d;
        }

        /// <summary>
        /// The euler-angle change of a rotation tween: the given angles when relative (so 720 turns
        /// twice), else the shortest turn to the target angles.
        /// </summary>
        public static Vector3 EulerDiff(Vector3 start, Vector3 target, bool isRelative)
        {
            if (isRelative)
                return target;
            return new Vector3(DeltaAngle(start.x, target.x), DeltaAngle(start.y, target.y), DeltaAngle(start.z, target.z));
        }
    }
}
