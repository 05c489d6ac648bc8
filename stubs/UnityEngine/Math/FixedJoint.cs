// Stand-in for the Unity engine (UnityEngine.FixedJoint): not Unity's code.
namespace UnityEngine
{
    public class FixedJoint : Joint
    {
    }
}
