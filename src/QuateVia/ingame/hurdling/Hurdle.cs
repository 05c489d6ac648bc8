/*
 * A hurdle that stays kinematic until FallDown is called when a runner hits it. FallDown turns
 * physics on, pushes the hurdle with an impulse scaled by the runner's speed, and plays the hit
 * sound and particles. UpdateHurdle must be called every frame with the frame time; after the fall
 * window ends, it makes the hurdle ignore collisions with that runner. ResetHurdle stands the
 * hurdle upright at ground height again and makes it kinematic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.hurdling {
    public class Hurdle : MonoBehaviour {
        public int Index { get; set; }
        public List<Hurdle> HurdleSet { get; set; }
        public bool Ignore { get; set; }
        public Vector3 OrigPosition { get; set; }
        public bool FallenDown { get; private set; }

        [SerializeField]
        private SoundSet hitSound;
        [SerializeField]
        private ParticleSystem hitParticles;
        private float fallTime;
        private float fallDuration;
        private Rigidbody body;
        private Runner hitRunner;
        private Collider ownCollider;
        private AudioSource audioSrc;

        void Awake() {
            body = GetComponent<Rigidbody>();
            ownCollider = GetComponent<Collider>();
            audioSrc = GetComponent<AudioSource>();
            audioSrc.enabled = false;
        }

        public void FallDown(Runner runner) {
            hitRunner = runner;

            FallenDown = true;
            fallTime = 0f;
            fallDuration = 0.75f;

            float dir = UnityEngine.Random.Range(0.6f, 0.8f);

            // On long frames (over 0.05 s) the push and the fall window shrink to a tenth.
            // Example: dir 0.7 at speed 10 and SpeedMul 1 gives an impulse of 7, or 0.7 on a slow
            // frame.
            if (Time.deltaTime > 0.05f) {
                dir *= 0.1f;
                fallDuration *= 0.1f;
            }

            // Collisions with the hitting runner are turned back on for the length of the fall.
            Physics.IgnoreCollision(hitRunner.GetComponent<Collider>(), ownCollider, false);
            body.isKinematic = false;
            // The impulse hits 3 units above the hurdle's origin, with a random sideways offset,
            // so it tips over and spins a little.
            body.AddForceAtPosition(new Vector3(dir * runner.Speed * runner.SpeedMul, 0f, 0f), transform.position + new Vector3(0f, 3f, UnityEngine.Random.Range(-0.5f, 0.5f)), ForceMode.Impulse);
        
            if (hitSound != null) {
                audioSrc.enabled = true;
                audioSrc.clip = hitSound.GetRandomClip();
                audioSrc.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                audioSrc.Play();
            }

            hitParticles.Play();
        }

        public void ResetHurdle() {
            Ignore = false;
            FallenDown = false;

            transform.rotation = Quaternion.identity;
            var pos = transform.position;
            pos.y = 0f;
            pos.z = OrigPosition.z; // needed for Hurdle Set Training where we're moving the hurdles forward around
            transform.position = pos;

            // Velocity is cleared and the body is made kinematic and put to sleep, so it stays
            // still until the next FallDown.
            body.velocity = Vector3.zero;
            body.isKinematic = true;
            body.Sleep();

            audioSrc.enabled = false;
            hitParticles.Stop();
        }

        public void UpdateHurdle(float dt) {
            if (FallenDown && fallTime < fallDuration) {
                fallTime += dt;
                // When the window ends, the fallen hurdle stops colliding with the runner;
                // FallenDown stays true until ResetHurdle.
                if (fallTime >= fallDuration) {
                    Physics.IgnoreCollision(hitRunner.GetComponent<Collider>(), ownCollider, true);
                }
            }
        }
    }
}
