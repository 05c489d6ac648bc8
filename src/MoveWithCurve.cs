/*
 * Moves the object along an axis from its position at wake, offset by a curve sampled at a time
 * that loops from 0 to 1.
 */
using UnityEngine;

public class MoveWithCurve : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve curve;
    private Vector3 origPos;

    [SerializeField]
    private Vector3 axis = Vector3.right;
    [SerializeField]
    private float curveMul = 1;
    [SerializeField]
    private float speed = 1.0f;

    private float time = 0;

    private void Awake()
    {
        origPos = transform.position;
    }

    void Update()
    {
        time += speed * Time.deltaTime;
        if (time > 1)
        {
            // Subtracting keeps the overshoot, so a time of 0.9 plus a 0.3 step becomes 0.2.
            time -= 1;
        }
        transform.position = origPos + curve.Evaluate(Mathf.Clamp01(time)) * curveMul * axis;
    }
}
