// Stand-in for the Unity engine (UnityEngine.HingeJoint2D): not Unity's code.
namespace UnityEngine
{
    public class HingeJoint2D : AnchoredJoint2D
    {
    }
}
