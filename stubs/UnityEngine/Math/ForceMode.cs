// Stand-in for the Unity engine (UnityEngine.ForceMode): not Unity's code.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2,
    }
}
