using UnityEngine;

/// <summary>
/// 2D sprite line renderer
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteLineRenderer : MonoBehaviour
{
    // Sprite line renderer class.
    public Vector3 endPoint;
    public Space relativeTo;
    public float lineWidth =0.05f;

    // Sprite info.
    private SpriteRenderer _renderer;

    // Our sprites current rect size.
    private Vector2 spriteSize = Vector2.one;
    private Transform _transform;
    private bool wasZero = false;

    private void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _transform = transform;

        // Cache the current sprite rect size if there is a sprite.
        if (_renderer && _renderer.sprite)
        {
            _transform.localScale = Vector3.one;
            spriteSize = _renderer.bounds.size;
        }
    }

    private void LateUpdate()
    {
        // In Self mode endPoint is already an offset; in World mode it is a world point, so the
        // position is subtracted.
        Vector3 diff = relativeTo == Space.Self ? endPoint : endPoint - _transform.position;

        float length = diff.magnitude;
        // A zero-length line has no direction, so it is hidden instead of rotated toward a zero
        // vector.
        if (length < Mathf.Epsilon)
        {
            _transform.right = Vector3.right;
            _transform.localScale = new Vector3(lineWidth/spriteSize.x, lineWidth/spriteSize.y, 1);
            _renderer.enabled = false;
            wasZero = true;
            return;
        }


        // Look at the specified vector, with its up vector oriented with the x axis
        if (relativeTo == Space.Self)
        {
            _transform.localRotation = Quaternion.LookRotation(diff, Vector3.right) * Quaternion.FromToRotation(Vector3.right, Vector3.forward);
        }
        else
        {
            _transform.right = diff;
        }

        // Get the parent's scale
        _transform.localScale = Vector3.one;
        Vector3 parentScale = _transform.lossyScale;
        float squareScale = parentScale.x * parentScale.x + parentScale.y * parentScale.y;
        // A zero parent scale would divide by zero below, so the line is hidden instead.
        if (squareScale < Mathf.Epsilon)
        {
            _transform.right = Vector3.right;
            _transform.localScale = new Vector3(lineWidth / spriteSize.x, lineWidth / spriteSize.y, 1);
            _renderer.enabled = false;
            wasZero = true;
            return;
        }
        if (wasZero)
        {
            _renderer.enabled = true;
            wasZero = false;
        }

        // Dividing by sprite size and parent scale makes the world length equal the distance; a
        // 0.5 unit sprite under parent scale 2 stretching 3 units gets x scale 3.
        _transform.localScale = new Vector3(length/ spriteSize.x/parentScale.x, lineWidth / spriteSize.y/parentScale.y, 1);
    }
}
