// Stand-in for the Unity engine (UnityEngine.LogType): not Unity's code.
namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
