// Stand-in for the Unity engine (UnityEngine.WaitForFixedUpdate): not Unity's code. Resumes after
// the next FixedUpdate step.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
