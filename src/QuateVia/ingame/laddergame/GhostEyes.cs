/*
 * Moves an eye sprite's local position within a small radius so it points at a target object or,
 * without one, at the mouse's world position. Start caches the rest position, sprite, main camera
 * and the camera's visible world size, all of which Update uses. Spin overrides tracking until its
 * end time, circling the eye around its rest position instead.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame {
    public class GhostEyes : MonoBehaviour {
        Vector3 initPos;
        GameObject target;
        /// <summary>
        /// Starts at -1, so Time.time, which is never negative, is already past it and the eye
        /// tracks from the first frame.
        /// </summary>
        float spinningEndTime = -1;
        float spinningSpeed;
        public float eyeTravelDistance = 0.1f;

        Sprite sprite;
        Camera mainCam;
        Vector3 viewportSize;
        
        void Start() {
            initPos = transform.localPosition;
            sprite = GetComponent<SpriteRenderer>().sprite;
            mainCam = Camera.main;
            viewportSize = mainCam.ViewportToWorldPoint(
                    new Vector3(1, 1, -mainCam.transform.position.z))
                - mainCam.ViewportToWorldPoint(
                    new Vector3(0, 0, -mainCam.transform.position.z));
        }

        public void StareAt(GameObject obj) {
            target = obj;
        }
        public void Spin(float duration) {
            // 720 degrees over the duration gives two full turns; a duration of 2 turns 360
            // degrees per second.
            spinningSpeed = 720f / duration;
            spinningEndTime = Time.time + duration;
        }

        void Update() {
            // Travel radius is the sprite's scaled width times eyeTravelDistance; width 1, scale
            // 0.5 and distance 0.1 give 0.05.
            Vector3 eyeTravelSize = sprite.bounds.size;
            eyeTravelSize.x *= transform.localScale.x;
            eyeTravelSize.y *= transform.localScale.y;
            eyeTravelSize.z *= transform.localScale.z;
            float eyeHorizontalTravel = eyeTravelSize.x * eyeTravelDistance;
            float t = Time.time;
            
            if(t > spinningEndTime) {
                Vector3 lookingPos;
                if(target != null) {
                    lookingPos = target.transform.position;
                }
                else {
                    lookingPos = mainCam.MouseToWorldPoint(-mainCam.transform.position.z);
                }
                lookingPos.z = transform.position.z;

                Debug.DrawLine(lookingPos, transform.position, Color.white);

                Vector3 offsetLook = lookingPos - transform.position;
                // cancel screen ratio effect
                offsetLook *= viewportSize.x * 0.5f;
                offsetLook.z = 0;
                // Clamping to length 1 keeps the eye within one travel radius however far away the
                // look point is.
                offsetLook = Vector3.ClampMagnitude(offsetLook, 1f);
                transform.localPosition = initPos + (offsetLook) * eyeHorizontalTravel;
            } else {
                float angle = Time.deltaTime * spinningSpeed;
                Vector3 offsetLook = transform.localPosition - initPos;
                // A near-zero offset has no usable direction, so the spin starts from straight up.
                if(offsetLook.sqrMagnitude < Mathf.Epsilon) {
                    offsetLook = Vector3.up;
                }
                offsetLook.z = 0;
                offsetLook = Quaternion.AngleAxis(angle, Vector3.forward) * offsetLook.normalized;
                transform.localPosition = initPos + offsetLook.normalized * eyeHorizontalTravel;
            }
        }
    }
}
