/*
 * Extension methods that convert the mouse position into world coordinates or a RectTransform's
 * local coordinates, clamping it to the screen first so a cursor outside the window maps to the
 * nearest edge.
 */
using UnityEngine;

public static class CameraExtensions {

    public static Vector3 MouseToWorldPoint(this Camera camera)
    {
        return MouseToWorldPoint(camera, 0f);
    }

    public static Vector3 MouseToWorldPoint(this Camera camera, float z)
    {
        Vector2 pos = Input.mousePosition;
        pos.x = Mathf.Clamp(pos.x, 0f, Screen.width);
        pos.y = Mathf.Clamp(pos.y, 0f, Screen.height);
        // z is the depth in front of the camera passed to ScreenToWorldPoint; NaN falls back to 0.
        if (float.IsNaN(z)) z = 0f;
        return camera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, z));
    }

    public static void MouseToPointInRectangle(this RectTransform t, Camera camera, out Vector2 pos)
    {
        Vector2 screenPos = Input.mousePosition;
        screenPos.x = Mathf.Clamp(screenPos.x, 0f, Screen.width);
        screenPos.y = Mathf.Clamp(screenPos.y, 0f, Screen.height);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(t, screenPos, camera, out pos);
    }
}
