// Stand-in for the Unity engine (UnityEngine.MeshCollider): not Unity's code. Rays hit the
// front faces of the shared mesh's triangles under the transform, as Unity's (convex is held only).
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override Bounds GetWorldBounds()
        {
            Mesh mesh = sharedMesh;
            Vector3[] vertices = mesh != null ? mesh.vertices : null;
            if (vertices == null || vertices.Length == 0)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            Bounds b = new Bounds(transform.TransformPoint(vertices[0]), Vector3.zero);
            for (int i = 1; i < vertices.Length; i++)
            {
                b.Encapsulate(transform.TransformPoint(vertices[i]));
            }
            return b;
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                return false;
            }
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            if (vertices == null || triangles == null)
            {
                return false;
            }
            Vector3[] world = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                world[i] = transform.TransformPoint(vertices[i]);
            }
            bool found = false;
            float best = maxDistance;
            Vector3 bestNormal = Vector3.zero;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = world[triangles[i]];
                Vector3 b = world[triangles[i + 1]];
                Vector3 c = world[triangles[i + 2]];
                // Unity's triangles wind clockwise seen from the front, so the front normal is Cross(b - a, c - a).
                Vector3 normal = Vector3.Cross(b - a, c - a);
                if (Vector3.Dot(normal, ray.direction) >= 0f)
                {
                    continue;
                }
                float t;
                if (RayTriangle(ray, a, b, c, out t) && t <= best)
                {
                    best = t;
                    bestNormal = normal;
                    found = true;
                }
            }
            if (!found)
            {
                return false;
            }
            return MakeHit(ray, best, bestNormal, maxDistance, out hitInfo);
        }

        private static bool RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            // Moller-Trumbore.
            t = 0f;
            Vector3 e1 = b - a;
            Vector3 e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f)
            {
                return false;
            }
            float invDet = 1f / det;
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) * invDet;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(ray.direction, q) * invDet;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            t = Vector3.Dot(e2, q) * invDet;
            return t >= 0f;
        }
    }
}
