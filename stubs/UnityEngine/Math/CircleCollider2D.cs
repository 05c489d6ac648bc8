// Stand-in for the Unity engine (UnityEngine.CircleCollider2D): not Unity's code.
namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>As in Unity, the radius scales by the larger of the X and Y scales.</summary>
        internal override bool OverlapPointShape(Vector2 point)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 center = transform.TransformPoint(offset);
            return (point - center).magnitude <= radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
        }
    }
}
