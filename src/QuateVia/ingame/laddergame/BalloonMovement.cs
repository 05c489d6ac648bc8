/*
 * Makes a balloon follow a target's height while swaying and turning in place. Start records the
 * balloon's offset from followTarget and its starting position and axes. Update eases y toward the
 * target's y plus that offset with SmoothDamp, sets x to a cosine sway around the start x, keeps z
 * fixed, and turns the balloon by looking a little left and right of its original forward.
 * followTarget must be set before Start runs.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame {

    /// <summary>
    /// Used for animating the balloons that bring letters up in the LadderGame module
    /// </summary>
    public class BalloonMovement : MonoBehaviour
    {
        
        public float trackingSpeed = 0.5f;
        public float swayDistance = 0.1f;
        public float swaySpeed = 1f;
        public float yawDistance = 1f;
        public float yawSpeed = 1f;
        
        public Transform followTarget;
        
        private Vector3 targetDistance;
        
        private Transform _transform;
        private Vector3 origPosition;
        
        private float velocity;
        private float swayTimer;
        
        private Vector3 origForward;
        private Vector3 origRight;
        private float yawCounter;

        private void Start()
        {
            _transform = transform;
            targetDistance = _transform.position - followTarget.position;
            origPosition = _transform.position;
            // Random starting phases keep several balloons from swaying and turning in step.
            swayTimer = Random.value;
            yawCounter = Random.value;
            origForward = _transform.forward;
            origRight = _transform.right;
        }

        private void Update()
        {
            // Vertical tracking
            float yPos = Mathf.SmoothDamp(_transform.position.y, followTarget.position.y + targetDistance.y, ref velocity, trackingSpeed);

            // Add horizontal sway
            swayTimer += swaySpeed * Time.deltaTime;
            float xPos = Mathf.Cos(swayTimer) * swayDistance;
            _transform.position = new Vector3(origPosition.x + xPos, yPos, origPosition.z);
            
            // Add yaw (camera will see that back -> front will fluctuate between white / green)
            yawCounter += Time.deltaTime * 1.1f * yawSpeed;
            var lookDir = _transform.position + origForward;
            // With yawDistance 1, the look point sits up to 0.275 units to the side, one unit
            // ahead, which turns the balloon about 15 degrees each way.
            lookDir += Mathf.Cos(yawCounter) * 0.275f * origRight * yawDistance;
            _transform.LookAt(lookDir, _transform.up);
        }
    }
}
