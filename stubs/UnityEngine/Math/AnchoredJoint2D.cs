// Stand-in for the Unity engine (UnityEngine.AnchoredJoint2D): not Unity's code.
namespace UnityEngine
{
    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }
}
