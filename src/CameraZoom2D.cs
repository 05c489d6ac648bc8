/*
 * Eases an orthographic camera's size from its current value toward a ratio of the size it had at
 * Awake, over zoomTime seconds. Update runs only while a zoom is active.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraZoom2D : MonoBehaviour
{
    private float defaultSize;

    private Camera _cam;
    private float zoomTime;

    private float timer;
    private float startSize;

    public float targetRatio = 1f;

    public void Awake()
    {
        _cam = GetComponent<Camera>();
        defaultSize = _cam.orthographicSize;
    }

    public void ZoomTo(float targetRatio, float zoomTime)
    {
        this.targetRatio = targetRatio;
        this.zoomTime = zoomTime;
        this.startSize = _cam.orthographicSize;
        enabled = true;
        timer = 0;
    }

    private void Update()
    {
        timer += Time.deltaTime;

        // This branch also covers a zoomTime of zero, for example when the component is enabled
        // without ZoomTo, and snaps straight to the target.
        if (timer >= zoomTime)
        {
            _cam.orthographicSize = defaultSize * this.targetRatio;
            enabled = false;
            zoomTime = 0;
            timer = 0;
        }
        else
        {
            // Example: a default of 5, ratio 0.5 and zoomTime 2 give 3.75 after 1 second, starting
            // from 5.
            _cam.orthographicSize = Mathf.Lerp(startSize, this.defaultSize * targetRatio, timer / zoomTime);
        }
    }
}
