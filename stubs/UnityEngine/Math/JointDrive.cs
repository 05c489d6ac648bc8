// Stand-in for the Unity engine (UnityEngine.JointDrive): not Unity's code.
namespace UnityEngine
{
    public struct JointDrive
    {
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
        public float maximumForce { get; set; }
    }
}
