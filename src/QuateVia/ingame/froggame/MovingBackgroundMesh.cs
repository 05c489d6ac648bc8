/*
 * Slides a row of child meshes left to fake a scrolling background. Start lines the children up
 * one renderer width apart. MoveGround sets an eased move of x widths to the left. Update
 * interpolates the parent's world x and shifts it back by one width once it has gone a full width
 * past its original position.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class MovingBackgroundMesh : MonoBehaviour
    {
        private float origX;
        private float startX, targetX;
        private float movementDuration;
        private float timer;
        private Transform _transform;
        private float width;

        private void Start()
        {
            _transform = transform;
            origX = _transform.position.x;
            width = GetComponentInChildren<Renderer>().bounds.size.x;

            // The children after the first are placed at startX plus i widths, so with width 4 and
            // the first child at 0 they land at 4, 8, and so on; MoveGround later replaces startX.
            startX = _transform.GetChild(0).localPosition.x;
            for (int i = 1; i < _transform.childCount; i++)
            {
                var child = _transform.GetChild(i);
                var pos = child.localPosition;
                child.localPosition = new Vector3(startX + i * width, pos.y, pos.z);
            }
        }
        
        private void Update()
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;

                float positionX;
                if (timer <= 0)
                {
                    // Animation ended
                    timer = 0;
                    positionX = targetX;
                }
                else
                {
                    // Animation update
                    positionX = Mathf.SmoothStep(startX, targetX, 1 - (timer / movementDuration));
                }

                // With origX 0 and width 4, an eased value of -4.5 is written as -0.5. Only the
                // written position is shifted, not startX or targetX, so this correction is
                // applied again each frame while the eased value stays past the limit.
                if (origX - positionX >= width)
                {
                    // Wrap around to begin after a child disappears
                    positionX += width;
                }

                var pos = _transform.position;
                pos.x = positionX;
                _transform.position = pos;
            }
        }
        
        public void MoveGround(float x, float duration)
        {
            movementDuration = duration;
            timer = movementDuration;
            float matWidth = width;
            startX = _transform.position.x;

            // A positive x moves the background left by x widths.
            targetX = _transform.position.x - (x * matWidth);
        }
    }
}
