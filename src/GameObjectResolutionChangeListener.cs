using QuateVia;
using UnityEngine;

/// <summary>
/// Keeps an object placed by GameObjectExtensions.SetLogicalPosition at its logical x when the main
/// camera's aspect ratio changes (logical x is stretched by the aspect ratio), then tells the
/// EventHandler listeners the old and new aspect ratio.
/// </summary>
public class GameObjectResolutionChangeListener : MonoBehaviour
{
    public delegate void AspectRatioChanged(GameObject gameObject, float oldAspectRatio, float newAspectRatio);

    public event AspectRatioChanged EventHandler;

    /// <summary>
    /// The logical x (0 to 1) last set, before the aspect ratio multiplication.
    /// </summary>
    public float realX;

    private float aspectRatio;

    private void Start()
    {
        this.aspectRatio = Camera.main.aspect;
        ResolutionChange.Instance.AttachListener(HandleResolutionChange, false);
    }

    private void OnDestroy()
    {
        ResolutionChange.DetachListener(HandleResolutionChange);
    }

    private void HandleResolutionChange()
    {
        Camera camera = Camera.main;
        if (camera == null || camera.aspect == this.aspectRatio)
        {
            return;
        }
        float oldAspectRatio = this.aspectRatio;
        this.aspectRatio = camera.aspect;
        gameObject.SetLogicalPositionX(this.realX);
        if (EventHandler != null)
        {
            EventHandler(gameObject, oldAspectRatio, this.aspectRatio);
        }
    }
}
