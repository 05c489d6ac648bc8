// Stand-in for the Unity engine (UnityEngine.Collider2D): not Unity's code. A plain stand-in: it
// holds its fields; nothing is simulated.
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
    }
}
