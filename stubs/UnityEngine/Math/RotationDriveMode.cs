// Stand-in for the Unity engine (UnityEngine.RotationDriveMode): not Unity's code.
namespace UnityEngine
{
    public enum RotationDriveMode
    {
        XYAndZ = 0,
        Slerp = 1,
    }
}
