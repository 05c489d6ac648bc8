/*
 * Scrolls the ground by shifting the renderer's main texture offset instead of moving the object.
 * MoveGround sets a start offset, a target offset and a countdown, and Update eases the offset
 * between them with SmoothStep until the countdown ends, then snaps it to the target. Start must
 * run before MoveGround, because both use the cached material.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class GroundAnimScript : MonoBehaviour
    {
        private float startX, targetX;
        private float movementDuration;
        private float timer;
        private Material material;

        private void Start()
        {
            material = GetComponent<Renderer>().material;
        }
        
        private void Update()
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;

                float positionX;
                if (timer <= 0)
                {
                    timer = 0;
                    positionX = targetX;
                }
                else
                {
                    positionX = Mathf.SmoothStep(startX, targetX, 1 - (timer / movementDuration));
                }

                material.mainTextureOffset = new Vector2(positionX, 0.0f);
            }
        }
        
        public void MoveGround(float x, float duration)
        {
            movementDuration = duration;
            // A duration of zero or less leaves the offset untouched, because Update only acts
            // while the timer is positive.
            timer = movementDuration;
            float matWidth = material.mainTextureScale.x;
            startX = material.mainTextureOffset.x % matWidth;

            // The distance is divided by the texture scale, so x = 2 with a scale of 0.5 adds 4 to
            // the offset.
            targetX = startX + (x / matWidth);
        }
        
    }
}
