/*
 * Runs a clickable satellite that crosses the upper screen once and explodes when clicked. Fly
 * tweens a wrapper object horizontally while the satellite's own transform bobs up and then down
 * inside it, so the two motions add. The Enabled setter switches visibility, clickability and the
 * strobe together, and disabling it also stops all three tweens. OnDisable routes through that
 * setter. Explode plays particles and sound, then raises ExplosionObservers once the longer of the
 * two has had time to finish.
 */
using Prime31.GoKitLite;
using QuateVia.game;
using QuateVia.sound;
using QuateVia.ingame.stargame;
using UnityEngine;

public class Sputnik : MonoBehaviour {
	private int horizontalFlyingTweenId = -1;
	private int verticalUpFlyingTweenId = -1;
	private int verticalDownFlyingTweenId = -1;
	
	private GameObject wrapper;
	
	public AudioClip explosionSound;
	
	private ParticleSystem explosionAnimation;
	
	private ParticleSystem strobeAnimation;

	private Renderer _renderer;
	
	private const float flyOverTime = 6.0f;
	private const float flyOverWaitTime = 2.0f;
	
	public event AnimationFinishedHandler ExplosionObservers;
	
	public bool IsExploding {
		get { return explosionAnimation != null ? explosionAnimation.isPlaying : false; }
	}
	public bool Enabled {
		get { return _renderer.enabled; }
		set { 
			gameObject.SetClickable(value);
			_renderer.enabled = value;
			strobeAnimation.gameObject.SetActive(value);
			if (!value && GoKitLite.HasInstance) {
				GoKitLite.instance.stopTween(verticalUpFlyingTweenId);
				GoKitLite.instance.stopTween(verticalDownFlyingTweenId);
				GoKitLite.instance.stopTween(horizontalFlyingTweenId);
			}
		}
	}

	private void OnDisable() {
		Enabled = false;
	}
	
	private void Awake() {
		
		_renderer = GetComponent<Renderer>();
		
		// The wrapper carries the horizontal tween so it does not compete with the vertical
		// local-position tweens on this transform.
		wrapper = gameObject.Wrap("Sputnik Animation Wrapper");
		strobeAnimation = transform.Find("Strobe Light").GetComponent<ParticleSystem>();
		explosionAnimation = transform.Find("Explosion Particle").GetComponent<ParticleSystem>();
		gameObject.AddEventListener<MouseClickedEvent>(HandleClickEvent);
		
		Enabled = false;
	}
	
	private void Explode() {
		Enabled = false;

		// Toggling the object off and on, then calling Stop and Clear, restarts the explosion from
		// nothing even if an earlier one is still running.
		explosionAnimation.gameObject.SetActive(false);
		explosionAnimation.gameObject.SetActive(true);

		explosionAnimation.Stop();
		explosionAnimation.Clear();
		explosionAnimation.Play();
		SoundEngine.Instance.Play(explosionSound);

		// Cancels a pending notice from an earlier click, so observers fire once, timed from the
		// latest explosion. For example, a 1.2 s sound and a 2 s lifetime give a 2 s wait.
		CancelInvoke("HandleExplosionFinishing");
		
		// I couldn't use the particle system prewarming, since every single particle would be on screen at the same time (so it would look like a standard sphere explosion)
		Invoke("HandleExplosionFinishing", Mathf.Max(explosionSound.length, explosionAnimation.main.startLifetime.constant));
	}
	
	private void HandleExplosionFinishing() {
		if (ExplosionObservers != null) {
			ExplosionObservers();
		}
	}
	
	public void StartFlyingOnce() {
		StartFlying(false);
	}
	
	public void StartFlying(bool loop) {
		// Ignored while already enabled, so repeated calls during a flight do not start a second
		// set of tweens.
		if (!Enabled) {
			Enabled = true;
			Fly();
		}
	}

	public void StartFlying() {
		StartFlying(true);
	}
	
	private void HandleClickEvent(MouseEvent e) {
		Explode();
	}
	
	private void Fly() {
		if (!Enabled) {
			return;
		}
		
		Camera camera = Camera.main;
		
		var bottomLeft = camera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, camera.nearClipPlane));
		var topRight = camera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, camera.nearClipPlane));
		
		var random = RandRange.RandFloat(0.75f, 0.9f);
		// Starts one renderer width beyond the left edge, at 75 to 90 percent of the screen
		// height. Ends one width beyond the right edge at the same height, so the satellite enters
		// and leaves fully off screen.
		var initialCoordinates = new Vector3(bottomLeft.x - _renderer.bounds.size.x, bottomLeft.y + (topRight.y - bottomLeft.y) * random, wrapper.transform.position.z);
		var finalCoordinates = new Vector3(topRight.x + _renderer.bounds.size.x, initialCoordinates.y, wrapper.transform.position.z);
		
		wrapper.transform.position = initialCoordinates;

		var horizontalFlying = GoKitLite.instance.positionTo(wrapper.transform, flyOverTime, finalCoordinates)
									.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		horizontalFlyingTweenId = horizontalFlying.getId();
		float verticalMovement = 1f;
		
		// Moves up over 3 s to local y 1, then down over 3 s to local y -1. Together these match
		// the 6 s horizontal flight.
		var verticalDirectionUp = GoKitLite.instance.localPositionTo(transform, flyOverTime/2f, new Vector3(0f, verticalMovement, 0f))
									.setEaseFunction(GoKitLiteEasing.Quadratic.EaseOut);
		verticalDirectionUp.setCompletionHandler(obj => {
			var verticalDirectionDown = GoKitLite.instance.localPositionTo(obj, flyOverTime/2f, new Vector3(0f, -verticalMovement, 0f))
											.setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
			verticalDownFlyingTweenId = verticalDirectionDown.getId();
			verticalDirectionDown.setCompletionHandler(tr => {
				// Runs OnDisable 0.1 s after the descent ends, which hides the satellite and stops
				// any remaining tween.
				Invoke("OnDisable", 0.1f);
			});
		});
		verticalUpFlyingTweenId = verticalDirectionUp.getId();
	}
}
