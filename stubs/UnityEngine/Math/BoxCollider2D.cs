// Stand-in for the Unity engine (UnityEngine.BoxCollider2D): not Unity's code.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }
}
