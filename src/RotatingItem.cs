/*
 * Turns a plate between hidden (90° on X) and visible (0°) with a GoKitLite tween at 180 degrees
 * per second. The current state is read from the transform's Euler angles. One completion handler
 * is held at a time; the tween's completion listener calls it once and then clears it, so a
 * handler must be subscribed before each Rotate. ResetRotation snaps the plate back to hidden and
 * clears both the hit flag and the handler.
 */
using System;
using Prime31.GoKitLite;
using UnityEngine;

public class RotatingItem : MonoBehaviour {
    
    public enum RotationPosition {
        HIDDEN,
        VISIBLE,
        ROTATING
    }

    public delegate void RotatingObjectHandler(ShootingTrialObject trialObject);

    public delegate void RotationChangedHandler(RotatingItem target, RotationPosition from, RotationPosition to);

    private static readonly Vector3 hiddenRotation = new Vector3(90, 0, 0);
    private static readonly Vector3 visibleRotation = new Vector3(0, 0, 0);
    private static readonly float rotationSpeed = 180;

    public GameObject plate;
    [SerializeField] private ParticleSystem sparklesEffect;
    [HideInInspector, SerializeField] private bool isHit;
    public ShootingTrialObject trialObject;

    /// <summary>
    /// −1 marks "no tween started". The ids are passed to stopTween in StopRotating.
    /// </summary>
    private int rotationTweenId = -1;
    private int facingTweenId = -1;
    private RotatingObjectHandler _rotationDoneEvent;
    private Action<Transform> animListener;

    public bool IsHit {
        get { return isHit; }
    }

    /// <summary>
    /// Holds at most one handler. A value is stored only when none is pending; remove detaches it.
    /// </summary>
    public event RotatingObjectHandler rotationDoneEvent {
        add {
            if (_rotationDoneEvent == null) {
                _rotationDoneEvent -= value;
                _rotationDoneEvent += value;
            }
        }
        remove { _rotationDoneEvent -= value; }
    }

    /// <summary>
    /// Compares world Euler angles against both poses with a tolerance of 0.0001 on squared
    /// distance. Any other angle, including a stopped half-turn, reads as ROTATING.
    /// </summary>
    public RotationPosition CurrentRotation {
        get {
            if (Vector3.SqrMagnitude (transform.eulerAngles - visibleRotation) <= 0.0001f)
                return RotationPosition.VISIBLE;
            else if (Vector3.SqrMagnitude (transform.eulerAngles - hiddenRotation) <= 0.0001f)
                return RotationPosition.HIDDEN;
            else 
                return RotationPosition.ROTATING;
        }
    }

    public bool IsRotating {
        get {
            return CurrentRotation == RotationPosition.ROTATING;
        }
    }
	
    // Use this for initialization
    void Awake() {
        // Built once and reused as every rotation tween's completion listener. It reports this
        // item's trialObject and then drops the handler.
        animListener = delegate(Transform trans) {
            if (_rotationDoneEvent != null)
                _rotationDoneEvent (trialObject);

            _rotationDoneEvent = null;
        };
        // Every plate starts hidden, flat, unhit and without a handler.
        ResetRotation ();
    }

    public void ResetRotation() {
        StopRotating();

        transform.localRotation = Quaternion.Euler (hiddenRotation);
        plate.transform.localRotation = Quaternion.identity;
        isHit = false;
        _rotationDoneEvent = null;
    }

    void OnDestroy() {
        // Check if GoKit was destroyed first. GoKit might have already
        // destroyed the instance and calling StopRotating() will create
        // a new instance
        StopRotating ();
    }

    public void PlayEffects() {
        sparklesEffect.Play();
    }

    public void Rotate(RotationPosition position) {
        // If the plate is already in the requested pose, the pending handler is called
        // synchronously and no tween starts.
        if (CurrentRotation == position) {
            if (_rotationDoneEvent != null) _rotationDoneEvent (trialObject);
            return;
        }

        // The plate's Rigidbody is made kinematic so physics cannot move it during the turn. A
        // tilted plate is eased flat over 0.5 seconds.
        plate.GetComponent<Rigidbody>().isKinematic = true;
        if (plate.transform.localEulerAngles.sqrMagnitude > 0.0001f) {
            Prime31.GoKitLite.GoKitLite.Tween tween = GoKitLite.instance.localRotationTo(plate.transform, 0.5f, Vector3.zero).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            
            facingTweenId = tween.getId();
        }

        StopRotating ();

        Vector3 target;
        switch (position) {

        case RotationPosition.HIDDEN:
            target = hiddenRotation;
            break;

        case RotationPosition.VISIBLE:
            target = visibleRotation;
            break;

        // not supported, return
        default:
            Debug.LogWarning("Tried to start a plate rotating to an invalid state: " + CurrentRotation);
            return;
        }

        Vector3 dif = transform.eulerAngles - target;
        float maxAngle = Mathf.Max(Mathf.Abs(dif.x), Mathf.Max(Mathf.Abs(dif.y), Mathf.Abs(dif.z)));
        // The duration scales with the largest single-axis difference. For example, turning from
        // hidden (90, 0, 0) to visible gives 90 / 180 = 0.5 seconds.
        float duration = maxAngle / rotationSpeed;

        Prime31.GoKitLite.GoKitLite.Tween t = GoKitLite.instance.rotationTo(transform, duration, target).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
        t.setCompletionHandler (animListener);

        rotationTweenId = t.getId();
    }

    public void StopRotating() {
        StopAllCoroutines ();
        // The HasInstance check avoids creating a new GoKitLite instance during teardown.
        if (GoKitLite.HasInstance) {
            GoKitLite.instance.stopTween (rotationTweenId);
            GoKitLite.instance.stopTween (facingTweenId);
        }
    }
}
