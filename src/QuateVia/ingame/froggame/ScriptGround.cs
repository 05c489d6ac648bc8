/*
 * Eases a ground piece toward a target given to MoveGround and wraps it to the right once it
 * passes resetTreshold. The wrap also moves the stored start and target by the same distance, so
 * the easing carries on without a jump. GetPosition returns the latest target, not the current
 * position.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class ScriptGround : MonoBehaviour
    {
        public float resetTreshold = -3.5f;

        private Vector3 movingTo;
        private Vector3 movingFrom;
        private float movementStarted;
        private float movementDuration;

        // Update is called once per frame
        private void Update()
        {
            if (movementStarted + movementDuration > Time.time)
            {
                float x = Mathf.SmoothStep(movingFrom.x, movingTo.x, (Time.time - movementStarted) / movementDuration);
                float y = Mathf.SmoothStep(movingFrom.y, movingTo.y, (Time.time - movementStarted) / movementDuration);
                transform.position = new Vector3(x, y, transform.position.z);
            }

            // With an x scale of 4, a piece at -3.6 moves to 4.4, and its start and target move
            // right by 8 as well.
            if (transform.position.x < resetTreshold)
            {
                float wrapDistance = transform.localScale.x * 2;
                transform.position = transform.position + Vector3.right * wrapDistance;
                movingTo = movingTo + Vector3.right * wrapDistance;
                movingFrom = movingFrom + Vector3.right * wrapDistance;
            }
        }

        //x, y target positions, duration is in seconds
        public void MoveGround(Vector3 target, float duration)
        {
            movementStarted = Time.time;
            movementDuration = duration;
            movingTo = target;
            movingFrom = transform.position;
        }

        public Vector3 GetPosition()
        {
            return movingTo;
        }
    }
}
