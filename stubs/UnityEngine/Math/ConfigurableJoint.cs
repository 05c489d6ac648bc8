// Stand-in for the Unity engine (UnityEngine.ConfigurableJoint): not Unity's code. A plain
// stand-in: it holds its fields.
namespace UnityEngine
{
    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis { get; set; } = Vector3.up;
        public bool configuredInWorldSpace { get; set; }
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        /// <summary>
        /// The targets and drives below are only stored and nothing pulls a body toward them,
        /// whereas in Unity the joint drives its bodies toward these targets.
        /// </summary>
        public Vector3 targetPosition { get; set; }
        public Vector3 targetAngularVelocity { get; set; }
        public JointDrive angularXDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public RotationDriveMode rotationDriveMode { get; set; }
        public JointProjectionMode projectionMode { get; set; }
        public float projectionDistance { get; set; } = 0.1f;
        public float projectionAngle { get; set; } = 180f;
    }
}
