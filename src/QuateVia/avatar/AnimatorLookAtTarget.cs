/*
 * Drives the Animator's IK pass for an avatar: a look-at toward a target transform, plus position
 * and rotation goals for each hand. OnAnimatorIK reads the current targets and weights on each IK
 * pass and hands them to the Animator. The look-at either follows the target exactly, or, after
 * StartLookingAt, follows a point that SmoothDamp moves toward the target, with headVelocity kept
 * between passes. Start falls back to a child Animator when none is assigned.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class AnimatorLookAtTarget : MonoBehaviour
    {
        public Animator animator;

        [Header("Look At IK Target")]
        [UnityEngine.Serialization.FormerlySerializedAs("target")]
        public Transform lookAtTarget;
        public float lookAtWeight = 1.0f;
        public float lookAtBodyWeight = 0.5f;
        public float lookAtHeadWeight = 1.0f;
        public float lookAtEyesWeight = 0.5f;
        // Lower values means faster turning time to target
        private float headTrackingTime = 1f;

        [Header("Hand IK Targets")]
        public Transform leftHandIKTarget;
        public Transform rightHandIKTarget;
        public float leftHandIKWeight = 1.0f;
        public float rightHandIKWeight = 1.0f;

        private Vector3 currentLookAtTargetPos;
        /// <summary>
        /// SmoothDamp velocity, carried from one IK pass to the next and zeroed by StartLookingAt
        /// so the glide toward a new target does not inherit the old motion.
        /// </summary>
        private Vector3 headVelocity;
        /// <summary>
        /// Only StartLookingAt sets this; while it is false the look-at snaps straight to the
        /// target's position.
        /// </summary>
        private bool animatedLookAt;

        /// <summary>
        /// Switches to smoothed tracking; a lower time turns the head faster. The smoothed position
        /// is seeded from the target when there was no previous target, and from the previous target
        /// when it was followed instantly, so switching targets glides from the old point.
        /// </summary>
        public void StartLookingAt(Transform target, float headTrackingTime)
        {
            if (lookAtTarget == null)
                currentLookAtTargetPos = target.position;
            else if (!animatedLookAt)
                currentLookAtTargetPos = lookAtTarget.position;

            this.lookAtTarget   = target;
            headVelocity        = Vector3.zero;
            this.headTrackingTime = headTrackingTime;
            animatedLookAt      = true;
        }

        /// <summary>
        /// Moves the smoothed point directly, for example to start a glide from a chosen spot; it
        /// only shows while smoothed tracking is on.
        /// </summary>
        public void SetCurrentLookAtTargetPos(Vector3 pos)
        {
            currentLookAtTargetPos = pos;
        }

        void Start()
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
                if (animator == null)
                {
                    Debug.LogWarning("Didn't find Animator for AnimatorLookAtTarget!");
                    // With no Animator anywhere below, the component switches itself off rather
                    // than calling into a null Animator.
                    enabled = false;
                }
            }
        }

        void OnAnimatorIK(int layerIndex)
        {
            // LOOK AT
            if (lookAtTarget != null)
            {
                if (animatedLookAt)
                {
                    // SmoothDamp reaches the target in roughly headTrackingTime seconds, so with
                    // the default of 1 the head settles about a second after the target moves.
                    currentLookAtTargetPos = Vector3.SmoothDamp(
                        currentLookAtTargetPos, lookAtTarget.position, ref headVelocity, headTrackingTime);
                    animator.SetLookAtPosition(currentLookAtTargetPos);
                }
                else
                {
                    animator.SetLookAtPosition(lookAtTarget.position);
                }
                animator.SetLookAtWeight(lookAtWeight, lookAtBodyWeight, lookAtHeadWeight, lookAtEyesWeight, 0.5f);
            }

            // HANDS
            if (leftHandIKTarget != null)
            {
                animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandIKTarget.position);
                animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandIKTarget.rotation);
                // One weight serves both position and rotation for each hand: 0 keeps the animated
                // pose and 1 pins the hand to its target.
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, leftHandIKWeight);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, leftHandIKWeight);
            }

            if (rightHandIKTarget != null)
            {
                animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandIKTarget.position);
                animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandIKTarget.rotation);
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, rightHandIKWeight);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, rightHandIKWeight);
            }
        }
    }
}
