/*
 * Each frame, moves an avatar toward targetPosition and drives its Animator's Speed and Direction
 * floats. Update compares positions with hysteresis and calls either MoveTowards, which smooths
 * position and turns toward the motion, or Idle, which decays Speed and turns toward facingTarget.
 * An optional eye target jitters randomly at random intervals, or jumps once to a queued
 * NextLookAtPosition. Start must run first, because it fetches the Animator and defaults both
 * transforms.
 */
using UnityEngine;
using QuateVia.avatar;

public class AvatarAnimationAdjuster : MonoBehaviour
{
    [Header("Animation speeds")]
    public float avatarMovingSpeed = DEFAULT_AVATAR_MOVING_SPEED;
    /// <summary>
    /// Idle treats this as radians per second, so the default of 6.2831855 is one full turn per
    /// second.
    /// </summary>
    public float avatarRotatingSpeed = DEFAULT_AVATAR_ROTATING_SPEED;

    public bool followTarget = true;

    [SerializeField] private float moveSmoothDamp = 0.1f;
    [SerializeField] private float moveMaxVelocity = 3f;

    private Vector3 previousPosition;
    private Vector3 velocity;

    /// <summary>
    /// Zero turns off snapping in MoveTowards.
    /// </summary>
    public float maxDistance = 5;

    private Animator avatarAnimator;

    [Header("Set up")]
    public Transform positionTransform;
    public Transform rotationTransform;
    public Transform facingTarget;

    [Header("Movement")]
    public Vector3 targetPosition;

    [Header("Facing direction altered axis")]
    public bool x;
    public bool y;
    public bool z;

    private bool moving;

    public bool IsMoving
    {
        get { return moving; }
    }

    [Header("Eye targeting")]
    public Transform eyeTarget;
    /// <summary>
    /// Half-range of the random local x/y offset.
    /// </summary>
    [SerializeField] private float randomLookAtOffset = 1f;

    [SerializeField] private float eyeAdjustIntervalMin = 1f;
    [SerializeField] private float eyeAdjustIntervalMax = 5f;

    private float eyeTimer;
    private Vector3 eyeTargetLocalPos;

    private Vector3? nextLookAtPos = null;

    public Vector3? NextLookAtPosition
    {
        get { return nextLookAtPos; }
        set
        {
            nextLookAtPos = value;
            if(value != null) eyeTimer = 0f; // Reset eye adjust timer so the target is reached soon.
        }
  
    }

    private bool allowRotationWhileMoving = true;

    public bool AllowRotationWhileMoving
    {
        get { return allowRotationWhileMoving; }
        set { allowRotationWhileMoving = value; }
    }

    private const float DEFAULT_AVATAR_MOVING_SPEED = 30f;
    private const float DEFAULT_AVATAR_ROTATING_SPEED = 6.2831855f;

    private static readonly int AVATAR_SPEED_ID = Animator.StringToHash("Speed");
    private static readonly int AVATAR_DIRECTION_ID = Animator.StringToHash("Direction");

    // Start is called before the first frame update
    void Start()
    {
        // Idle and MoveTowards read this Animator without a null check.
        avatarAnimator = gameObject.GetComponentInChildren<Animator>();

        if (positionTransform == null)
        {
            positionTransform = transform;
        }
        if (rotationTransform == null)
        {
            rotationTransform = transform;
        }
        // Seeds the position that MoveTowards compares against when followTarget is off.
        previousPosition = positionTransform.position;

        if (eyeTarget != null)
        {
            eyeTargetLocalPos = eyeTarget.localPosition;

            EyeFollower follower = GetComponent<EyeFollower>();
            if (follower != null)
            {
                follower.lookAt = eyeTarget;
            }
            else
            {
                Debug.LogWarning("Eye target transform set but no eye follower present!");
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 currentPosition = positionTransform.position;

        var toTarget = targetPosition - currentPosition;
        var distance = toTarget.sqrMagnitude;

        // Set thresholds so movement isn't triggered when only slight distance difference is detected between animation and parent.
        var thresholdMin = 0.001f; // Only check for differences if moving
        var thresholdMax = 0.1f; // Requires a noticable distance difference

        // The distance is squared. Once moving, the avatar keeps moving until it is within about
        // 0.032 units. From rest, it needs more than about 0.316 units to start, which stops small
        // jitter from starting motion.
        if (distance > thresholdMin && moving || distance > thresholdMax && !moving)
        {
            MoveTowards(targetPosition);
        }
        else
        {
            Idle();
        }

        if (eyeTarget != null)
        {
            eyeTimer -= Time.deltaTime;
            if (eyeTimer <= 0)
            {
                // Adding keeps the overshoot, so the intervals stay on average between min and
                // max.
                eyeTimer += Random.Range(eyeAdjustIntervalMin, eyeAdjustIntervalMax);
                if (NextLookAtPosition != null)
                {
                    // A queued world position is used once. Clearing it through the property
                    // leaves the timer as it is.
                    eyeTarget.position = (Vector3)NextLookAtPosition;
                    NextLookAtPosition = null;
                }
                else
                {
                    // The offset applies to local x and y only, around the starting local
                    // position.
                    Vector3 offset = new Vector3(Random.Range(-randomLookAtOffset, randomLookAtOffset), Random.Range(-randomLookAtOffset, randomLookAtOffset), 0);
                    eyeTarget.localPosition = eyeTargetLocalPos + offset;
                }
            }
        }
    }

    private void ApplyAxes(Vector3 fromDirection, ref Vector3 targetDirection)
    {
        if (!x)
        {
            targetDirection.x = fromDirection.x;
        }
        if (!y)
        {
            targetDirection.y = fromDirection.y;
        }
        if (!z)
        {
            targetDirection.z = fromDirection.z;
        }
    }

    private void Idle()
    {
        moving = false;

        float deltaAngle = 0;

        if (facingTarget != null && rotationTransform != null)
        {
            Vector3 to = rotationTransform.forward;
            // Measured from this object's position, not from rotationTransform.
            Vector3 target = facingTarget.position - transform.position;
            ApplyAxes(to, ref target);
            rotationTransform.forward = Vector3.RotateTowards(to, target, avatarRotatingSpeed * Time.deltaTime, 0f);

            deltaAngle = Vector3.Angle(rotationTransform.forward, target);
        }

        float previousSpeed = avatarAnimator.GetFloat(AVATAR_SPEED_ID);
        // For example, a 30° gap gives 0.333, and anything at 45° or more gives 0.5.
        float speedFromAngle = Mathf.Clamp(deltaAngle / 90f, 0, 0.5f);
        // For example, with a previous Speed of 0.8, a speed of 30 and a frame of 0.02 s, the
        // decay gives 0.2, so Speed becomes 0.333 from the angle.
        float targetSpeed = Mathf.Max(speedFromAngle, previousSpeed - avatarMovingSpeed * Time.deltaTime);

        if (Mathf.Abs(targetSpeed - previousSpeed) > Mathf.Epsilon)
        {
            avatarAnimator.SetFloat(AVATAR_SPEED_ID, targetSpeed);
        }
    }

    public void MoveTowards(Vector3 target)
    {
        moving = true;

        Vector3 currentPosition = positionTransform.position;

        // If the distance between target and avatar gets too big, the avatar will snap to the target.

        if (Mathf.Abs(maxDistance) > Mathf.Epsilon && Vector3.SqrMagnitude(currentPosition - target) > maxDistance * maxDistance)
        {
            // Places the avatar at 95% of maxDistance from the target. With maxDistance 5, it ends
            // up 4.75 units away.
            positionTransform.position = target - (target - currentPosition).normalized * maxDistance * 0.95f;
            previousPosition = currentPosition;
            return;
        }

        // With followTarget off, position stays put, and direction becomes the motion since the
        // last frame that something else applied.
        Vector3 position = followTarget ? Vector3.SmoothDamp(currentPosition, target, ref velocity, moveSmoothDamp, moveMaxVelocity) : currentPosition;
        Vector3 direction = position - (followTarget ? currentPosition : previousPosition);
        float magnitude = direction.magnitude;

        Vector3 rotationTransformForward = rotationTransform.forward;

        const float speedChangeRateMul = 2f;
        float speedChangeRate = speedChangeRateMul * Time.deltaTime;

        float currentSpeed = avatarAnimator.GetFloat(AVATAR_SPEED_ID);
        // Speed moves by at most 2 per second. For example, a step of 0.01 times 30 aims at 0.3,
        // but with a 0.02 s frame Speed rises only by 0.04.
        float speedDiff = Mathf.Clamp((Mathf.Min(1f, magnitude * avatarMovingSpeed) - currentSpeed), -speedChangeRate, speedChangeRate);
        float targetSpeed = currentSpeed + speedDiff;
        
        avatarAnimator.SetFloat(AVATAR_SPEED_ID, targetSpeed);

        if (AllowRotationWhileMoving)
        {
            // The turn step scales with the distance moved, not with frame time.
            Vector3 rotatedForward = Vector3.RotateTowards(rotationTransformForward, direction, magnitude * avatarRotatingSpeed, 0f);
            ApplyAxes(rotationTransformForward, ref rotatedForward);
            rotationTransform.forward = rotatedForward;
            float deltaAngle = Vector3.Angle(rotationTransformForward, direction);
            // The sign comes from comparing the new right vector with the old forward. Direction
            // is the angle over 90, so 45° gives ±0.5.
            deltaAngle *= Vector3.Dot(rotationTransform.right, rotationTransformForward) >= 0 ? -1 : 1;
            avatarAnimator.SetFloat(AVATAR_DIRECTION_ID, deltaAngle / 90f);
        }
        else
        {
            avatarAnimator.SetFloat(AVATAR_DIRECTION_ID, 0);
        }

        if (followTarget)
        {
            // Lag compensation
            Vector3 compensation = direction * 5f * transform.lossyScale.x;
            if (compensation.sqrMagnitude > Vector3.SqrMagnitude(target - currentPosition))
            {
                compensation = target - currentPosition;
            }
            positionTransform.position += compensation;
        }

        previousPosition = currentPosition;
    }

    internal void SetTargetX(float x)
    {
        // Changes only the x component and leaves y and z as they are.
        targetPosition.x = x;
    }
}
