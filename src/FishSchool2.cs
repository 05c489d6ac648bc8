using UnityEngine;

public class FishSchool2 : MonoBehaviour
{
    public float turnSpeed = 1f; // How fast they turn
    public float moveSpeed = 1f; // How fast they move
        
    // Size of area left and right of center
    // [Change these to fit your fishtank/passage]
    public float myPreferredYMin = -1f; 
    public float myPreferredYMax = 1f;

    public float myPreferredXMin = -1f;
    public float myPreferredXMax = 1f;

    /// <summary>
    /// Used both for each fish's size and, times 20, for its offset behind its leader.
    /// </summary>
    public float scaleMin = 0.004f;
    public float scaleMax = 0.006f;
}
