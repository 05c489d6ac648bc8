/*
 * Abstract base for full-screen banner popups that animate in and out with GoKitLite tweens. Open
 * can delay the banner through the EventScheduler. OpenBanner blocks input to other UI, stops
 * avatar navigation, plays particles and a fanfare, and runs three tweens of tweenDuration at the
 * same time: the content pivot slides, the scale grows and the alpha fades in. Close reverses
 * these tweens and deactivates the object when the pivot tween completes. The escape key closes
 * the popup only after the opening slide has finished.
 */
using QuateVia.sound;
using QuateVia.ui;
using Prime31.GoKitLite;
using UnityEngine;


namespace QuateVia.adventuremap {
	public abstract class AnimatedBannerPopup : MonoBehaviour {
		[SerializeField]
		private AudioClip fanfareSound;

		[SerializeField]
		private ParticleSystem particles;

		[SerializeField]
		private GameObject contents;

		[SerializeField]
		private float tweenDuration = 1f;

		/// <summary>
		/// Vertical pivot used for the hidden state. Moving the pivot shifts the contents relative
		/// to their anchor.
		/// </summary>
		private const float hiddenPivot = 0.75f;
		
		/// <summary>
		/// The pivot set in the editor, captured in Awake as the shown pivot. It must be read
		/// before OpenBanner overwrites it.
		/// </summary>
		private Vector2 contentPivot;

		/// <summary>
		/// A tween id of 0 means no tween is running. StopTweens uses this to cancel only active
		/// tweens.
		/// </summary>
		private int animTweenID = 0;
		private int fadeTweenID = 0;
		private int scaleTweenID = 0;

		protected bool canClose;

		protected virtual void Awake() {
			contentPivot = contents.GetComponent<RectTransform>().pivot;

			GInput.OnEscapePressedEvent += OnEscapePressed;
		}

		/// <summary>
		/// Returns true only when it actually closed the popup.
		/// </summary>
		bool OnEscapePressed() {
			if (canClose) {
				Close();
				return true;
			}
			
			return false;
		}

		protected virtual void OnDestroy() {
			StopTweens();
			
			// Unsubscribes so a destroyed popup is no longer called by the escape event.
			GInput.OnEscapePressedEvent -= OnEscapePressed;
		}

		void StopTweens() {
			if (GoKitLite.HasInstance) {
				if (animTweenID > 0) {
					GoKitLite.instance.stopTween(animTweenID, false);
					animTweenID = 0;
				}

				if (fadeTweenID > 0) {
					GoKitLite.instance.stopTween(fadeTweenID, false);
					fadeTweenID = 0;
				}

				if (scaleTweenID > 0) {
					GoKitLite.instance.stopTween(scaleTweenID, false);
					scaleTweenID = 0;
				}
			}
		}

		public void Open(float bannerDelay) {
			if (bannerDelay > 0f) {
				EventScheduler.Instance.ScheduleEvent(OpenBanner, bannerDelay);
			} else {
				OpenBanner();
			}
		}

		protected virtual void OpenBanner() {				
			canClose = false;
			
			gameObject.SetActive(true);

			GetComponent<EmptyBlockingGraphic>().raycastTarget = true;

			if (particles != null) {
				ParticleSystem.MainModule mainModule = particles.main;
				mainModule.simulationSpeed = 1f;
				particles.Play();
			}

			GUIHandler.DisabledUIObjects = true;

			if (AvatarNavigator.HasInstance) {
				AvatarNavigator.Instance.StopNavigating();
			}

			// Cancels any closing tweens that are still running, so reopening does not fight with
			// them or deactivate the popup partway.
			StopTweens();

			RectTransform rt = contents.GetComponent<RectTransform>();

			rt.pivot = new Vector2(contentPivot.x, hiddenPivot);

			Vector2TweenProperty tween = new Vector2TweenProperty(rt, "pivot", contentPivot);
			GoKitLite.Tween t = GoKitLite.instance.propertyTween(tween, tweenDuration)
				.setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);

			animTweenID = t.getId();

			// Closing is enabled only when the pivot slide completes, not when the scale or fade
			// tweens complete.
			t.setCompletionHandler(tr => { this.canClose = true; });

			rt.localScale = Vector3.one;
			
			scaleTweenID = GoKitLite.instance.scaleFrom(rt, tweenDuration, new Vector3(0.1f, 0.1f, 0.1f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();

			CanvasGroup group = GetComponent<CanvasGroup>();
			group.interactable = true;
			group.alpha = 0;

			FloatTweenProperty tween2 = new FloatTweenProperty(group, "alpha", 1f);
			fadeTweenID = GoKitLite.instance.propertyTween(tween2, tweenDuration)
				.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

			if (fanfareSound != null) {
				SoundEngine.Instance.Play(fanfareSound, 1f);
			}
		}


		public virtual void Close() {
			// Clearing canClose first stops a repeated escape from starting Close again while it
			// is already running.
			canClose = false;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = false;

			StopTweens();

			if (particles != null) {
				particles.Stop();
				ParticleSystem.MainModule mainModule = particles.main;
				// Stopped particles finish at double speed so they clear within the closing
				// animation.
				mainModule.simulationSpeed = 2f;
			}

			RectTransform rt = contents.GetComponent<RectTransform>();

			Vector2TweenProperty tween = new Vector2TweenProperty(rt, "pivot", new Vector2(contentPivot.x, hiddenPivot));
			GoKitLite.Tween t = GoKitLite.instance.propertyTween(tween, tweenDuration);

			animTweenID = t.getId();

			// The object is deactivated only when the pivot tween completes. If StopTweens cancels
			// that tween, the object stays active.
			t.setCompletionHandler(tr => this.gameObject.SetActive(false));

			GUIHandler.DisabledUIObjects = false;

			scaleTweenID = GoKitLite.instance.scaleTo(rt, tweenDuration, new Vector3(0.5f, 0.5f, 0.5f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseIn).getId();

			CanvasGroup group = GetComponent<CanvasGroup>();
			group.interactable = false;

			FloatTweenProperty tween2 = new FloatTweenProperty(group, "alpha", 0);
			fadeTweenID = GoKitLite.instance.propertyTween(tween2, tweenDuration)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
		}
	}
}
