/*
 * Drives an avatar's Animator "Speed" value and its turning from how far its transform moved
 * between physics steps. FixedUpdate compares the current position with the one stored on the
 * previous step and turns the avatar toward the direction it moved. When the avatar has not moved,
 * it can instead turn gradually toward lookAtTarget. ResetMonitor, called from Start, caches the
 * parameter hash and the starting position that FixedUpdate depends on.
 */
using UnityEngine;

public class AvatarMovementMonitor : MonoBehaviour {

    private Vector3 m_lastPosition = new Vector3();

    private Animator _avatarController;
    public Animator AvatarController
    {
        get
        {
            if (_avatarController == null)
            {
                _avatarController = gameObject.GetComponentInChildren<Animator>();
            }
            return _avatarController;
        }
    }

    /// <summary>
    /// Stays -1 until ResetMonitor caches the hash of "Speed".
    /// </summary>
    private int m_avatarAnimationSpeedId = -1;
    private const float avatarWalkAnimationSpeed = 0.15f;

    private const float minCompareInterval = 0.005f;

    public Transform lookAtTarget;

    public bool faceTargetWhenIdling = true;
    public bool controlRotation = true;

    const float AVATAR_ROTATING_SPEED = 360;

	void Start ()
    {
        ResetMonitor();
	}

    /// <summary>
    /// The part of direction along transform.up is removed, so the avatar only turns about its up
    /// axis. The turn is capped at maxDeltaAngle, and its sign comes from which side of
    /// transform.right the target lies on. The default cap of 360 turns the avatar fully in one
    /// call.
    /// </summary>
    void LookAt(Vector3 direction, float maxDeltaAngle = AVATAR_ROTATING_SPEED)
    {
        if (controlRotation)
        {
            var lookDir = direction - Vector3.Project(direction, transform.up);
            float deltaAngle = Mathf.Min(maxDeltaAngle, Vector3.Angle(transform.forward, lookDir)) *
                Mathf.Sign(Vector3.Dot(transform.right, lookDir));
            // Angles this small are skipped, which stops tiny corrections being applied on every
            // step.
            if (Mathf.Abs(deltaAngle) > 0.001f)
            {
                transform.localEulerAngles += transform.up * deltaAngle;
            }
        }
    }

    public void ResetMonitor()
    {
        m_avatarAnimationSpeedId = Animator.StringToHash("Speed");
        m_lastPosition = transform.position;

        if (AvatarController != null)
        {
            AvatarController.SetFloat("Speed", 0.0f);
        }

        if (lookAtTarget != null)
        {
            LookAt(lookAtTarget.position - transform.position);
        }
    }

    void FixedUpdate()
    {
        Vector3 phPosition = transform.position;
        float dist = Vector3.Distance(m_lastPosition, phPosition);

        if (AvatarController != null)
        {
            // Distance over fixedDeltaTime gives speed per second, which is then scaled. For
            // example, moving 0.1 in a 0.02 s step gives 5 × 0.15 = 0.75.
            AvatarController.SetFloat(m_avatarAnimationSpeedId,
                avatarWalkAnimationSpeed * dist / Time.fixedDeltaTime);
        }

        if (dist > 0.0f)
        {
            Vector3 forward = phPosition - m_lastPosition;
            LookAt(forward);
        }
        else
        {
            if (AvatarController != null)
            {
                AvatarController.SetFloat(m_avatarAnimationSpeedId, 0.0f);
            }

            // Inside FixedUpdate, Time.deltaTime equals the fixed step, so the turn rate is
            // 360°/s. At a 0.02 s step that is 7.2° per step.
            if (lookAtTarget != null && faceTargetWhenIdling)
            {
                Vector3 forward = lookAtTarget.position - phPosition;
                LookAt(forward, Time.deltaTime * AVATAR_ROTATING_SPEED);
            }
        }

        // Stored so the next step measures only its own movement.
        m_lastPosition = phPosition;
    }
}
