/*
 * Moves the camera linearly to a target over a fixed time. MoveTo records the start and enables
 * the component, and Update lerps by elapsed/moveTime, then snaps to the target and disables
 * itself.
 */
using UnityEngine;

public class CameraMove2D : MonoBehaviour
{
    public float cameraSpeed = 5f;

    Transform cameraTransform;

    float timer, moveTime;

    Vector3 targetPos, startPos;

    void Awake()
    {
        cameraTransform = GetComponent<Camera>().transform;
    }

    public void MoveTo(Vector3 targetPos, float moveTime)
    {
        startPos = cameraTransform.position;
        this.targetPos = targetPos;
        this.moveTime = moveTime;
        enabled = true;
        timer = 0f;
    }

    void Update()
    {
        timer += Time.deltaTime;

        // A moveTime of 0 or less finishes on the first frame.
        if (timer >= moveTime)
        {
            cameraTransform.position = targetPos;
            enabled = false;
            moveTime = timer = 0f;
        }
        else
        {
            cameraTransform.position = Vector3.Lerp(startPos, targetPos, timer / moveTime);
        }
    }
}
