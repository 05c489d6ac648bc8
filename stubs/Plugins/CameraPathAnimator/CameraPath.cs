// Stand-in for the Camera Path Animator plug-in: not its code.
using UnityEngine;

/// <summary>The path that a CameraPathAnimator follows: whether it loops, and its events.</summary>
public class CameraPath : MonoBehaviour
{
    public bool loop;

    public CameraPathEventList eventList = new CameraPathEventList();
}
