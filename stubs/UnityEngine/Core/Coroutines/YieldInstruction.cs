// Stand-in for the Unity engine (UnityEngine.YieldInstruction): not Unity's code.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
