/*
 * Bobs an object between its start position and one unit above it, using the sine of 0.5 times
 * game time mapped to 0..1, which gives a cycle of about 12.6 seconds.
 */
using UnityEngine;

public class ButteflyIdleMoving : MonoBehaviour
{
    private float time = 0.5f;
    private Vector3 MoveToPosition = Vector3.zero;
    private Vector3 holder = Vector3.zero;
    private void Start()
    {
        holder = gameObject.transform.position;
        MoveToPosition = transform.position + new Vector3(0, 1, 0);
    }
    private void FixedUpdate()
    {
        gameObject.transform.position = Vector3.Lerp(holder, MoveToPosition, ((Mathf.Sin(time * Time.time)) + 1f) / 2f);
    }
}
