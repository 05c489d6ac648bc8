/*
 * Turns this object, or an optional pivot object created around it, so a chosen local axis follows
 * the camera each LateUpdate. With createPivot on, the pivot is made through Wrap and this
 * object's local position is offset by the renderer's half-extents so the chosen sprite edge or
 * corner sits at the pivot; turning createPivot off restores the object to where the pivot was and
 * destroys it. The rotation is then applied to the pivot if one exists, otherwise to this object.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    public enum FacingAxle
    {
        X, Y, Z
    }

    public FacingAxle facingAxle = FacingAxle.Z;

    public Camera facingCamera;

    public bool createPivot;

    private GameObject m_pivotObject;

    public SpriteAlignment pivotPoint;

    public Transform Pivot
    {
        get
        {
            // Returns the object that actually gets rotated.
            return m_pivotObject == null ? transform : m_pivotObject.transform;
        }
    }

    public bool orthographic = true;

    public bool inverseFacing;

    private Renderer _renderer;

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    void OnEnable()
    {
        // Falls back to Camera.main on each enable when no camera is set; if that is also null,
        // the facing step in LateUpdate is skipped.
        if (facingCamera == null)
        {
            facingCamera = Camera.main;
        }
    }

    void OnDestroy()
    {
        // The pivot is a separate GameObject, so it is removed along with this component.
        if (m_pivotObject)
        {
            Destroy(m_pivotObject);
        }
    }

    void LateUpdate()
    {
        Transform t = transform;
        if (createPivot)
        {
            if (m_pivotObject == null)
            {
                m_pivotObject = gameObject.Wrap(name + " - Pivot");
            }
        }
        else
        {
            // If pivot should be taken down, reparent everything back where it came from
            if (m_pivotObject != null)
            {
                // Before the pivot is destroyed, this object takes the pivot's parent and world
                // position.
                transform.parent = m_pivotObject.transform.parent;
                transform.localPosition = Vector3.zero;
                transform.position = m_pivotObject.transform.position;
                Destroy(m_pivotObject);
                m_pivotObject = null;
            }
        }

        if (m_pivotObject != null)
        {
            t = m_pivotObject.transform;
            // Needs a Renderer whenever a pivot exists. Bounds are world-space, so extents are
            // half sizes in world units. Example: extents (1, 0.5) with TopLeft gives local
            // position (1, -0.5, 0).
            var bounds = _renderer.bounds;
            switch (pivotPoint)
            {
                case SpriteAlignment.TopLeft:
                    transform.localPosition = new Vector3(bounds.extents.x, -bounds.extents.y, 0f);
                    break;
                case SpriteAlignment.TopCenter:
                    transform.localPosition = new Vector3(0, -bounds.extents.y, 0f);
                    break;
                case SpriteAlignment.TopRight:
                    transform.localPosition = new Vector3(-bounds.extents.x, -bounds.extents.y, 0f);
                    break;
                case SpriteAlignment.RightCenter:
                    transform.localPosition = new Vector3(-bounds.extents.x, 0f, 0f);
                    break;
                case SpriteAlignment.BottomRight:
                    transform.localPosition = new Vector3(-bounds.extents.x, bounds.extents.y, 0f);
                    break;
                case SpriteAlignment.BottomCenter:
                    transform.localPosition = new Vector3(0, bounds.extents.y, 0f);
                    break;
                case SpriteAlignment.BottomLeft:
                    transform.localPosition = new Vector3(bounds.extents.x, bounds.extents.y, 0f);
                    break;
                case SpriteAlignment.LeftCenter:
                    transform.localPosition = new Vector3(bounds.extents.x, 0f, 0f);
                    break;
                // Center and Custom alignments leave the object at the pivot's origin.
                default:
                    transform.localPosition = Vector3.zero;
                    break;
            }
        }

        if (facingCamera != null)
        {
            // Orthographic facing copies the camera's forward, so all billboards stay parallel;
            // otherwise each one points along the ray from the camera to itself.
            Vector3 pivotFace = orthographic
                ? facingCamera.transform.forward
                : transform.position - facingCamera.transform.position;
            Vector3 targetFace = inverseFacing ? -pivotFace : pivotFace;
            switch (facingAxle)
            {
                case FacingAxle.Z:
                    t.forward = targetFace;
                    break;
                case FacingAxle.X:
                    t.right = targetFace;
                    break;
                case FacingAxle.Y:
                    // Zeroing x limits the tilt of the up axis to the y-z plane.
                    targetFace.x = 0f;
                    t.up = targetFace;
                    break;
            }
        }
    }
}
