/*
 * Animates a flower that carries a child named "Bee". Every frame it steps the bee's sprite
 * frames, adds a small cosine wobble to the flower, eases the flower toward a target set by
 * MoveFlower, and eases the bee's local position toward its current target. The bee's targets come
 * from the BeeMovement coroutine, which picks a short random hop and restarts itself after a
 * random pause, or from BeeEscape, which sends the bee up and away. StopBeeMovement ends the hop
 * loop. Start must run before Update, since it finds the bee and caches its renderer.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.froggame
{

    public class ScriptFlower : MonoBehaviour
    {
        public Sprite[] beeAnimation;
        public float beeAnimationSpeed = 1f;
        public float flowerMoveMul = 0.00003f;
        
        private GameObject bee;
        private string beeAnimationType;

        private Vector3 movingTo;
        private Vector3 movingFrom;
        private float movementStarted;
        private float movementDuration;

        private int animationIndex;
        private float timeSinceLastFrame;

        private Vector3 floatingOffset;
        float floatingIntervalX;
        float floatingIntervalY;

        private bool beeMoving;
        private Vector3 beeMovingTo;
        private Vector3 beeMovingFrom;
        private float beeMovementStarted;
        private float beeMovementDuration;

        private float flowerZ;
        private float beeZ;

        private SpriteRenderer beeSpriteRenderer;

        void Start()
        {
            // Starting the countdown full delays the first sprite change by beeAnimationSpeed
            // seconds. The index goes up before each change, so the first sprite set is index 1
            // unless the array has only one entry.
            timeSinceLastFrame = beeAnimationSpeed;

            // Random frequencies give each flower its own wobble rhythm.
            floatingIntervalX = Random.Range(0.0f, 5.0f);
            floatingIntervalY = Random.Range(0.0f, 5.0f);

            bee = transform.Find("Bee").gameObject;
            beeSpriteRenderer = bee.GetComponent<SpriteRenderer>();
            flowerZ = transform.position.z;
            beeZ = bee.transform.position.z;
            StartBeeMovement();
        }

        void Update()
        {
            // Nothing moves or animates while time is paused.
            if (Time.timeScale <= 0) return;
            // Animation
            timeSinceLastFrame -= Time.deltaTime;

            if (timeSinceLastFrame < 0 && bee != null)
            {
                animationIndex += 1;
                timeSinceLastFrame = beeAnimationSpeed;

                if (animationIndex >= beeAnimation.Length) animationIndex = 0;

                beeSpriteRenderer.sprite = beeAnimation[animationIndex];
            }

            // The wobble amplitude is flowerMoveMul per axis, 0.00003 units by default.
            floatingOffset = new Vector3(flowerMoveMul * Mathf.Cos(Time.time * floatingIntervalX), flowerMoveMul * Mathf.Cos(Time.time * floatingIntervalY), 0);

            if (movementStarted + movementDuration > Time.time)
            {
                float x = Mathf.SmoothStep(movingFrom.x, movingTo.x, (Time.time - movementStarted) / movementDuration);
                float y = Mathf.SmoothStep(movingFrom.y, movingTo.y, (Time.time - movementStarted) / movementDuration);
                // The wobble is added to x and y and then the whole offset is added once more, so
                // the flower sits up to twice flowerMoveMul away from the eased path.
                transform.position = new Vector3(x + floatingOffset.x, y + floatingOffset.y, flowerZ) + floatingOffset;
            }
            else
            {
                // With no move running, each frame's offset is added to the current position, so
                // the flower drifts by the sum of the offsets rather than wobbling around a fixed
                // point.
                transform.position = transform.position + floatingOffset;
            }

            // Bee movement
            if (bee != null && beeMoving && beeMovementStarted + beeMovementDuration > Time.time)
            {
                float x = Mathf.SmoothStep(beeMovingFrom.x, beeMovingTo.x, (Time.time - beeMovementStarted) / beeMovementDuration);
                float y = Mathf.SmoothStep(beeMovingFrom.y, beeMovingTo.y, (Time.time - beeMovementStarted) / beeMovementDuration);
                bee.transform.localPosition = new Vector3(x + floatingOffset.x, y + floatingOffset.y, beeZ) + floatingOffset;
            }
        }

        //x, y target positions, duration is in seconds
        public void MoveFlower(Vector3 target, float duration)
        {
            movementStarted = Time.time;
            movementDuration = duration;
            movingTo = target;
            movingFrom = transform.position;
        }

        public void StartBeeMovement()
        {
            beeMoving = true;
            // Starting the coroutine by name lets StopBeeMovement stop it with the same string.
            StartCoroutine("BeeMovement");
        }
        public void StopBeeMovement()
        {
            beeMoving = false;
            StopCoroutine("BeeMovement");
        }

        public void BeeEscape()
        {
            beeMoving = true;
            beeMovementStarted = Time.time;
            beeMovementDuration = Random.Range(2.0f, 4.0f);
            Vector3 targetDirection = new Vector3(Random.Range(0f, 1f), Random.Range(0.5f, 1f), 0f);
            // The y part of the direction is at least 0.5 and x is never negative, so the bee
            // flies up and to the right until it is 10 units from the flower's origin.
            beeMovingTo = targetDirection.normalized * 10;
            beeMovingFrom = bee.transform.localPosition;
            // A 180 degree turn about y flips the bee to face right when its target lies to the
            // right.
            if (beeMovingFrom.x < beeMovingTo.x)
            {
                bee.transform.rotation = Quaternion.Euler(0, 180, 0);
            }
            else
            {
                bee.transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }

        IEnumerator BeeMovement()
        {
            if (bee == null) yield break;
            beeMovementStarted = Time.time;
            beeMovementDuration = Random.Range(1.0f, 3.0f);
            Vector3 targetDirection = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f);
            // The hop target is a point 0.25 units from the flower's local origin, not from the
            // bee's current spot, so the bee stays near the flower.
            beeMovingTo = targetDirection.normalized * 0.25f;
            beeMovingFrom = bee.transform.localPosition;
            if (beeMovingFrom.x < beeMovingTo.x)
            {
                bee.transform.rotation = Quaternion.Euler(0, 180, 0);
            }
            else
            {
                bee.transform.rotation = Quaternion.Euler(0, 0, 0);
            }
            // The wait covers the hop plus a 2 to 5 second pause before the next hop starts.
            yield return new WaitForSeconds(beeMovementDuration + Random.Range(2f, 5f));
            StartCoroutine("BeeMovement");
        }
    }
}
