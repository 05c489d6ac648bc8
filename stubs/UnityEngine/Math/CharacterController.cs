// Stand-in for the Unity engine (UnityEngine.CharacterController): not Unity's code. Move shifts
// the transform by the motion; nothing blocks it (no collision is simulated).
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
            // Always None, even when the motion would run into something; in Unity the flags tell
            // whether the sides, top or bottom touched something during the move.
            return CollisionFlags.None;
        }

        private void WorldCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            r = Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float halfHeight = Mathf.Max(Mathf.Abs(height) * Mathf.Abs(s.y) * 0.5f, r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 up = transform.rotation * Vector3.up;
            a = c - up * (halfHeight - r);
            b = c + up * (halfHeight - r);
        }

        internal override Bounds GetWorldBounds()
        {
            Vector3 a, b;
            float r;
            WorldCapsule(out a, out b, out r);
            Bounds bounds = new Bounds(a, new Vector3(r * 2f, r * 2f, r * 2f));
            bounds.Encapsulate(new Bounds(b, new Vector3(r * 2f, r * 2f, r * 2f)));
            return bounds;
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hitInfo)
        {
            Vector3 a, b;
            float r;
            WorldCapsule(out a, out b, out r);
            return RaycastCapsule(ray, a, b, r, maxDistance, out hitInfo);
        }
    }
}
