using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class PirateBalloonTextFacing : MonoBehaviour
{
    private TextMeshPro tmp;
    private Vector3 initialLocalPosition;
    private Camera mainCam;

    private void Awake()
    {
        tmp = GetComponentInChildren<TextMeshPro>();
        initialLocalPosition = transform.localPosition;
        mainCam = Camera.main;
    }

    private void Update()
    {
        // Get current position of parent
        Vector3 objectPos = transform.parent.position + initialLocalPosition;

        // Get plane that is Z-aligned at the pirate position
        Plane plane = new Plane(-Vector3.forward, objectPos + new Vector3(0.0f, 0.0f, -3.15f));

        // Get ray from object position to camera position
        Ray ray = new Ray(objectPos, mainCam.transform.position - objectPos);

        // Casts (float) the ray and get the hit floating point.
        // This (float) is the distance from the origin of the ray to the hit point.
        float distance;
        // Raycast is false when the ray is parallel to the plane or points away from it; the text
        // then keeps its last position.
        if (plane.Raycast(ray, out distance))
        {
            // Set text mesh's local position
            tmp.transform.localPosition = initialLocalPosition +
                (ray.direction.normalized * distance);
        }
    }
}
