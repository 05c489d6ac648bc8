// Stand-in for the Unity engine (UnityEngine.Collider2D): not Unity's code. It holds its fields;
// nothing is simulated; the shapes answer point queries (Physics2D.OverlapPoint) from their transform.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; } = Vector2.zero;

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        /// <summary>True when the world point (in the XY plane) is in the shape.</summary>
        internal virtual bool OverlapPointShape(Vector2 point)
        {
            return false;
        }
    }
}
