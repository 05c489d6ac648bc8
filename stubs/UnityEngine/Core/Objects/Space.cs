// Stand-in for the Unity engine (UnityEngine.Space): not Unity's code.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
