// Stand-in for the Unity engine (UnityEngine.JointProjectionMode): not Unity's code.
namespace UnityEngine
{
    public enum JointProjectionMode
    {
        None = 0,
        PositionAndRotation = 1,
        PositionOnly = 2,
    }
}
