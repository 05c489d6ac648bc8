// Stand-in for the Unity engine (UnityEngine.Assertions.Assert): not Unity's code. Only what the
// game calls: the switch between logging a failed assertion and throwing.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions = true;
    }
}
