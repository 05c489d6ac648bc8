// Stand-in for the Unity engine (UnityEngine.UI types in the UnityEngine namespace): not Unity's code.
namespace UnityEngine
{
    /// <summary>A component that can refuse a UI raycast at a screen point.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
