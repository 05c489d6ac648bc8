// Stand-in for the Unity engine (UnityEngine.Collider): not Unity's code. Nothing is simulated;
// the shapes answer ray queries (Collider.Raycast, Physics.Raycast) from their transform.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds
        {
            // The box is computed even for a disabled collider or an inactive object; Unity gives
            // an empty box in that case.
            get { return GetWorldBounds(); }
        }

        internal virtual Bounds GetWorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>True when the collider takes part in queries: enabled on an active object.</summary>
        internal bool IsQueryable
        {
            get { return m_Enabled && gameObject.activeInHierarchy; }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!IsQueryable)
            {
                return false;
            }
            return RaycastShape(ray, maxDistance, out hitInfo);
        }

        /// <summary>Ray against the shape; a ray that starts inside the shape does not hit it.</summary>
        internal virtual bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        internal bool MakeHit(Ray ray, float distance, Vector3 normal, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (distance < 0f || distance > maxDistance)
            {
                return false;
            }
            hitInfo.m_Point = ray.origin + ray.direction * distance;
            hitInfo.m_Normal = normal.normalized;
            hitInfo.m_Distance = distance;
            hitInfo.m_Collider = this;
            return true;
        }

        /// <summary>Hit of a box given in the transform's local space (center, size).</summary>
        internal bool RaycastLocalBox(Ray ray, Vector3 center, Vector3 size, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformVector(ray.direction);
            Vector3 half = size * 0.5f;
            half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -half[i] || o[i] > half[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i];
                float t2 = (half[i] - o[i]) / d[i];
                float sign = -1f;
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                    sign = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterAxis = i;
                    enterSign = sign;
                }
                if (t2 < tExit)
                {
                    tExit = t2;
                }
            }
            if (enterAxis < 0 || tEnter > tExit || tEnter < 0f)
            {
                return false;
            }
            Vector3 localNormal = Vector3.zero;
            localNormal[enterAxis] = enterSign;
            return MakeHit(ray, tEnter, LocalNormalToWorld(localNormal), maxDistance, out hitInfo);
        }

        /// <summary>A local face normal in world space: turned by the rotation, divided by the scale.</summary>
        internal Vector3 LocalNormalToWorld(Vector3 n)
        {
            Vector3 s = transform.lossyScale;
            Vector3 scaled = new Vector3(
                s.x != 0f ? n.x / s.x : 0f,
                s.y != 0f ? n.y / s.y : 0f,
                s.z != 0f ? n.z / s.z : 0f);
            return transform.TransformDirection(scaled).normalized;
        }

        /// <summary>Hit of a world-space sphere.</summary>
        internal bool RaycastSphere(Ray ray, Vector3 worldCenter, float radius, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Vector3 m = ray.origin - worldCenter;
            float c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f)
            {
                return false;
            }
            float b = Vector3.Dot(m, ray.direction);
            if (b > 0f)
            {
                return false;
            }
            float disc = b * b - c;
            if (disc < 0f)
            {
                return false;
            }
            float t = -b - Mathf.Sqrt(disc);
            Vector3 point = ray.origin + ray.direction * t;
            return MakeHit(ray, t, point - worldCenter, maxDistance, out hitInfo);
        }

        /// <summary>Hit of a world-space capsule (segment a-b swept by radius).</summary>
        internal bool RaycastCapsule(Ray ray, Vector3 a, Vector3 b, float radius, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (DistanceToSegment(ray.origin, a, b) <= radius)
            {
                return false;
            }
            bool found = false;
            float best = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;
            RaycastHit h;
            if (RaycastSphere(ray, a, radius, float.PositiveInfinity, out h) && h.m_Distance < best)
            {
                best = h.m_Distance;
                bestNormal = h.m_Normal;
                found = true;
            }
            if (RaycastSphere(ray, b, radius, float.PositiveInfinity, out h) && h.m_Distance < best)
            {
                best = h.m_Distance;
                bestNormal = h.m_Normal;
                found = true;
            }
            Vector3 axis = b - a;
            float axisLength = axis.magnitude;
            if (axisLength > 1e-6f)
            {
                Vector3 u = axis / axisLength;
                Vector3 m = ray.origin - a;
                Vector3 dPerp = ray.direction - u * Vector3.Dot(ray.direction, u);
                Vector3 mPerp = m - u * Vector3.Dot(m, u);
                float qa = Vector3.Dot(dPerp, dPerp);
                float qb = 2f * Vector3.Dot(dPerp, mPerp);
                float qc = Vector3.Dot(mPerp, mPerp) - radius * radius;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    if (t >= 0f && t < best)
                    {
                        Vector3 p = ray.origin + ray.direction * t;
                        float along = Vector3.Dot(p - a, u);
                        if (along >= 0f && along <= axisLength)
                        {
                            best = t;
                            bestNormal = p - (a + u * along);
                            found = true;
                        }
                    }
                }
            }
            return found && MakeHit(ray, best, bestNormal, maxDistance, out hitInfo);
        }

        private static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2) : 0f;
            return (p - (a + ab * t)).magnitude;
        }

        /// <summary>The world box of a local box (center, size) under the transform.</summary>
        internal Bounds LocalBoxToWorldBounds(Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? -half.x : half.x,
                    (i & 2) == 0 ? -half.y : half.y,
                    (i & 4) == 0 ? -half.z : half.z);
                b.Encapsulate(transform.TransformPoint(center + corner));
            }
            return b;
        }
    }
}
