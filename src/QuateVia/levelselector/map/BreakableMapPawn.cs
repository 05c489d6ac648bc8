/*
 * Reacts to a broken joint by letting the rigidbody fall and, if the Player-tagged object is
 * within 5.5 units horizontally, knocking it away with an impulse that falls linearly to zero at
 * that distance. It also turns off the shadow offset, spawns a particle effect just above the
 * shadow for five seconds and moves the body to the "3D" layer.
 */
using System;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class BreakableMapPawn : MonoBehaviour
    {
        public const float BREAKABLE_EFFECT_DISTANCE_SQR = 5.5f * 5.5f;
        
        public GameObject particleEffect;

        private void OnJointBreak(float breakForce)
        {
            var body = GetComponent<Rigidbody>();
            if (body)
            {
                body.useGravity = true;
                // Only the position freeze bits are cleared; any rotation constraints stay.
                body.constraints = body.constraints & ~(RigidbodyConstraints.FreezePositionX |
                                                        RigidbodyConstraints.FreezePositionY |
                                                        RigidbodyConstraints.FreezePositionZ);
                var position = transform.position;
                // Requires an object tagged "Player" in the scene.
                var player = GameObject.FindGameObjectWithTag("Player").transform.position;
                var relative = position - player;
                relative.y = 0f;
                // Squared distances are compared, so no square root is taken.
                float dist = relative.sqrMagnitude;
                if (dist < BREAKABLE_EFFECT_DISTANCE_SQR)
                {
                    relative.y = UnityEngine.Random.Range(0.25f, 3f);
                    relative.Normalize();
                    // Example: 2 units away gives 4/30.25, so f is about 0.87 and the impulse
                    // about 17.4 along the direction, which has a random upward part of 0.25 to 3
                    // before normalizing.
                    float f = 1f - dist / BREAKABLE_EFFECT_DISTANCE_SQR;
                    body.AddForce(relative * f * 20f, ForceMode.Impulse);
                }

                var shadow = GetComponentInChildren<DecoratorShadow>();
                if (shadow)
                {
                    shadow.ApplyOffset = false;
                }
                if (particleEffect && shadow)
                {
                    var particles = Instantiate(particleEffect,
                        shadow.transform.position + new Vector3(0f, 0.25f, 0f), Quaternion.identity);
                    particles.transform.parent = transform;
                    Destroy(particles, 5f);
                }

                body.gameObject.layer = LayerMask.NameToLayer("3D");
            }
        }
    }
}
