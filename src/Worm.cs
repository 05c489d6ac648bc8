/*
 * Drives the flow game's worm: a head that steers toward a target, a chain of tail parts that
 * grows with progress, and an eating cycle. With no target, the head follows the mouse within a
 * small circle around the centre, and EatItem sets a target and switches to EATING. FixedUpdate
 * moves the head and updates every part. Once the head is close enough, the worm switches to EATEN
 * and hides the target's label. A coroutine then waits the digestion time, adds progress and
 * returns to IDLE, and UpdateProgress adds tail parts as Level rises.
 */
using QuateVia.sound;
using UnityEngine;

public class Worm : MonoBehaviour {
    public event WormStateChangeHandler stateHandler;

    public enum WormState {
        IDLE = 0,
        EATING = 1,
        EATEN = 2,
    }
    public const int MAX_WORM_LENGTH = 10;
    public const int WORM_GROWTH_RATE = 3;      // Worm needs to be fed three items before growing

    public const float DEFAULT_WOBBLE = 0.2f;
    public const float DEFAULT_TRACKING_SPEED = 1.25f;
    public const float DEFAULT_EATING_SPEED = 1.3f;

    public AudioClip eatingSound;
    public AudioClip failingSound;

    public const float FOOD_DIGEST_TIME = 0.15f;     // Worm digests all food in this time per WormPart
    private float foodDigestLength;        // Maximum food digesting time
    private float foodDigestTimer;         // Food digesting timer

    public int TailLength {
        get { return wormParts.Count - 1; }
    }

    public Transform wormHolder;

    public WormPart head;
    public GameObject face;

    public Sprite faceIdle;
    public Sprite faceEating;
    public Sprite faceEaten;
    public Sprite faceFailed;

    public WormPart tailPrefab;

    private System.Collections.Generic.List<WormPart> wormParts;
    private Camera mainCam;

    private float timerX;
    private float timerY;

    private float speedX = 0;
    private float speedY = 0;

    private WormState state;

    public float targetWobble = DEFAULT_WOBBLE;
    public float trackingSpeed = DEFAULT_TRACKING_SPEED;

    private GameObject target = null;
    private BaseTrialObject eatingTarget;
    private Vector3 targetPosition;

    private int nextProgressIncrement = 1;      // How much will the progress increase when we finish eating
    private bool nextProgressCorrectAnim = true;

    private SpriteRenderer faceRenderer;

    private bool paused;

    private int progress;

    public bool Paused {
        get { return paused; }
        set { paused = value; }
    }

    public Vector3 HeadDirection {
        get { return face.transform.right; }
        set {
            face.transform.right = value;
            head.fins.transform.right = value;
        }
    }

    /// <summary>
    /// With a target, the position is read from and written to the target object, so setting it
    /// moves the target; the stored position is updated either way and is used once the target is
    /// cleared.
    /// </summary>
    public Vector3 TargetLogicalPosition {
        get {
            if (target) {
                return new Vector3(target.GetLogicalPositionX(), target.GetLogicalPositionY(), target.transform.position.z);
            } else {
                return targetPosition;
            }
        }
        set {
            if (target) {
                target.SetLogicalPosition(value.x, value.y);
            }
            targetPosition = value;
        }
    }

    public GameObject Target {
        get { return target; }
        set { target = value; }
    }

    /// <summary>
    /// Assigning an item switches to EATING and chases it; assigning null returns to IDLE and lets
    /// the worm follow the mouse again.
    /// </summary>
    public BaseTrialObject EatingTarget {
        get { return eatingTarget; }
        set {
            eatingTarget = value;
            if (value == null) {
                State = WormState.IDLE;
                Target = null;
            } else {
                State = WormState.EATING;
                Target = eatingTarget.gameObject;
            }
        }
    }

    public WormState State {
        get {
            return state;
        }
        set {
            // Listeners are notified before face, speed and wobble are updated, and only when the
            // state actually changes.
            if (value != state) {
                WormState previousState = state;
                state = value;
                if (stateHandler != null) {
                    stateHandler(this, previousState, state);
                }
                switch (state) {
                    case WormState.EATING:
                        faceRenderer.sprite = faceEating;
                        trackingSpeed = 40.0f;
                        targetWobble = 0.025f;
                        break;
                    case WormState.EATEN:
                        // nextProgressCorrectAnim must already be set, since it selects both the
                        // face and the sound.
                        faceRenderer.sprite = nextProgressCorrectAnim ? faceEaten : faceFailed;
                        SoundEngine.Instance.Play(nextProgressCorrectAnim ? eatingSound : failingSound);
                        targetWobble = DEFAULT_WOBBLE;
                        trackingSpeed = DEFAULT_TRACKING_SPEED;
                        // Example: three parts give 0.45 seconds, which is raised to the 0.7
                        // minimum; eleven parts give 1.65 seconds.
                        foodDigestLength = Mathf.Clamp(FOOD_DIGEST_TIME * wormParts.Count, 0.7f, 4);
                        foodDigestTimer = foodDigestLength;
                        break;
                    case WormState.IDLE:
                    default:
                        faceRenderer.sprite = faceIdle;
                        targetWobble = DEFAULT_WOBBLE;
                        trackingSpeed = DEFAULT_TRACKING_SPEED;
                        break;
                }
            }
        }
    }

    public int Progress {
        get {
            return progress;
        }
        set {
            progress = value;
            UpdateProgress();
        }
    }

    /// <summary>
    /// Grows logarithmically with completed groups of three. Example: progress 9 gives 3 groups,
    /// and log base 1.75 of 4 is about 2.48, so the level is 2; progress 0 gives level 0.
    /// </summary>
    public int Level {
        get {
            int edible = progress / WORM_GROWTH_RATE;
            return Mathf.RoundToInt(Mathf.Log(edible + 1, 1.75f));
        }
    }

    public void UpdateProgress() {
        if (wormParts == null) {
            return;
        }

        int shouldBe = Mathf.Clamp(Level, 0, MAX_WORM_LENGTH);
        int wormPartCount = wormParts.Count;
        // Keeps the part count, head included, at Level + 1, up to MAX_WORM_LENGTH + 1. This loop
        // only adds parts. Example: going from level 0 to 2 adds parts at i = 1 and i = 2.
        for (int i = wormPartCount; i <= shouldBe; i++) {
            var tailPart = Instantiate(tailPrefab);
            tailPart.gameObject.SetScale(0.01f);
            tailPart.worm = this;
            tailPart.wormPartRenderer.enabled = true;
            tailPart.PartId = wormParts.Count - 1;
            tailPart.name = "WormTail_" + tailPart.PartId;
            // Each new part follows the part before it and starts at that part's position, offset
            // slightly in z.
            tailPart.Target = wormParts[i - 1];
            tailPart.transform.position = tailPart.Target.transform.position;
            tailPart.transform.position += new Vector3(0, 0, 0.001f);
            tailPart.transform.SetParent(wormHolder);
            wormParts.Add(tailPart);
        }
    }

    /// <summary>
    /// Sets the target first; the correct flag and increment stored afterwards are read when the
    /// head reaches the item and when digestion ends.
    /// </summary>
    public void EatItem(BaseTrialObject target, bool correct, int deltaProgress) {
        EatingTarget = target;
        nextProgressCorrectAnim = correct;
        nextProgressIncrement = deltaProgress;
    }

    void Awake() {
        // The head is always element 0 of the list, which UpdateProgress relies on when linking
        // the first tail part.
        wormParts = new System.Collections.Generic.List<WormPart>(1 + MAX_WORM_LENGTH);
        wormParts.Add(head);
        faceRenderer = face.GetComponent<SpriteRenderer>();
        mainCam = Camera.main;
    }

    System.Collections.IEnumerator FinishedEating(float digestionTime, bool wasCorrect) {
        yield return new WaitForSeconds(digestionTime);

        // The increment is read when the wait ends, not when eating began, so a later EatItem call
        // can change it.
        if (wasCorrect) {
            Progress = Progress + nextProgressIncrement;
        }

        State = WormState.IDLE;
    }

    protected void UpdateWormMovement(float deltaTime) {
        if (!target) {
            // Maps the mouse to -1..1 on each axis, with y inverted, then limits the vector to
            // length 0.4. Example: the mouse at the middle of the right edge gives (1, 0), which
            // is scaled to (0.4, 0).
            float mouseX = Mathf.Clamp((GInput.mousePosition.x / Screen.width) * 2.0f - 1.0f, -1.0f, 1.0f);
            float mouseY = Mathf.Clamp((GInput.mousePosition.y / Screen.height) * -2.0f + 1.0f, -1.0f, 1.0f);

            float magSqr = mouseX * mouseX + mouseY * mouseY;
            float maxMag = 0.4f;
            if (magSqr > maxMag * maxMag) {
                float mag = Mathf.Sqrt(magSqr);
                mouseX = mouseX / mag * maxMag;
                mouseY = mouseY / mag * maxMag;
            }

            TargetLogicalPosition = new Vector3(mouseX, mouseY, TargetLogicalPosition.z);
        }

        // Different rates for x and y make the wobble trace a shifting loop rather than a fixed
        // circle.
        timerX += deltaTime * 2.0f;
        timerY += deltaTime * 1.2f;

        var targetLogicalX = TargetLogicalPosition.x + targetWobble * Mathf.Sin(timerX) * mainCam.aspect;
        var targetLogicalY = TargetLogicalPosition.y + targetWobble * Mathf.Cos(timerY);

        var currentLogicalX = gameObject.GetLogicalPositionX();
        var currentLogicalY = gameObject.GetLogicalPositionY();

        // The x difference is multiplied by the aspect ratio so that direction and distance are
        // measured in screen-proportional units; the position update divides it back out.
        float dirX = (targetLogicalX - currentLogicalX) * mainCam.aspect;
        float dirY = targetLogicalY - currentLogicalY;

        float dirMag = Mathf.Sqrt(dirX * dirX + dirY * dirY);

        if (dirMag > Mathf.Epsilon) {
            dirX /= dirMag;
            dirY /= dirMag;
        } else {
            dirX = dirY = 0;
        }

        // Acceleration grows with distance, so the head pulls harder when far away; speed is then
        // capped at 1.3 while eating and 0.35 otherwise.
        var targetAcceleration = trackingSpeed * dirMag;

        speedX += dirX * targetAcceleration * deltaTime;
        speedY += dirY * targetAcceleration * deltaTime;

        var speedMagSqr = speedX * speedX + speedY * speedY;
        var maxSpeed = State == WormState.EATING ? DEFAULT_EATING_SPEED : 0.35f;
        if (speedMagSqr > maxSpeed * maxSpeed) {
            var speedMag = Mathf.Sqrt(speedMagSqr);
            speedX = speedX / speedMag * maxSpeed;
            speedY = speedY / speedMag * maxSpeed;
        }

        currentLogicalX += (speedX / mainCam.aspect) * deltaTime;
        currentLogicalY += speedY * deltaTime;

        var previousPosition = transform.position;
        gameObject.SetLogicalPosition(currentLogicalX, currentLogicalY);

        head.TurnTowards(transform.position - previousPosition, head.turnSpeed * deltaTime);

        face.transform.rotation = head.fins.transform.rotation;
    }

    void FixedUpdate() {
        if (Paused) {
            return;
        }

        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep. While paused, movement
        // and the digestion timer both stop.
        UpdateWormMovement(Time.deltaTime);

        int wormPartCount = wormParts.Count;
        for (int i = 0; i < wormPartCount; i++) {
            WormPart part = wormParts[i];
            part.UpdatePart(Time.deltaTime, head, i, wormPartCount);
        }

        if (foodDigestTimer > 0) {
            // Digest food
            if (wormPartCount > 1) {
                float digestWaveLength = 0.25f;
                // A bulge travels from head to tail as wormDigestTime runs from 0 to 1. Each part
                // within 0.25 of the wave grows, less toward the tail, and the head's gain is
                // multiplied by 2.5. Example: with three parts at wave position 0.5, only the
                // middle part grows, by 0.0625 times the head's scale. At least two parts are
                // needed, since positions divide by count - 1.
                float wormDigestTime = 1 - foodDigestTimer / foodDigestLength;

                float scale = head.transform.localScale.x;
                for (int i = 0; i < wormPartCount; i++) {
                    float normalLoc = (float)i / (wormPartCount - 1);
                    float locDiff = Mathf.Abs(normalLoc - wormDigestTime);
                    if (locDiff > digestWaveLength) continue;

                    float scaleAdd = 0.5f * (digestWaveLength - locDiff) * (1 - normalLoc) * scale;
                    if (wormParts[i] == head) {
                        scaleAdd *= 2.5f;
                    }

                    var t = wormParts[i].transform;
                    var localScale = t.localScale;
                    t.localScale = new Vector3(localScale.x + scaleAdd, localScale.y + scaleAdd, localScale.z + scaleAdd);
                }
            }
            foodDigestTimer -= Time.deltaTime;
        } else if (State == WormState.EATING) {
            if (target == null) {
                State = WormState.EATEN;
                return;
            }

            // The hit radius is the head sprite's horizontal half-width. Within 1.2 radii the item
            // is eaten; within 6 radii tracking speed rises to 80 for the final approach.
            float distanceFromHead = Vector3.Distance(head.transform.position, target.transform.position);
            float radius = head.wormPartRenderer.bounds.extents.x;
            if (distanceFromHead <= radius * 1.2f) {
                State = WormState.EATEN;
                var component = target.GetComponentInChildren<MeshRenderer>();
                if (component != null) {
                    component.enabled = false;
                }

                target = null;

                // Progress is added only when the increment is positive; the wait uses the
                // digestion time that the EATEN transition just set.
                StartCoroutine(FinishedEating(foodDigestLength, nextProgressIncrement > 0));
            } else if (distanceFromHead <= radius * 6f) {
                trackingSpeed = 80;
            }
        }
    }
}
