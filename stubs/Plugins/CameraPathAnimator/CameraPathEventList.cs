// Stand-in for the Camera Path Animator plug-in: not its code.

/// <summary>The events placed along a camera path. The stand-in's paths have none to fire.</summary>
public class CameraPathEventList
{
    public void Clear()
    {
    }
}
