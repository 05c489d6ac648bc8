// Stand-in for the Unity engine (UnityEngine.ForceMode2D): not Unity's code.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }
}
