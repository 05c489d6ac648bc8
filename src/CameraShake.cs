/*
 * Shakes the attached camera for a set time. Shake records the resting local pose and arms a
 * countdown, Update advances the phase angles and counts down, and OnPreCull offsets position and
 * roll from the stored pose just before the camera culls. Offsets come from sin/cos of
 * independently advancing angles, scaled by displacement and by the remaining time capped at 2, so
 * the shake dies down over its last two seconds.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraShake : MonoBehaviour
{
    private float shakeTimer;

    private Camera shakeCam;

    private float angleX, angleY, rotation;
    private Vector3 originalPos, originalRotation;

    public bool shakeX = true;
    public bool shakeY = true;
    public float displacement = 0.2f;
    public float shakeSpeed = 25f;
    public bool rotateCamera = true;

    public float ShakeTimer
    {
        get
        {
            return this.shakeTimer;
        }
        set
        {
            this.shakeTimer = value;
        }
    }

    void Start()
    {
        this.shakeCam = GetComponent<Camera>();

        if (!this.shakeCam)
        {
            Debug.LogError("No camera found on this game object: " + gameObject.name);
            enabled = false;
            return;
        }

        ResetCamera();
    }

    private void ResetCamera()
    {
        this.originalPos = transform.localPosition;
        this.originalRotation = transform.localEulerAngles;
    }

    public void Shake(float duration, bool additive = true)
    {
        // A call made during a running shake is ignored, so the first shake's duration and pose
        // stand.
        if (this.ShakeTimer > 0)
        {
            Debug.Log("Already shaking!");
            return;
        }

        // The resting pose is captured again on each call, so a camera moved between shakes shakes
        // around its new spot.
        ResetCamera();

        if (additive)
        {
            this.ShakeTimer = this.ShakeTimer + duration;
        }
        else
        {
            this.ShakeTimer = duration;
        }

        // Random starting phases make consecutive shakes begin from different offsets.
        this.angleX = Random.value * 2 * Mathf.PI;
        this.angleY = Random.value * 2 * Mathf.PI;

        this.rotation = 0;
    }

    void Update()
    {
        if (this.ShakeTimer > 0)
        {
            this.angleX += Time.deltaTime * this.shakeSpeed;
            this.angleY += Time.deltaTime * this.shakeSpeed;
            this.rotation += Time.deltaTime * this.shakeSpeed * 0.5f;

            this.ShakeTimer -= Time.deltaTime;

            if (this.ShakeTimer < 0)
            {
                this.ShakeTimer = 0;
            }
        }
    }

    void OnPreCull()
    {
        if (ShakeTimer <= 0)
        {
            return;
        }

        // Example: with 3 seconds left and displacement 0.2 the amplitude is 2×0.2 = 0.4; with 0.5
        // seconds left it is 0.1.
        float multiplier = Mathf.Min(ShakeTimer, 2);

        float displacementX = Mathf.Sin(this.angleX) * this.displacement * multiplier;
        float displacementY = Mathf.Cos(this.angleY) * this.displacement * multiplier;

        if (!this.shakeX)
        {
            displacementX = 0;
        }

        if (!this.shakeY)
        {
            displacementY = 0;
        }

        float converter = 0.5729578f;

        if (this.rotateCamera)
        {
            transform.localEulerAngles =
                this.originalRotation +
                new Vector3(0, 0, Mathf.Sin(this.rotation) * converter * multiplier);
        }

        transform.localPosition = this.originalPos + new Vector3(displacementX, displacementY, 0);
    }
}
