// Stand-in for the Unity engine: not Unity's code. The few vector and rotation sums that the
// Transform needs, on the raw fields, so that the object model does not wait on the math types.
using System;

namespace UnityEngine.StandIn
{
    internal static class CoreMath
    {
        private const float Deg2Rad = (float)(Math.PI / 180.0);
        private const float Rad2Deg = (float)(180.0 / Math.PI);

        public static Vector3 V3(float x, float y, float z)
        {
            Vector3 v;
            v.x = x;
            v.y = y;
            v.z = z;
            return v;
        }

        public static Vector2 V2(float x, float y)
        {
            Vector2 v;
            v.x = x;
            v.y = y;
            return v;
        }

        public static Quaternion Q(float x, float y, float z, float w)
        {
            Quaternion q;
            q.x = x;
            q.y = y;
            q.z = z;
            q.w = w;
            return q;
        }

        public static readonly Vector3 Zero = V3(0f, 0f, 0f);
        public static readonly Vector3 One = V3(1f, 1f, 1f);
        public static readonly Vector3 Forward = V3(0f, 0f, 1f);
        public static readonly Vector3 Up = V3(0f, 1f, 0f);
        public static readonly Vector3 Right = V3(1f, 0f, 0f);
        public static readonly Quaternion Identity = Q(0f, 0f, 0f, 1f);

        public static Vector3 Add(Vector3 a, Vector3 b)
        {
            return V3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 Sub(Vector3 a, Vector3 b)
        {
            return V3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 Mul(Vector3 a, float s)
        {
            return V3(a.x * s, a.y * s, a.z * s);
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return V3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3 InverseScale(Vector3 a, Vector3 s)
        {
            return V3(s.x == 0f ? 0f : a.x / s.x, s.y == 0f ? 0f : a.y / s.y, s.z == 0f ? 0f : a.z / s.z);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return V3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static float Length(Vector3 a)
        {
            return (float)Math.Sqrt(Dot(a, a));
        }

        public static Vector3 Normalize(Vector3 a)
        {
            float len = Length(a);
            return len > 1e-5f ? Mul(a, 1f / len) : Zero;
        }

        public static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return Q(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n < 1e-12f)
            {
                return Identity;
            }
            return Q(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (n < 1e-12f)
            {
                return Identity;
            }
            return Q(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z;
            float xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            return V3(
                (1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
        }

        /// <summary>Unity's order: around z, then x, then y (degrees).</summary>
        public static Quaternion Euler(Vector3 e)
        {
            double hx = e.x * Deg2Rad * 0.5, hy = e.y * Deg2Rad * 0.5, hz = e.z * Deg2Rad * 0.5;
            Quaternion qx = Q((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
            Quaternion qy = Q(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
            Quaternion qz = Q(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return Mul(Mul(qy, qx), qz);
        }

        public static Vector3 ToEuler(Quaternion q)
        {
            q = Normalize(q);
            float m12 = 2f * (q.y * q.z - q.w * q.x);
            float m02 = 2f * (q.x * q.z + q.w * q.y);
            float m22 = 1f - 2f * (q.x * q.x + q.y * q.y);
            float m10 = 2f * (q.x * q.y + q.w * q.z);
            float m11 = 1f - 2f * (q.x * q.x + q.z * q.z);
            float m20 = 2f * (q.x * q.z - q.w * q.y);
            float m00 = 1f - 2f * (q.y * q.y + q.z * q.z);
            float sx = -m12;
            float x, y, z;
            if (sx >= 0.99999f || sx <= -0.99999f)
            {
                x = (float)Math.Asin(Math.Max(-1f, Math.Min(1f, sx)));
                y = (float)Math.Atan2(-m20, m00);
                z = 0f;
            }
            else
            {
                x = (float)Math.Asin(sx);
                y = (float)Math.Atan2(m02, m22);
                z = (float)Math.Atan2(m10, m11);
            }
            return V3(Wrap360(x * Rad2Deg), Wrap360(y * Rad2Deg), Wrap360(z * Rad2Deg));
        }

        private static float Wrap360(float a)
        {
            a %= 360f;
            if (a < 0f)
            {
                a += 360f;
            }
            if (a >= 360f)
            {
                a -= 360f;
            }
            return a;
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = Normalize(axis);
            if (Length(n) < 1e-5f)
            {
                return Identity;
            }
            double h = angle * Deg2Rad * 0.5;
            float s = (float)Math.Sin(h);
            return Q(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = Normalize(forward);
            if (Length(f) < 1e-5f)
            {
                return Identity;
            }
            Vector3 r = Normalize(Cross(up, f));
            if (Length(r) < 1e-5f)
            {
                return FromToRotation(Forward, f);
            }
            Vector3 u = Cross(f, r);
            return FromBasis(r, u, f);
        }

        private static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = Q((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = Q(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = Q((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = Q((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Vector3 a = Normalize(from);
            Vector3 b = Normalize(to);
            float d = Dot(a, b);
            if (d >= 0.999999f)
            {
                return Identity;
            }
            if (d <= -0.999999f)
            {
                Vector3 axis = Cross(Right, a);
                if (Length(axis) < 1e-5f)
                {
                    axis = Cross(Up, a);
                }
                return AngleAxis(180f, axis);
            }
            Vector3 c = Cross(a, b);
            return Normalize(Q(c.x, c.y, c.z, 1f + d));
        }
    }
}
