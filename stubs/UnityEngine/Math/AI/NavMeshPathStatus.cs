// Stand-in for the Unity engine (UnityEngine.AI.NavMeshPathStatus): not Unity's code.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2,
    }
}
