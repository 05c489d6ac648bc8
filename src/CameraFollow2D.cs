/*
 * Keeps the camera trailing a target in the XY plane: Awake snaps it to target plus offset, and
 * each LateUpdate eases there with SmoothDamp over about 0.2 s while holding the camera's original
 * z. target must already be set when Awake runs.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFollow2D : MonoBehaviour {

    public Transform target;

    public Vector3 offset = new Vector3();

    Transform cameraTransform;

    float cameraZ;

    /// <summary>
    /// SmoothDamp carries this velocity between frames.
    /// </summary>
    Vector3 speed;

    void Awake()
    {
        cameraTransform = GetComponent<Camera>().transform;
        cameraZ = cameraTransform.position.z;

        var cameraPosition = target.position + offset;
        cameraPosition.z = cameraZ;
        cameraTransform.position = cameraPosition;
    }
    
    public void Follow(Transform followTarget, Vector3 offset = default(Vector3)) {
        target = followTarget;
        this.offset = offset;
        enabled = true;
    }

    void LateUpdate()
    {
        var cameraPosition = Vector3.SmoothDamp(cameraTransform.position, target.position + offset, ref speed, 0.2f);
        cameraPosition.z = cameraZ;

        cameraTransform.position = cameraPosition;
    }
}
