/*
 * Each physics step sets the Rigidbody's velocity to close the gap to the followed target plus
 * offset within smoothTime seconds, and passes the resulting speed to a child Animator.
 */
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
    public class AvatarMover : FollowWithOffset
    {
        float zPos;
        private Animator avatarAnimator;
        private static readonly int AVATAR_SPEED_ID = Animator.StringToHash("Speed");
        public float currentSpeed { get; private set; }

        Rigidbody body;
        public float smoothTime = 0.4f;


        void Start()
        {
            body = GetComponent<Rigidbody>();
            avatarAnimator = GetComponentInChildren<Animator>();

            body.velocity = Vector3.right;
        }


        void OnEnable()
        {
            zPos = transform.position.z;
        }

        void FixedUpdate()
        {
            var target = followTarget.position + offset;
            var diff = target - transform.position;

            // A 2-unit gap with smoothTime 0.4 gives 5 units/s, so the avatar slows as it nears
            // the target.
            body.velocity = diff / smoothTime;
            avatarAnimator.SetFloat(AVATAR_SPEED_ID, body.velocity.magnitude * 0.33f);

        }

    }
}
