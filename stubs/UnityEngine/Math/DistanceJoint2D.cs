// Stand-in for the Unity engine (UnityEngine.DistanceJoint2D): not Unity's code.
namespace UnityEngine
{
    public class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public bool autoConfigureDistance { get; set; } = true;
        public bool maxDistanceOnly { get; set; }
    }
}
