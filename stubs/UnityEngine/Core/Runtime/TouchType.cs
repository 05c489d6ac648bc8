// Stand-in for the Unity engine (UnityEngine.TouchType): not Unity's code.
namespace UnityEngine
{
    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }
}
