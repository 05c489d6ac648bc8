/// <summary>
/// Keeps the five most recently spawned arrows in a static ring buffer, puts every arrow under one
/// shared "Arrows" object, and plays the bow sound when an arrow spawns. While the arrow flies, it
/// is turned each frame to point opposite to its movement. When the flight finishes, it stops the
/// flame effect, plays the hit sound and plays the wiggle animation.
/// </summary>
public class Arrow : BaseProjectile {
	private const int arrowPoolCount = 5;
	private static int arrowPoolIndex = 0;

	public UnityEngine.AudioClip bowFireSound;
	public UnityEngine.AudioClip arrowHitSound;

	private const string WIGGLE_ANIMATION_NAME = "Arrow Wiggle";

	private static Arrow[] arrowPool = null;

	private UnityEngine.Vector3 lastPosition;
	public UnityEngine.ParticleSystem flamingEffect = default(UnityEngine.ParticleSystem);

	private void Awake() {
		// When no effect is assigned in the inspector, the child named "Fire Effect" is used.
		if (flamingEffect == null) {
			flamingEffect = transform.Find("Fire Effect").GetComponent<UnityEngine.ParticleSystem>();
		}

		if (arrowPool == null) {
			arrowPool = new Arrow[arrowPoolCount];
		}

		// Add all arrows to a single parent
		UnityEngine.GameObject arrowsParent = UnityEngine.GameObject.Find("Arrows");
		if (arrowsParent == null) {
			arrowsParent = new UnityEngine.GameObject("Arrows");
		}
		transform.parent = arrowsParent.transform;

		// Once the buffer wraps, this slot holds the arrow spawned five arrows earlier. For
		// example, the sixth arrow lands in slot 0 and schedules the first arrow's removal.
		if (arrowPool [arrowPoolIndex] != null) {
			// Shortly after maximum arrow lifespan, destroy the oldest arrow first
			UnityEngine.Object.Destroy (arrowPool [arrowPoolIndex].gameObject, 5.0f);
		}

		arrowPool [arrowPoolIndex] = this;
		arrowPoolIndex = (arrowPoolIndex + 1) % arrowPoolCount;

		QuateVia.sound.SoundEngine.Instance.Play(bowFireSound, 1.0f, 1.0f);
	}

	public override void ShootProjectile(UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, float flightDuration, UnityEngine.AnimationCurve trajectory, float trajectoryHeightMul, bool adjustForElevation) {
		base.ShootProjectile (startPos, endPos, flightDuration, trajectory, trajectoryHeightMul, adjustForElevation);
		// Sets the previous position to the launch point, so the first Update measures movement
		// from there and not from a stale value.
		lastPosition = startPos;
	}

	private void HandleArrowHit() {
		flamingEffect.Stop ();
		QuateVia.sound.SoundEngine.Instance.Play(arrowHitSound, 1.0f, 1.0f);
		GetComponent<UnityEngine.Animation>().Play(WIGGLE_ANIMATION_NAME); 
	}

	protected override void Update() {
		base.Update ();

		if (IsFlying) {
			// The heading is the movement since the last frame. Forward is set to its negative, so
			// the model's back points along the path. A zero movement is skipped because
			// normalizing it gives no direction.
			var direction = transform.position - lastPosition;			
			if (direction.magnitude > 0f) {
				transform.forward = -direction.normalized;
			}
			lastPosition = transform.position;
		}
	}

	protected override void FlightFinished() {
		base.FlightFinished ();
		HandleArrowHit ();
	}
}
