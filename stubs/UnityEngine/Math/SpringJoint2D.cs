// Stand-in for the Unity engine (UnityEngine.SpringJoint2D): not Unity's code.
namespace UnityEngine
{
    public class SpringJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public bool autoConfigureDistance { get; set; } = true;
        public float frequency { get; set; } = 1f;
        public float dampingRatio { get; set; }
    }
}
