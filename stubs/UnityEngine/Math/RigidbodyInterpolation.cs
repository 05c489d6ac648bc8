// Stand-in for the Unity engine (UnityEngine.RigidbodyInterpolation): not Unity's code.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2,
    }
}
