/*
 * Aims and fires a cannon built from a carriage, a tube and two wheels. Aiming runs as a coroutine
 * that tweens the tube pitch, the carriage yaw and the wheel spins through the shared GoKitLite
 * instance while drag particles play. Firing runs as a second coroutine that waits out any aim,
 * aims at the target and yanks the rope. After a short delay it either plays failure effects or
 * launches a projectile through the child Shooter. The two coroutine handles double as busy flags,
 * so overlapping AimAt or FireAt calls are refused with a warning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.GoKitLite;
using QuateVia.sound;
using QuateVia;

/// <summary>
/// Cannon has a set of components (carriage, wheels and tube) and a set of methods for aiming and firing
/// </summary>
public class Cannon : MonoBehaviour
{

	private const string tubeAngleTweenName = "tube_angle_rotation";

	private const string carriageAngleTweenName = "carriage_angle_rotation";

    public AudioClip firingSound;
    public GameObject cannonCarriage;
    public GameObject cannonTube;
    public GameObject wheelRight;
    public GameObject wheelLeft;
    public CannonFiringRope rope;
    public ParticleSystem firingFailParticleEffect;
    public AudioClip firingFailAudioClip;
    
    private ParticleSystem dragEffectTail;
    private ParticleSystem dragEffectRightWheel;
    private ParticleSystem dragEffectLeftWheel;
    private ParticleSystem dragDustCloud;

    private GameObject carriage;

    private Shooter shooter;

    private Coroutine firingRoutine;
    private Coroutine aimingRoutine;

    public bool manualAiming = true;

    public float ShootingVelocity { get { return shooter.shootingVelocity; } set { shooter.shootingVelocity = value; } }

    /// <summary>
    /// Each handle is set when its coroutine starts and cleared at that coroutine's end, so these
    /// flags stay true for the whole routine.
    /// </summary>
    public bool IsStillFiring { get { return firingRoutine != null; } }
    public bool IsStillAiming { get { return aimingRoutine != null; } }

    /// <summary>
    /// In degrees
    /// </summary>
    private float _verticalAimingAngle;
    /// <summary>
    /// The setter writes the negated angle into the tube's x Euler angle, because a positive x
    /// rotation in Unity tilts the forward axis downwards. Values within Mathf.Epsilon of the
    /// stored angle are ignored, so the tween driving this property causes no redundant transform
    /// writes.
    /// </summary>
    public float VerticalAimingAngle
    {
        get { return _verticalAimingAngle; }
        set
        {
            if (Mathf.Abs(_verticalAimingAngle - value) < Mathf.Epsilon)
                return;

            _verticalAimingAngle = value;

            var eulerAngles = cannonTube.transform.eulerAngles;
            eulerAngles.x = -value;
            cannonTube.transform.eulerAngles = eulerAngles;
        }
    }

    /// <summary>
    /// Fills any reference left empty in the inspector by looking up children by name. The dust
    /// cloud is found under the tail drag effect, so the tail must be resolved first. The carriage
    /// field holds the result of wrapping this object, and aiming rotates that object about y.
    /// </summary>
    private void Awake()
    {
        if (cannonCarriage == null)
        {
            cannonCarriage = transform.Find("Carriage").gameObject;
        }

        if (cannonTube == null)
        {
            cannonTube = cannonCarriage.transform.Find("Cannon Tube").gameObject;
        }

        if (wheelRight == null)
        {
            wheelRight = transform.Find("Right Wheel").gameObject;
        }

        if (wheelLeft == null)
        {
            wheelLeft = transform.Find("Left Wheel").gameObject;
        }

        if (dragEffectTail == null)
        {
            dragEffectTail = transform.Find("Drag Effect Tail").GetComponent<ParticleSystem>();
        }

        if (dragEffectRightWheel == null)
        {
            dragEffectRightWheel = transform.Find("Drag Effect Right Wheel").GetComponent<ParticleSystem>();
        }

        if (dragEffectLeftWheel == null)
        {
            dragEffectLeftWheel = transform.Find("Drag Effect Left Wheel").GetComponent<ParticleSystem>();
        }

        if (dragDustCloud == null)
        {
            dragDustCloud = dragEffectTail.transform.Find("Drag Dust Cloud").GetComponent<ParticleSystem>();
        }
        

        shooter = GetComponentInChildren<Shooter>();
        
        carriage = gameObject.Wrap(name + " Wrapper");
        wheelLeft.Wrap();
        wheelRight.Wrap();
    }

    private IEnumerator InternalAimAt(Vector3 targetPosition)
    {
        yield return StartCoroutine(AimTowards(targetPosition));
        aimingRoutine = null;
    }

    /// <summary>
    /// Stop all running tweens
    /// </summary>
    private void OnDestroy()
    {
        // Stops every tween on the shared GoKitLite instance, not only this cannon's. This is
        // skipped once Game.Exited is set or when no instance exists.
        if (!Game.Exited && GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopAllTweens(false);
        }
    }

    private IEnumerator AimTowards(Vector3 targetPosition, float rotationDuration = 0.5f)
	{
        Vector3 direction = Vector3.Normalize(targetPosition - cannonTube.transform.position);
        // The elevation is solved from an estimated muzzle point rather than from the tube pivot.
        // That point is the length of the shooter's relative shooting point, scaled by its lossy z
        // scale and laid along the aim direction.
        Vector3 shootingPosition = direction * shooter.relativeShootingPoint.magnitude * shooter.transform.lossyScale.z + cannonTube.transform.position;
        
        // In radians!
        float verticalAimingAngle = Shooter.ShootingAngle(shootingPosition, targetPosition, shooter.shootingVelocity, shooter.directFire);
        // Yaw is the angle between the direction and its copy with x removed, signed by x. A
        // normalised direction of (1, 0, 1) gives 45 degrees, and (-1, 0, 1) gives -45.
        float horizontalAimingAngle = Vector3.Angle(direction, new Vector3(0, direction.y, direction.z)) * (direction.x <= 0 ? -1 : 1);

        // A bit of a hack.
		var horizontalAimingAngleClamped = Mathf.Clamp(horizontalAimingAngle, -90, 90);

		// A non-finite angle leaves the tube pitch unchanged while the carriage and wheels still
		// turn. This includes NaN, since both comparisons fail for it.
		if (verticalAimingAngle < float.PositiveInfinity && verticalAimingAngle > float.NegativeInfinity) {
			GoKitLite
				.instance
				.propertyTween(new FloatTweenProperty(this, nameof(VerticalAimingAngle), verticalAimingAngle * Mathf.Rad2Deg, false), rotationDuration)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		}

		var tweenCarriage = GoKitLite
		.instance
		.localRotationTo(carriage.transform, rotationDuration, new Vector3(0, horizontalAimingAngleClamped, 0), false)
		.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();

		// The wheels turn about x by the same number of degrees as the yaw, the left wheel
		// positive and the right negative.
		var tweenWheelLeft = GoKitLite
		.instance
		.localRotationTo(wheelLeft.transform, rotationDuration, new Vector3(horizontalAimingAngleClamped, 0, 0), false)
		.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();

		var tweenWheelRight = GoKitLite
		.instance
		.localRotationTo(wheelRight.transform, rotationDuration, new Vector3(-horizontalAimingAngleClamped, 0, 0), false)
		.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();

        // Play cannon drag effect, tween will take some time
        dragEffectTail.Play();
        dragEffectRightWheel.Play();
        dragEffectLeftWheel.Play();

        // Wait for aiming to finish
        while (GoKitLite.instance.isTweenActive(tweenCarriage) || GoKitLite.instance.isTweenActive(tweenWheelLeft) || GoKitLite.instance.isTweenActive(tweenWheelRight))
        {
            yield return null;
        }

        // Disable drag effect
        dragEffectTail.Stop();
        dragEffectRightWheel.Stop();
        dragEffectLeftWheel.Stop();
    }

    public void AimAt(Vector3 targetPosition)
    {
        if (IsStillAiming)
            Debug.LogWarning("The cannon is still aiming.");
        else
            aimingRoutine = StartCoroutine(InternalAimAt(targetPosition));
    }

    public void FireAt(Shooter.ShootingArea target, HotAirBalloon balloon, bool fail = false)
    {
        if (IsStillFiring)
            Debug.LogWarning("The cannon is still firing.");
        else
            firingRoutine = StartCoroutine(InternalAimAndFire(target, balloon, fail));
    }

    public void FireAt(Vector3 targetPosition, HotAirBalloon balloon)
    {
        // Wraps the point in a ShootingArea with both remaining arguments zero, and fires without
        // the fail option.
        var target = new Shooter.ShootingArea(targetPosition, 0, 0);
        FireAt(target, balloon);
    }

    /// <summary>
    /// Will first
    ///     1) wait until the cannon is not aiming
    ///     2) turn to face the target position
    ///     3) wait until the cannon is finished turning
    /// And then
    ///     1) animates the cannon side recoil
    ///     2) activates the particle effect
    ///     3) triggers an audio clip through the SoundEngine singleton
    ///     4) calls its Shooter component to launch a UnityEngine.Object projectile
    /// </summary>
    private IEnumerator InternalAimAndFire(Shooter.ShootingArea target, HotAirBalloon balloon, bool fail)
    {
        // Waits for any aim already in progress so that the AimAt call below is not refused, then
        // waits again for this aim to finish.
        while (IsStillAiming)
        {
            yield return null;
        }

        AimAt(target.Center);

        while (IsStillAiming)
        {
            yield return null;
        }

        rope.Yank();

        yield return new WaitForSeconds(0.25f);

        // A failed shot plays sound and particles only, so no projectile is launched and the
        // balloon is never notified.
        if (fail)
        {
            SoundEngine.Instance.Play(firingFailAudioClip, 1f, 1f);
            firingFailParticleEffect.Play();
        }

        else
        {
            GetComponent<Animation>().Play("Firing Cannon");
            cannonTube.transform.Find("Smoke Ring Effect").GetComponent<ParticleSystem>().Play();
            cannonTube.transform.Find("Fire Effect").GetComponent<ParticleSystem>().Play();
            transform.Find("Dust Puff Effect").GetComponent<ParticleSystem>().Play();

            // Set the dust cloud particle lifetime
            var main = dragDustCloud.main;
            main.startLifetime = 2;

            dragEffectTail.Emit(4);

            SoundEngine.Instance.Play(firingSound, 1f, 1f);

            var projectile = shooter.Shoot(target);
            if (balloon != null)
            {
                // Assignment replaces any listener the projectile already had, so the balloon is
                // told of a hit when the flight finishes.
                projectile.GetComponent<BaseProjectile>().ProjectileFlightFinishedListener = () => balloon.HandleCannonBallHit();
            }

            // The projectile is destroyed three seconds after launch, whether or not its flight
            // has ended.
            Destroy(projectile.gameObject, 3);
        }
        // Clearing the handle here lets the next FireAt start. It is reached on both the fail and
        // the success paths.
        firingRoutine = null;
    }
}
