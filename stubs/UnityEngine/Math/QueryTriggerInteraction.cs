// Stand-in for the Unity engine (UnityEngine.QueryTriggerInteraction): not Unity's code.
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }
}
