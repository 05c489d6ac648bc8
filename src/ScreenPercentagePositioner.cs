/*
 * Places targetTransform at a fraction of the camera's visible area, from 0 to 1 measured from the
 * left and from the bottom, and keeps its z. It repositions in LateUpdate on enable, when
 * ResolutionChange reports a change, or when the fractions move.
 */
using QuateVia;
using UnityEngine;

public class ScreenPercentagePositioner : MonoBehaviour
{
    [Range(0f, 1f)] public float horizontalPos = 0.5f;
    [Range(0f, 1f)] public float verticalPos = 0.5f;

    [SerializeField] private Transform targetTransform;
    [SerializeField] private Camera cam;

    private bool needToUpdate;

    /// <summary>
    /// Starting at -1, outside the 0–1 range, makes the first LateUpdate see the fractions as
    /// changed.
    /// </summary>
    private float lastPosH = -1;
    private float lastPosV = -1;

    void Awake()
    {
        if (this.cam == null)
        {
            this.cam = Camera.main;
        }
    }

    void OnEnable()
    {
        ResolutionChange.Instance.AttachListener(this.ResolutionChanged);
        this.needToUpdate = true;
    }

    void OnDisable()
    {
        ResolutionChange.DetachListener(this.ResolutionChanged);
    }

    private void ResolutionChanged()
    {
        this.needToUpdate = true;
    }

    public void UpdatePosition()
    {
        if (this.cam != null && this.targetTransform != null)
        {
            Vector3 camPoint = cam.transform.position;

            // Viewport z is the distance from the camera, so -camPoint.z picks the plane at world
            // z 0 for a camera facing along +z.
            Vector3 upLeft = cam.ViewportToWorldPoint(new Vector3(0, 1, -camPoint.z));
            Vector3 bottomRight = cam.ViewportToWorldPoint(new Vector3(1, 0, -camPoint.z));

            Vector3 targetPoint = targetTransform.position;

            // Example: corners at x -8 and 8 with horizontalPos 0.25 give x = -8 + 16×0.25 = -4.
            targetTransform.position =
                new Vector3(upLeft.x + (bottomRight.x - upLeft.x)*this.horizontalPos,
                    bottomRight.y + (upLeft.y - bottomRight.y)*this.verticalPos, targetPoint.z);
        }

        this.needToUpdate = false;
        this.lastPosH = this.horizontalPos;
        this.lastPosV = this.verticalPos;
    }

    void LateUpdate()
    {
        float deltaX = this.horizontalPos - this.lastPosH;
        float deltaY = this.verticalPos - this.lastPosV;

        if (deltaX * deltaX > 0.0001f || deltaY * deltaY > 0.0001f)
        {
            this.needToUpdate = true;
        }

        if (this.needToUpdate)
        {
            UpdatePosition();
        }
    }
}
