/*
 * Drives a bird that drifts back and forth above an idle point, flaps through sprite frames,
 * chirps at random intervals and dashes at balloon objects. Update picks flight legs alternately
 * left and right of the idle point and hands each one to the Interpolation component. The dash
 * coroutines move the bird onto a balloon, make that spot the new idle point and report to a
 * listener, then either resume flight or play a dazed bounce. The cinematicRunning flag starts
 * true, which keeps the facing and dazed-spin logic in Update off until a caller clears it.
 * SetFlipped is the only place flipped changes: it mirrors the bird with a 180 degree Y rotation,
 * and ResetRotation keeps that mirroring.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using QuateVia.sound;
using UnityEngine;


namespace QuateVia.ingame.balloongame {
    public class BirdScript : MonoBehaviour {
        /// <summary>
        /// Receives the balloon and the bird's flight direction as it was just before the dash
        /// began.
        /// </summary>
        public delegate void DashListener(GameObject target, Vector2 direction);

        public AudioClip[] chirps;
        public float minTimeBeforeChirp = 1.0f, maxTimeBeforeChirp = 3.0f;
        public float dashTime = 1.0f;
        public float birdRotationSpeed = 1.0f;
        /// <summary>
        /// Total dazed time: Update spins the bird during the first half and flips its facing every
        /// blinkRate seconds during the second half.
        /// </summary>
        public float dazedAfterWrong = 1.0f;

        public float flyTimeInDirectionMax = 2.0f;
        public float flyTimeInDirectionMin = 2.0f;
        /// <summary>
        /// Vertical bounds and horizontal reach of flight legs, measured from birdIdlePosition.
        /// </summary>
        public float flightBoundMaxY = 0.9f;
        public float flightBoundMinY = 0.7f;
        public float flightBoundX = 1.0f;
        public float yMotionRange = 0.1f;
        public float yMotionInterval = 0.2f;
        /// <summary>
        /// When true, the facing is overridden every frame, whatever the cinematic, dash or dazed
        /// state.
        /// </summary>
        public bool constantFacingUpdate;

        public Sprite[] birdAnimation;
        public Sprite birdDash;
        public float animationSpeed;
        public float blinkRate = 0.4f;

        public float dazedBounceDistance = 0.3f;

        [SerializeField]
        private GameObject exclamationPrefab;

        private float timeSinceLastTurn;
        private float dazedTimeLeft;

        private Vector3 targetPosition;

        private bool cinematicRunning = true;
        private bool wrongAnswerAnimationOn;

        private float timeToChangeFrame = 0.25f;
        private int animationIndex;

        // Dashing
        public bool Dashing {
            get {
                return dashing;
            }
        }
        private bool dashing;

        // Normal flight
        public bool Flying {
            get {
                return flying;
            }
            // Turning flight on shows the face and restarts at the first frame; turning it off
            // only clears the flag, so a leg already handed to Interpolation still finishes.
            set {
                if (value) {
                    flying = true;
                    face.SetActive(true);
                    spriteRenderer.sprite = birdAnimation[0];
                } else {
                    flying = false;
                }
            }
        }

        public GameObject face;
        /// <summary>
        /// X offset of the next leg. It starts at 0, so the first leg stays above the idle point's
        /// X, and later legs alternate between +flightBoundX and -flightBoundX.
        /// </summary>
        private float targetX;
        private SpriteRenderer spriteRenderer;
        private bool flipped;
        private bool flying;

        private Vector3 birdIdlePosition;
        private float timeToFly;

        // Use this for initialization
        void Start() {
            // EndDash calls StopAllCoroutines, which also ends this chirp loop for good.
            StartCoroutine(BirdChirping());
        }

        private void Awake() {
            timeToChangeFrame = animationSpeed;
            birdIdlePosition = transform.position;
            targetPosition = birdIdlePosition + new Vector3(flightBoundX, Random.Range(flightBoundMinY, flightBoundMaxY), 0.0f);
            spriteRenderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();

            // Rejection sampling: colours are redrawn until their luminance lies in 0.3 to 0.9.
            // For example, (0.1, 0.1, 0.1) gives 0.1 and is redrawn, while pure green (0, 1, 0)
            // gives 0.7152 and is kept.
            Color newColor;
            float lum = 0;
            do {
                // the hue varies randomly
                float r = Random.value;
                float g = Random.value;
                float b = Random.value;
                lum = 0.2126f * r + 0.7152f * g + 0.0722f * b;
                newColor = new Color(r, g, b);
            } while (lum < 0.3f || lum > 0.9f);

            spriteRenderer.color = newColor;
        }

        // Update is called once per frame
        void Update() {
            if (flying) {
                // timeToFly starts at 0, so the first flying frame starts a leg at once. Each leg
                // lasts a random time, and the same value is the interpolation duration.
                timeToFly -= Time.deltaTime;
                if (timeToFly < 0.0f) {
                    var target = birdIdlePosition + new Vector3(targetX, Random.Range(flightBoundMinY, flightBoundMaxY), 0.0f);
                    targetPosition = target;
                    timeToFly = Random.Range(flyTimeInDirectionMin, flyTimeInDirectionMax);
                    var interpolator = GetComponent<Interpolation>();
                    interpolator.SmoothStep(target, timeToFly);
                    if (targetX > 0.0f) {
                        targetX = -flightBoundX;
                    } else {
                        targetX = flightBoundX;
                    }
                }
            }

            if (!cinematicRunning) {
                // If in wrong answer state, rotate the bird
                if (wrongAnswerAnimationOn) {
                    timeSinceLastTurn -= Time.deltaTime;
                    dazedTimeLeft -= Time.deltaTime;
                    // With dazedAfterWrong 1 and blinkRate 0.4, the bird spins while more than 0.5
                    // s remain, then flips about every 0.4 s.
                    if (dazedTimeLeft > dazedAfterWrong / 2.0f) {
                        transform.Rotate(Vector3.forward, birdRotationSpeed * Time.deltaTime);
                    } else if (timeSinceLastTurn < 0.0f) {
                        // blink
                        timeSinceLastTurn = blinkRate;
                        SetFlipped(!flipped);
                    }
                } else if (!dashing) {

                    // The bird faces the side its current target lies on.
                    if (transform.position.x < targetPosition.x) {
                        // faces to the right
                        SetFlipped(true);
                    } else {
                        SetFlipped(false);
                    }
                }
            }
            // Frames stop advancing during a dash, so the dash sprite stays visible.
            if (!dashing) {
                FlightAnimation();
            }
            if (constantFacingUpdate) {
                SetFlipped(transform.position.x <= targetPosition.x);
            }
        }

        private void OnDrawGizmosSelected() {
            Gizmos.DrawSphere(targetPosition, 0.05f);
        }

        public void SetFlipped(bool value) {
            // The early return matters because each real change adds another half turn; without
            // it, repeated calls would keep mirroring the bird.
            if (value == flipped) {
                return;
            }
            flipped = value;
            transform.Rotate(new Vector3(0.0f, 180.0f, 0.0f));
        }

        private void FlightAnimation() {
            if (timeToChangeFrame < 0.0f) {
                timeToChangeFrame = animationSpeed;
                // The pre-increment makes the first change show frame 1, and the modulo wraps the
                // index back through the frames.
                spriteRenderer.sprite = birdAnimation[++animationIndex % birdAnimation.Length];
            }
            timeToChangeFrame -= Time.deltaTime;
        }

        /// <summary>
        /// Stops every coroutine, including chirping, and disables Interpolation so the GoKitLite
        /// tween alone moves the bird. cinematicRunning stays true and Interpolation stays disabled
        /// afterwards. A negative birdFacingEnd leaves the bird unflipped; zero or positive flips
        /// it.
        /// </summary>
        public IEnumerator EndDash(Vector3 position, float duration, int birdFacingEnd) {
            flying = false;

            StopAllCoroutines();
            face.SetActive(false);
            dashing = true;
            cinematicRunning = true;
            spriteRenderer.sprite = birdDash;
            GetComponent<Interpolation>().enabled = false;
            GoKitLite.instance.positionTo(transform, duration, position).setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);
            yield return new WaitForSeconds(duration);
            dashing = false;
            face.SetActive(true);
            // don't flip if facing forwards, flip for other directions
            if (birdFacingEnd < 0) {
                SetFlipped(false);
            } else {
                SetFlipped(true);
            }
        }

        public void Dash(GameObject balloon, bool correct, DashListener listener, float delay = 0.0f) {
            // Clearing the flag stops Update from starting new legs during the dash.
            Flying = false;
            StartCoroutine(DashRoutine(balloon, correct, listener, delay));
        }

        private IEnumerator DashRoutine(GameObject balloon, bool correct, DashListener dashDoneListener, float delay) {
            if (balloon == null) {
                yield break;
            }

            // Captured before the dash moves the bird, so the listener gets the old flight
            // direction, not the dash direction.
            var direction = this.targetPosition - transform.position;
            direction.z = 0.0f;

            // The balloon position is read only after the delay, so the dash aims where the
            // balloon is at that moment.
            yield return StartCoroutine(DashRoutine(() => balloon.transform.position, delay));

            // Unity's null check also catches a balloon destroyed while the dash ran.
            if (balloon == null) {
                yield break;
            }
            if (dashDoneListener != null) {
                dashDoneListener(balloon, direction);
            }

            if (correct) {
                Flying = true;
            } else {
                face.SetActive(true);
                // Clears the offset that LateUpdate's bobbing has built up on the sprite.
                transform.Find("Sprite").localPosition = Vector3.zero;
                // Bounces to a random point at most dazedBounceDistance per axis away, only
                // sideways or upward, during the first half of the daze.
                GetComponent<Interpolation>().SmoothStep(transform.position + new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(0.0f, 1.0f), 0.0f) * dazedBounceDistance, dazedAfterWrong / 2.0f);
                yield return new WaitForSeconds(dazedAfterWrong / 2.0f);
                ResetRotation();
                yield return new WaitForSeconds(dazedAfterWrong / 2.0f);
                Flying = true;
                wrongAnswerAnimationOn = false;
            }
        }

        private IEnumerator DashRoutine(System.Func<Vector3> positionReader, float delay) {
            if (delay > 0.0f) {
                yield return new WaitForSeconds(delay);
            }
            face.SetActive(false);
            spriteRenderer.sprite = birdDash;
            this.targetPosition = positionReader();
            // The balloon spot becomes the new centre for later flight legs.
            birdIdlePosition = this.targetPosition;
            // The z value is restored so the bird stays on its own depth layer.
            this.targetPosition.z = transform.position.z;

            dashing = true;
            GetComponent<Interpolation>().SmoothStep(this.targetPosition, dashTime);

            yield return new WaitForSeconds(dashTime);

            face.SetActive(true);
            dashing = false;
        }

        public IEnumerator WrongAnswerAnimation() {
            // Interpolation targets the bird's current position for the whole daze, holding it in
            // place while Update spins it.
            GetComponent<Interpolation>().Lerp(transform.position, dazedAfterWrong);

            dazedTimeLeft = dazedAfterWrong;
            wrongAnswerAnimationOn = true;

            spriteRenderer.sprite = birdAnimation[0];

            yield return new WaitForSeconds(dazedAfterWrong);

            ResetRotation();

            wrongAnswerAnimationOn = false;
        }

        private void ResetRotation() {
            // Removes the spin but keeps the mirrored facing.
            transform.rotation = Quaternion.Euler(new Vector3(0, (flipped ? 180 : 0), 0));
        }

        public void CinematicStateChange() {
            cinematicRunning = !cinematicRunning;
        }

        public void SetCinematicState(bool running) {
            cinematicRunning = running;
        }

        private IEnumerator BirdChirping() {
            while (true) {
                ChirpOnce();
                float timeUntilNext = Random.Range(minTimeBeforeChirp, maxTimeBeforeChirp);
                yield return new WaitForSeconds(timeUntilNext);
            }
        }

        /**
         * Play a chirp sound once
         */
        internal void ChirpOnce() {
            int index = Random.Range(0, chirps.Length);

            // A chirp is skipped whenever SoundEngine reports that something is already playing.
            if (!SoundEngine.Instance.IsPlaying()) {
                SoundEngine.Instance.Play(chirps[index], 0.25f, 1f);
            }
        }

        /*******
         * Final sequence
         */

        public IEnumerator LeeroyJenkins() {
            var moving = GetComponent<Interpolation>();
            // Viewport (0.3, 0.6) is 30% across and 60% up the screen, at the bird's own depth.
            var screenCenter = Camera.main.ViewportToWorldPoint(new Vector3(0.3f, 0.6f, transform.position.z));
            yield return StartCoroutine(DashRoutine(() => screenCenter, 0.5f));

            constantFacingUpdate = false;
            // After arriving, the bird turns around and freezes, because both flight and
            // interpolation are off until the pause ends.
            SetFlipped(!flipped);
            Flying = false;
            moving.enabled = false;
            yield return new WaitForSeconds(0.5f);
            ChirpOnce();
            ShowExclamationMark();
            yield return new WaitForSeconds(1.5f);
            Flying = true;
            moving.enabled = true;
        }

        private void ShowExclamationMark() {
            GameObject exclamationInstance = Instantiate(exclamationPrefab);
            exclamationInstance.transform.SetParent(transform, false);
            // Positions the exclamation about half-balloon size above the bird
            exclamationInstance.transform.localPosition = new Vector3(0, exclamationInstance.GetBounds().extents.y * 0.5f, -0.5f);
        }

        void LateUpdate() {
            float FREQUENCY = 15f;
            // Scaling by deltaTime makes each frame add a small step that follows a sine wave.
            // These steps add up on the sprite's position, so the sprite bobs with a period of
            // about 0.42 s, since the frequency is 15 radians per second.
            float AMPLITUDE = 0.15f * Time.deltaTime;
            if (flying) {
                spriteRenderer.transform.position += (Vector3.up * Mathf.Sin(Time.time * FREQUENCY) * AMPLITUDE);
            }
        }
    }
}
