// Stand-in for the Unity engine (UnityEngine.WaitForEndOfFrame): not Unity's code. Resumes at the
// end of the frame, after LateUpdate.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
