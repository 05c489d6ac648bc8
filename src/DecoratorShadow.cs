/*
 * Each LateUpdate places a black shadow sprite under the target, at the target's x and z with y
 * fixed to offset.y, and fades it as the target rises above that height.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DecoratorShadow : MonoBehaviour
{
    public Transform target;
    public Vector3 offset = new Vector3(0f, 0f, 0f);

    private const float SHADOW_ALPHA = 0.66f;
    private const float FADE_DISTANCE = 6f;
    private const float FADE_AMOUNT = 0.6f;

    private Vector3 up = new Vector3(0f, 0f, 1f);

    private Transform _transform;
    private SpriteRenderer spriteRenderer;
    private float origAlpha;
    private bool applyOffset;

    public bool ApplyOffset
    {
        get { return applyOffset; }
        set
        {
            if (!value)
            {
                transform.localPosition = Vector3.one;
            }
            applyOffset = value;
        }
    }

    void Start()
    {
        _transform = transform;
        spriteRenderer = GetComponent<SpriteRenderer>();
        origAlpha = spriteRenderer.color.a;
        ApplyOffset = true;
    }

    void LateUpdate()
    {
        // The sprite's up axis is pinned to world z on every frame, whatever rotation it had.
        _transform.up = up;

        Vector3 pos = target.position;
        Vector3 position = pos;
        position.y = offset.y;

        _transform.position = position;
        // Only when the offset is on are offset.x and offset.z added, with z moved into the local
        // y component.
        if (ApplyOffset)
        {
            var localOffset = offset;
            localOffset.y = localOffset.z;
            localOffset.z = 0;
            _transform.localPosition += localOffset;
        }
        // Height is clamped to FADE_DISTANCE, so the shadow never fades past FADE_AMOUNT. Example:
        // target 3 units above, origAlpha 1: alpha = 1 - 3/6*0.6 = 0.7, drawn as 0.7*0.66 = 0.462.
        float height = Mathf.Clamp(Mathf.Abs(pos.y - position.y), 0f, FADE_DISTANCE);
        float alpha = origAlpha - height / FADE_DISTANCE * FADE_AMOUNT;
        spriteRenderer.color = new UnityEngine.Color(0f, 0f, 0f, alpha * SHADOW_ALPHA);
    }
}
