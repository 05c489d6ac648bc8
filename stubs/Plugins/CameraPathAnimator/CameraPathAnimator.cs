// Stand-in for the Camera Path Animator plug-in: not its code. Nothing moves: the animator holds
// whether it plays and its mode.
using UnityEngine;

[RequireComponent(typeof(CameraPath))]
public class CameraPathAnimator : MonoBehaviour
{
    public enum animationModes
    {
        Once,
        PlayLoop
    }

    public animationModes animationMode = animationModes.Once;

    bool _playing;

    public void Play()
    {
        _playing = true;
    }

    public void Pause()
    {
        _playing = false;
    }

    public void Stop()
    {
        _playing = false;
    }
}
