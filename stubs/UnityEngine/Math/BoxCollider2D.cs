// Stand-in for the Unity engine (UnityEngine.BoxCollider2D): not Unity's code.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool OverlapPointShape(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Mathf.Abs(local.x - offset.x) <= Mathf.Abs(size.x) * 0.5f && Mathf.Abs(local.y - offset.y) <= Mathf.Abs(size.y) * 0.5f;
        }
    }
}
