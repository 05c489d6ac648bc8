/*
 * Drives an orbiting camera that follows a target transform from a set pitch, yaw and distance.
 * Each LateUpdate eases the current angles and distance toward the configured orbit values. It
 * leads the target by the nav agent's velocity, damps the pivot with SmoothDamp while playing,
 * places the camera behind the pivot, and optionally adds a decaying shake. In edit mode the same
 * path runs without smoothing, so the camera snaps to the target while the scene is edited. Other
 * code can push a temporary distance or shake time through OverrideOrbitDistance and ShakeTimer.
 */
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Because of this attribute LateUpdate also runs in the editor, where Application.isPlaying is
    /// false and UpdateCamera is called without smoothing.
    /// </summary>
    [ExecuteInEditMode]
    public class MapCamera : MonoBehaviour
    {
        [Header("Camera target")]
        [SerializeField] private Transform target;
        [SerializeField] private NavMeshAgent avatarNavMeshAgent;

        [SerializeField] private Vector3 targetOffset = Vector3.zero;

        /// <summary>
        /// Distance actually used this frame; it eases toward orbitDistance and can be set directly
        /// by OverrideOrbitDistance.
        /// </summary>
        private float currentDistance;

        [Header("Orbit controls")]
        [Range(1, 100)]
        public float orbitDistance = 15f;
        [SerializeField, Range(-180, 180)] private float orbitAngleHorizontal = 0;
        [SerializeField, Range(20, 90)] private float orbitAngleVertical = 50;
        /// <summary>
        /// Angles actually used; they start equal to the orbit angle fields in Start and ease
        /// toward them every frame.
        /// </summary>
        private float currentAngleHorizontal;
        private float currentAngleVertical;

        [Header("Smooth movement")]
        [SerializeField] private bool smoothFollow = true;
        [SerializeField] private float cameraTrackingSmooth = 0.3f;
        /// <summary>
        /// Multiplier on the nav agent velocity: with velocity (2, 0, 0) and the default 1, the
        /// tracked point sits 2 units ahead of the target.
        /// </summary>
        [SerializeField] private float targetDirectionAdvance = 1f;

        private Vector3 cameraVelocity;
        private Vector3 cameraTargetPos;

        [Header("Camera shake")]
        [SerializeField] private float shakeDisplacement = 0.2f;
        [SerializeField] private float shakeSpeed = 25f;
        /// <summary>
        /// Shake phases; X and Y start at random values in Start so the wobble pattern differs each
        /// time.
        /// </summary>
        private float angleX;
        private float angleY;
        private float rotationPhase;

        private float _shakeTimer;

        public Vector3 TargetOffset
        {
            get { return targetOffset; }
            set { targetOffset = value; }
        }

        /// <summary>
        ///  For tracking changes to orbit distance from outside if orbit distance is manipulated.
        /// </summary>
        public float OriginalOrbitDistance { get; private set; }

        /// <summary>
        ///  Time left to shake, capped at 1.1; the shake strength is the timer value up to 1.
        /// </summary>
        public float ShakeTimer
        {
            get
            {
                return _shakeTimer;
            }
            set
            {
                // Any value above 1.1 is cut to 1.1: setting 5 stores 1.1, which gives about 0.1 s
                // of full-strength shake before it starts fading.
                _shakeTimer = Mathf.Min(1.1f, value);
            }
        }

        private void Start()
        {
            currentAngleHorizontal = orbitAngleHorizontal;
            currentAngleVertical = orbitAngleVertical;
            currentDistance = orbitDistance;
            OriginalOrbitDistance = orbitDistance;

            angleX = Random.value * 2 * Mathf.PI;
            angleY = Random.value * 2 * Mathf.PI;
            rotationPhase = 0;

            // Outside play mode the avatar lookup and the initial snap are skipped.
            if (Application.isPlaying)
            {
                if (AvatarNavigator.HasInstance)
                {
                    if (target == null)
                    {
                        target = AvatarNavigator.Instance.transform;
                        Debug.LogWarning("Map Camera now targeting avatar, should set it in the scene though!");
                    }

                    if (avatarNavMeshAgent == null)
                    {
                        avatarNavMeshAgent = AvatarNavigator.Instance.GetComponent<NavMeshAgent>();
                        Debug.LogWarning("Map Camera found avatar nav mesh agent, should set it in the scene though!");
                    }
                }

                // Snapping once with smoothing off puts cameraTargetPos on the target, so the
                // first smoothed frame starts there instead of at the world origin the field
                // starts at.
                UpdateCamera(false);
            }
        }

        public void OverrideOrbitDistance(float dist)
        {
            // Only the eased value changes; orbitDistance stays, so LerpCameraValues pulls the
            // distance back toward it at a rate of 0.75 per second of the remaining gap.
            currentDistance = dist;
        }

        private void LateUpdate()
        {
            UpdateCamera(Application.isPlaying);
        }

        /// <summary>
        ///  Smoothly should only be used in-game
        /// </summary>
        private void UpdateCamera(bool smoothly)
        {
            if (target != null)
            {
                float verAngle;
                float horAngle;
                float distance;
                LerpCameraValues(out verAngle, out horAngle, out distance);

                Vector3 offset = Vector3.zero;

                if (avatarNavMeshAgent != null)
                {
                    offset = avatarNavMeshAgent.velocity;
                }
                Vector3 targetPos = target.position + targetOffset + offset * targetDirectionAdvance;

                Quaternion rotation = Quaternion.Euler(verAngle, horAngle, 0);

                if (smoothFollow && smoothly)
                {
                    // SmoothDamp carries cameraVelocity between frames; the snap branch zeroes it
                    // so a later return to smoothing starts from rest.
                    cameraTargetPos = Vector3.SmoothDamp(cameraTargetPos, targetPos, ref cameraVelocity, cameraTrackingSmooth);
                }
                else
                {
                    cameraTargetPos = targetPos;
                    cameraVelocity = Vector3.zero;
                }

                // calc desired position
                Vector3 pos = cameraTargetPos + rotation * new Vector3(0, 0, -distance);


                // shake it baby
                if (ShakeTimer > 0)
                {
                    // pos is the pivot moved distance units back along the camera's rotated
                    // forward axis, so a pitch of 50 looks down on the pivot from above and
                    // behind.
                    ApplyCameraShake(ref pos, ref rotation);
                }


                transform.rotation = rotation;
                transform.position = pos;
            }
        }

        private void ApplyCameraShake(ref Vector3 pos, ref Quaternion rotation)
        {
            angleX += Time.deltaTime * shakeSpeed;
            angleY += Time.deltaTime * shakeSpeed;
            rotationPhase += Time.deltaTime * shakeSpeed * 0.5f;

            // The timer counts down in seconds; once it drops below zero it is pinned at zero and
            // this frame gets no shake, though the phases above have already advanced.
            ShakeTimer -= Time.deltaTime;
            if (ShakeTimer < 0)
            {
                ShakeTimer = 0;
                return;
            }

            // Strength stays at 1 while the timer is between 1 and 1.1, then falls linearly to
            // zero over the last second.
            float shake = Mathf.Min(ShakeTimer, 1f);
            float offX = Mathf.Sin(angleX) * shakeDisplacement * shake;
            float offY = Mathf.Cos(angleY) * shakeDisplacement * shake;

            // 0.01 radians expressed in degrees, about 0.57, the largest roll the shake applies.
            const float maxShakeRotation = 0.01f * Mathf.Rad2Deg;
            rotation.eulerAngles += new Vector3(0, 0, Mathf.Sin(rotationPhase) * maxShakeRotation * shake);

            // The offset is in world X and Y, not in the camera's local axes.
            pos += new Vector3(offX, offY, 0);
        }

        private void LerpCameraValues(out float verAngle, out float horAngle, out float distance)
        {
            verAngle = currentAngleVertical;
            horAngle = currentAngleHorizontal;
            // Each step covers a deltaTime fraction of the remaining gap: current 50, target 20,
            // deltaTime 0.02 gives 50 + (-30 * 0.02) = 49.4, so the angle eases in ever smaller
            // steps.
            if (orbitAngleVertical < currentAngleVertical)
                verAngle = Mathf.Min(verAngle + (orbitAngleVertical - currentAngleVertical) * Time.deltaTime * 1f, currentAngleVertical);
            else
                verAngle = Mathf.Max(verAngle + (orbitAngleVertical - currentAngleVertical) * Time.deltaTime * 1f, currentAngleVertical);

            if (orbitAngleHorizontal < currentAngleHorizontal)
                horAngle = Mathf.Min(horAngle + (orbitAngleHorizontal - currentAngleHorizontal) * Time.deltaTime * 1f, currentAngleHorizontal);
            else
                horAngle = Mathf.Max(horAngle + (orbitAngleHorizontal - currentAngleHorizontal) * Time.deltaTime * 1f, currentAngleHorizontal);
            currentAngleVertical = verAngle;
            currentAngleHorizontal = horAngle;

            distance = currentDistance;
            if (orbitDistance < currentDistance)
                distance = Mathf.Min(distance + (orbitDistance - currentDistance) * Time.deltaTime * 0.75f, currentDistance);
            else
                distance = Mathf.Max(distance + (orbitDistance - currentDistance) * Time.deltaTime * 0.75f, currentDistance);
            currentDistance = distance;
        }
    }
}
