// Stand-in for the Unity engine (UnityEngine.SphereCollider): not Unity's code. As in Unity, the
// radius scales by the largest axis of the transform's scale.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override Bounds GetWorldBounds()
        {
            float r = WorldRadius;
            return new Bounds(transform.TransformPoint(center), new Vector3(r * 2f, r * 2f, r * 2f));
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hitInfo)
        {
            return RaycastSphere(ray, transform.TransformPoint(center), WorldRadius, maxDistance, out hitInfo);
        }
    }
}
