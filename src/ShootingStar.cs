/*
 * Drives a star's flight and its particle effects. ShootingStar tweens itself from a random screen
 * edge to targetPosition, then plays the burst and twinkle effects, and Explode plays the
 * explosion effect. Each effect is a ParticleAnimationMonitor that schedules its own finish
 * through EventScheduler and reports back to ShootingStar. ShootingStar then recomputes
 * IsAnimating and raises its burst or explosion event. Awake must run before Shoot or Explode,
 * since it wires up the three child effects.
 */
using Prime31.GoKitLite;
using UnityEngine;

public class ParticleAnimationMonitor : MonoBehaviour {
	public delegate void AnimationFinishedHandler(ParticleAnimationMonitor star);
	
	private bool playing = false;
	
	public bool IsPlaying {
		get { return playing; }
	}
	
	private ParticleSystem particles;
	
	private void Awake() {
		particles = GetComponent<ParticleSystem>();
	}
	
	public event AnimationFinishedHandler AnimationFinishedObservers;
	
	/// <summary>
	/// Kept so OnDestroy can cancel the pending finish. Each MonitoredPlay call replaces it.
	/// </summary>
	private EventScheduler.ScheduledEvent finishEvent;
	
	private void OnDestroy() {
		if (EventScheduler.HasInstance) {
			EventScheduler.Instance.RemoveScheduledEvent(finishEvent);
		}
	}
	
	public void MonitoredPlay() {
		if (particles != null) {
			playing = true;
			particles.Play();
			// The finish is timed by the constant start lifetime. For example, a 1.5 s lifetime
			// raises AnimationFinishedObservers 1.5 s after Play.
			float playTime = particles.main.startLifetime.constant;
			finishEvent = EventScheduler.Instance.ScheduleEvent(HandleAnimationFinishing, playTime);
		}
	}
	
	private void HandleAnimationFinishing() {
		playing = false;
		if (AnimationFinishedObservers != null) {
			AnimationFinishedObservers(this);
		}
	}
}

public class ShootingStar : MonoBehaviour {
	public Vector3 targetPosition;
	private ParticleAnimationMonitor burstEffect;
	private ParticleAnimationMonitor twinkleEffect;
	private ParticleAnimationMonitor explosionEffect;
	
	public delegate void StarAnimationFinishedHandler(ShootingStar star);
	
	public event StarAnimationFinishedHandler BurstAnimationFinishedObservers;
	public event StarAnimationFinishedHandler ExplosionAnimationFinishedObservers;
	public event StarAnimationFinishedHandler FlyingAnimationFinishedObservers;
	
	/// <summary>
	/// Looks up three children by exact name. All three report to the same handler, which tells
	/// them apart by reference.
	/// </summary>
	private void Awake() {
		burstEffect = transform.Find("Star Burst").GetComponent<ParticleAnimationMonitor>();
		burstEffect.AnimationFinishedObservers += HandleAnimationFinishing;
		
		twinkleEffect = transform.Find("Star Twinkle").GetComponent<ParticleAnimationMonitor>();
		twinkleEffect.AnimationFinishedObservers += HandleAnimationFinishing;

		explosionEffect = transform.Find("Star Explosion").GetComponent<ParticleAnimationMonitor>();
		explosionEffect.AnimationFinishedObservers += HandleAnimationFinishing;
	}

	private Vector3 direction;

	public void Shoot(Vector3 targetPosition) {
		this.targetPosition = targetPosition;
		Shoot();
	}
	
	public void Shoot() {
		Camera camera = Camera.main;
		
		Vector3 position = Vector3.zero;
		// A value of 0, 1 or 2 picks the left, top or right edge in viewport space. Any other
		// value keeps the viewport origin. The coordinate is drawn from 0.5 to 1 for the sides and
		// from 0 to 1 for the top.
		int randomPosition = RandRange.RandInt(0, 3);
		
		float randomCoordinate = RandRange.RandFloat(randomPosition == 1 ? 0f : 0.5f, 1f);
		
		switch (randomPosition) {
			// Side heights are clamped to at least targetPosition.y + 0.1 and at most 1. For
			// example, a draw of 0.6 with a target y of 0.8 becomes 0.9.
			case 0: position = new Vector3(0f, Mathf.Clamp(randomCoordinate, targetPosition.y+0.1f, 1f), camera.nearClipPlane); break; // Left side
			case 1: position = new Vector3(randomCoordinate, 1f, camera.nearClipPlane); break; // Top part
			case 2: position = new Vector3(1f, Mathf.Clamp(randomCoordinate, targetPosition.y+0.1f, 1f), camera.nearClipPlane); break; // Right side
			default: break;
		}
		
		Vector3 worldPosition = camera.ViewportToWorldPoint(position);
		// Depth is replaced by the target's z, so the flight stays in one plane and direction has
		// no z part.
		worldPosition.z = targetPosition.z;
		transform.position = worldPosition;

		direction = (targetPosition - worldPosition).normalized;
		
		
		var trail = GetComponent<TrailRenderer>();
		// Drops the trail from the previous flight so it does not streak from the old spot.
		trail.Clear();
		var tween = GoKitLite.instance.positionTo(transform, 0.5f, targetPosition)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		// The 0.5 s linear flight ends in Burst. Burst raises FlyingAnimationFinishedObservers
		// before it plays any effect.
		tween.setCompletionHandler(tr => {
			Burst();
		});
        playing = true;
	}
	
	private void Burst() {
		if (FlyingAnimationFinishedObservers != null) {
			FlyingAnimationFinishedObservers(this);
		}
		
		if (burstEffect == null) {
			return;
		}
		
		burstEffect.transform.forward = direction;
		
		burstEffect.MonitoredPlay();
		twinkleEffect.MonitoredPlay();
		playing = true;

	}
	
	private bool playing = true;
	
	public bool IsAnimating {
		get { return playing; }
	}
	public void Explode() {
		var halo = gameObject.GetComponent("Halo");
		if (halo != null && halo is Behaviour) {
			(halo as Behaviour).enabled = false;
		}
		var meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (meshRenderer != null) {
			meshRenderer.enabled = false;
		}
		
		if (explosionEffect != null) {
			explosionEffect.MonitoredPlay();
		}
		
        playing = true;
	}
	
	private void HandleAnimationFinishing(ParticleAnimationMonitor effect) {
		// Twinkle is not counted here. IsAnimating turns false once burst and explosion have both
		// finished, even while twinkle plays. A finishing twinkle only refreshes this flag and
		// raises no event.
		playing = explosionEffect.IsPlaying || burstEffect.IsPlaying;
		
		if (effect == explosionEffect) {
			if (ExplosionAnimationFinishedObservers != null) {
				ExplosionAnimationFinishedObservers(this);
			}
		} else if (effect == burstEffect) {
			if (BurstAnimationFinishedObservers != null) {
				BurstAnimationFinishedObservers(this);
			}
		}
	}
}
