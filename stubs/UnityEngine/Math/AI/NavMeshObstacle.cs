// Stand-in for the Unity engine (UnityEngine.AI.NavMeshObstacle): not Unity's code. A plain
// stand-in: it holds its fields (nothing is carved).
namespace UnityEngine.AI
{
    public sealed class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Box;
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public bool carving { get; set; }
    }
}
