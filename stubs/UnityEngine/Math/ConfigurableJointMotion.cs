// Stand-in for the Unity engine (UnityEngine.ConfigurableJointMotion): not Unity's code.
namespace UnityEngine
{
    public enum ConfigurableJointMotion
    {
        Locked = 0,
        Limited = 1,
        Free = 2,
    }
}
