// Stand-in for the Unity engine (UnityEngine.CircleCollider2D): not Unity's code.
namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }
}
