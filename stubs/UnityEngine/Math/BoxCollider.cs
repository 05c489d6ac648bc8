// Stand-in for the Unity engine (UnityEngine.BoxCollider): not Unity's code.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds GetWorldBounds()
        {
            return LocalBoxToWorldBounds(center, size);
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hitInfo)
        {
            return RaycastLocalBox(ray, center, size, maxDistance, out hitInfo);
        }
    }
}
