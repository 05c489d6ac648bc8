// Stand-in for the Unity engine (UnityEngine.AI.NavMeshObstacleShape): not Unity's code.
namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape
    {
        Capsule = 0,
        Box = 1,
    }
}
