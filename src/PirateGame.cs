using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia;
using QuateVia.ingame;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.game;
using Prime31.GoKitLite;

public class PirateGame : BaseTrialGame {
	[Header("PirateGame")]
	
	public Cannon cannon;
	public CannonFiringRope rope;
	public Transform avatar;
	public HotAirBalloon pirateCaptain;
	internal HotAirBalloon lastSelectedTrialTarget;
	
	[Header("Sounds")]
	public AudioClip[] tauntSounds;
	
	public AudioClip[] disappointmentSounds;
	
	public AudioClip gaspSound;
	
	public AudioClip laughSound;
	
	public AudioClip accordionSound;
	
	public AudioClip explosionSound;
	
	public AudioClip fuseBurningSound;
	
	public AudioClip balloonExplosionSound;
	
	bool proceedWithIntro;
	
	static readonly int AVATAR_LOSE_TRIGGER_ID = Animator.StringToHash("Lose");
	static readonly int AVATAR_FACE_TARGETS_FLAG_ID = Animator.StringToHash("Face Targets");
	static readonly int AVATAR_WINNING_STATE_ID = Animator.StringToHash("Base Layer.Winning");
	static readonly int AVATAR_LOSING_STATE_ID = Animator.StringToHash("Base Layer.Losing");
	
	public Color ParticleTintColor { get; private set; }
	
	public override GameLevel GetLevelForTesting() {
		GameLevel level = new GameLevel("PirateGame");
		level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
		level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
		
		// Accommodate for one target balloon.
		level.settings.adaptationSettings.AddAdaptationParam(
			PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
		level.settings.adaptationSettings.minItems = 2;
		
		level.adaptationSettings.itemCountMultiplier = 1;
		level.adaptationSettings.trialCount = 6;
		ApplyFeedbackTestSettings(level);
		
		Debug.Log("Using adaptation: " + level.settings.adaptationSettings.adaptation);
		return level;
	}
	
	protected override void Awake() {
		base.Awake();
		
		// Stays white until LightmapManager first reports a change of lighting.
		ParticleTintColor = Color.white;
		
		LightmapManager.OnLightingChanged += delegate(LightmapManager lm) {
			ParticleTintColor = lm.globalTint;
		};
	}
	
	protected override void Start () {
		base.Start ();
		(trialItemFactory as PirateGameItemFactory).maxBalloonLimit = currentLevel.settings.moduleSettings.maxItemsOnScreen;
		PirateGameItemBehaviour itemBeh = itemBehaviour as PirateGameItemBehaviour;
		itemBeh.BalloonClickedListeners += HandleBalloonClicked;
		StartCoroutine(PlayIntro());
	}
	
	void HandleBalloonClicked (HotAirBalloon balloon, bool wasCorrect)
	{
		// Kept so that a losing ending can let this balloon shoot at the player.
		lastSelectedTrialTarget = balloon;
		StartCoroutine(HandleTrialSelectionCinematics(balloon, wasCorrect));
	}

	protected override void BackgroundSceneLoaded() {
		proceedWithIntro = true;
	}

	public IEnumerator PlayIntro() {
		// Move the camera
		var camTr = Camera.main.transform;
		var tween = GoKitLite.instance.positionFrom(camTr,
				3.0f, camTr.position + new Vector3(0, 5, 5))
				.setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);
		// positionFrom moves the camera from 5 up and 5 back to where it stands now, over 3
		// seconds. It stays paused until the background scene has loaded.
		GoKitLite.instance.setTweenPauseState(tween.getId(), true);
		while (!proceedWithIntro) {
			yield return null;
		}
		GoKitLite.instance.setTweenPauseState(tween.getId(), false);
		
		// Play the opening sound
		SoundEngine.Instance.Play(accordionSound, 1f, 1f);
		// The instructions wait for the whole accordion clip.
		yield return new WaitForSeconds(accordionSound.length);

		// A 200 millisecond delay before playing the level instructions so that the sound effects have
		// a chance to play before the trial instructions
		PlayLevelInstructionsAndStartTrial(0.2f);
	}

	internal IEnumerator HandleTrialSelectionCinematics(HotAirBalloon balloon, bool trialWasCorrect) {
		// A selection made while another animation runs gets no cinematics; it is dropped, not
		// queued.
		if (levelAnimPlaying) {
			Debug.LogWarning("Unable to play trial selection cinematics since the preceding animation is still playing!");
			yield break;
		}

		levelAnimPlaying = true;

		// Disable clicking on trial items, balloons will be disabled by them selves.
		// We only need to do this with correct choices in multiple choice trials, because there is no way that
		// the user could interact with the same balloon twice
		bool disableClickingDuringMultipleChoiceAnimations = activeTrial.IsMultipleChoice && trialWasCorrect;
		// Clicking is only switched off while the trial is still active.
		if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && disableClickingDuringMultipleChoiceAnimations) {
			trialBehaviour.SetTrialItemsClickable(false);
		}



		// ------------------------------- CORRECT ------------------------------- //

		if (trialWasCorrect || !trialBehaviour.feedback.HasWrongTrialFeedback) {

			balloon.enableDrifting = false;
		
			// For multiple choice trials, when the user selects the right balloon,
			// we make the displayed incorrect balloons float away
			if (trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active) {
				List<BaseTrialObject> everythingButBalloonToPop = new List<BaseTrialObject>();
				foreach (BaseTrialObject to in trialItemFactory.activeTrialObjects) {
					if (balloon.gameObject == to.gameObject) {
						continue;
					}

					// With wrong-trial feedback, the other target balloons stay on screen. Without
					// it, every balloon except the popped one is removed.
					if (!trialBehaviour.feedback.HasWrongTrialFeedback || to.Item == null || !to.Item.isTarget) {
						everythingButBalloonToPop.Add(to);
					}
				}
				foreach (var to in everythingButBalloonToPop) {
					itemBehaviour.DisableTrialItem(to, 0.6f, 0f);
				}
			}

			// Collisions are switched on just before firing so that this cannonball can hit the
			// balloon.
			balloon.enableCollisions = true;

			cannon.FireAt(balloon.CenterArea(), balloon);
			
			// We need to set a timeout, because Unity decides to not call the OnCollisionEnter2D method
			// randomly, and the user would be forever stuck, but is correct...
			float timeout = Time.timeSinceLevelLoad + 2.5f; // Give it 2.5 seconds to appear
			// After 2.5 seconds without a physics hit, the hit is forced and the loop leaves
			// through the break.
			while (!balloon.isHit) {
				if (Time.timeSinceLevelLoad >= timeout) {
					Debug.Log("Cannonball physics didn't hit, invoked safety system.");
					balloon.HandleCannonBallHit();
					break;
				}
				yield return null;
			}

			// When the trial object is hit, disable TrialObject
			itemBehaviour.DisableTrialItem(balloon.GetComponent<TrialObject>(), 0.0f, 0f);
		}



		// ------------------------------- INCORRECT ------------------------------- //

		else {
			// In this case, the cannon ball flies by the correct balloon and dodges it.
			cannon.FireAt(balloon.CenterArea(), balloon, true);
		
			// Wait for the animation averting the correct balloons collision
			yield return new WaitForSeconds(1f);

			// Wait for the cannon ball to miss the balloon
			float timeout = Time.timeSinceLevelLoad + 5f;
			while (cannon.IsStillFiring) {
				if (Time.timeSinceLevelLoad >= timeout) {
					Debug.LogWarning("Waiting for the cannon ball to miss the enemy timed out.");
					break;
				}
				yield return null;
			}

			// Cleared before the taunt and counter-shot, so a new selection can start its own
			// cinematics while these are still playing.
			levelAnimPlaying = false;

			// The pirate mocks the player
			if (tauntSounds != null && tauntSounds.Length > 0) {
				AudioClip taunt = tauntSounds[RandRange.RandInt(0, tauntSounds.Length - 1)];
				SoundEngine.Instance.Play(taunt, 1f, 1f);
				yield return new WaitForSeconds(taunt.length);
			} else {
				yield return new WaitForSeconds(1f);
			}

			// The balloon shoots the arrow down
			Arrow projectile = balloon.Shoot(true);
			if (projectile != null) {
				// Wait for the arrow to hit the ground
				if (trialBehaviour.feedback.wrong != TrialWrongFeedback.ForceCorrect) {
					timeout = Time.timeSinceLevelLoad + 5f;
					while (projectile.IsFlying) {
						if (Time.timeSinceLevelLoad >= timeout) {
							Debug.LogWarning("Waiting for the projectile to hit the ground timed out.");
							break;
						}

						yield return null;
					}
					yield return new WaitForSeconds(1f);

					// The balloon specifically makes its disappointment known
					if (disappointmentSounds != null && disappointmentSounds.Length > 0) {
						AudioClip disappointment = disappointmentSounds[RandRange.RandInt(0, disappointmentSounds.Length - 1)];
						SoundEngine.Instance.Play(disappointment, 1f, 1f);
						yield return new WaitForSeconds(disappointment.length);
					}
				}
			} else {
				Debug.LogError("Projectile was not instantiated for some reason!");
			}
		}

		yield return new WaitForSeconds(0.2f);
		levelAnimPlaying = false;
		
		// If balloon selection was correct in a multiple choice trial, also reenable it when the animation finishes
		if (disableClickingDuringMultipleChoiceAnimations) {
			trialBehaviour.SetTrialItemsClickable(true);
		}

	}

	private IEnumerator PlayLosingCinematics(HotAirBalloon shootingBalloon) {
		// The last selected balloon can only shoot if it exists and has not been popped; otherwise
		// another shooter is found.
		if (shootingBalloon == null || shootingBalloon.isHit) {
			// No active (= not being popped) balloon available to shoot at the player...
			List<HotAirBalloon> visibleBalloons = (trialItemFactory as PirateGameItemFactory).VisibleBalloons;
			
			for (int i = 0; i < visibleBalloons.Count; ++i) {
				// Take any visible balloon.
				if (!visibleBalloons[i].isHit) {
					shootingBalloon = visibleBalloons[i];
					break;
				}
			}

			// No unpopped balloon is visible, so one is created. Shooting waits until it has
			// finished rising.
			if (shootingBalloon == null || shootingBalloon.isHit) {
				// No balloons at all visible, create one (urgh)
				var factory = trialItemFactory as PirateGameItemFactory;
				var createdBalloons = factory.InitializeBalloons(1);
				shootingBalloon = createdBalloons[0].GetComponent<HotAirBalloon> ();
				while (shootingBalloon.IsRising)
					yield return null;
			}

			// The balloon heckles at the player
			if (tauntSounds != null && tauntSounds.Length > 0) {
				AudioClip tauntSound = tauntSounds[RandRange.RandInt(0, tauntSounds.Length - 1)];
				SoundEngine.Instance.Play(tauntSound, 1f, 1f);
				yield return new WaitForSeconds(tauntSound.length);
			}
		}

		// The balloon shoots a projectile at the player
		Arrow projectile = shootingBalloon.Shoot(false);
		
		if (projectile) {
			// Wait for the projectile to hit the ground
			while (projectile.IsFlying) {
				yield return null;
			}
		}

		// Quickly tag one barrel and crash the ship
		Barrel[] barrels = FindObjectsOfType (typeof(Barrel)) as Barrel[];

		// With no projectile the distance is measured from the world origin, so the barrel nearest
		// to it is lit.
		Vector3 projPos = projectile == null? Vector3.zero : projectile.transform.position;
		// Needs at least one Barrel in the scene, because Aggregate throws on an empty array. On
		// equal distances the later barrel wins.
		Barrel nearestBarrel = barrels.Aggregate ((c, d) => Vector3.Distance (c.transform.position, projPos) < Vector3.Distance (d.transform.position, projPos) ? c : d);
		nearestBarrel.sparkEffect.Play ();
		PlayingSound fuseBurning = SoundEngine.Instance.Play(fuseBurningSound, 1f, 1f);

		nearestBarrel.GetComponent<Animation> ().Play ();
		// Lasts as long as the barrel's fuse animation clip.
		yield return new WaitForSeconds (nearestBarrel.GetComponent<Animation> ().clip.length);

		fuseBurning.Stop ();
		nearestBarrel.sparkEffect.Stop ();

		// Tell cannon to break if it has a CannonBreaking script.
		CannonBreaking cannonBreakingScript = cannon.GetComponent<CannonBreaking>();
		if (cannonBreakingScript != null) {
			cannonBreakingScript.FallApart();
		}
		
		rope.DetachFromAvatar();

		// The balloon chortles
		yield return new WaitForSeconds(0.5f);
		pirateCaptain.PlayYarrSound();

		// The avatar is sad
		Animator avatarAnimator = avatar.GetComponentInChildren<Animator>();
		avatarAnimator.SetTrigger(AVATAR_LOSE_TRIGGER_ID);
		yield return StartCoroutine(WaitForAnimatorStateChange(avatarAnimator, AVATAR_LOSING_STATE_ID));

		avatarAnimator.SetBool(AVATAR_FACE_TARGETS_FLAG_ID, true);
		yield return new WaitForSeconds(2f);
	}

	private IEnumerator PlayWinningCinematics() {
		// Let the balloons that haven't been hit yet float away
		List<HotAirBalloon> visibleBalloons = (trialItemFactory as PirateGameItemFactory).VisibleBalloons;
		
		for (int i = 0; i < visibleBalloons.Count; ++i) {
			HotAirBalloon balloon = visibleBalloons[i];
			
			if (!balloon.isHit) {
				balloon.StartFleeingAnimation(balloon.transform.position.x < 0 ? HotAirBalloon.Direction.LEFT : HotAirBalloon.Direction.RIGHT);
			}
		}

		// Aim at and fire the cannon
		cannon.manualAiming = false;
		// One random point is chosen and used for both aiming and firing, so the shot goes where
		// the cannon pointed.
		Vector3 targetPosition = pirateCaptain.CenterArea().RandomPosition();
		cannon.AimAt(targetPosition);

		float timeout = Time.timeSinceLevelLoad + 5f;
		while (cannon.IsStillAiming) {
			if (Time.timeSinceLevelLoad >= timeout) {
				Debug.LogWarning("Aiming at the enemy timed out.");
				break;
			}
			yield return null;
		}
		
		pirateCaptain.enableDrifting = false;
		// The captain gets the current lighting tint before it is hit.
		pirateCaptain.ParticleTintColor = ParticleTintColor;
		pirateCaptain.enableCollisions = true;
		cannon.FireAt(targetPosition, pirateCaptain);
		
		// Wait for cannon ball to hit captain balloon, or until a timeout occurs
		timeout = Time.timeSinceLevelLoad + 2.5f;
		while (!pirateCaptain.isHit) {
			if (Time.timeSinceLevelLoad >= timeout) {
				Debug.Log("Cannonball physics didn't hit, invoked safety system.");
				pirateCaptain.HandleCannonBallHit();
				break;
			}
			yield return null;
		}

		Parachute capatainsParachute = pirateCaptain.GetComponentInChildren<Parachute>();

		if (capatainsParachute != null) {
			yield return new WaitForSeconds(0.25f);
			capatainsParachute.Deploy();
			yield return new WaitForSeconds(0.5f);
			pirateCaptain.PlayYarrSound();
		}

		rope.DetachFromAvatar();

		// The avatar dances
		Animator avatarAnimator = avatar.GetComponentInChildren<Animator>();

		// Start victory sequencce
		PlayVictorySequence(true, avatarAnimator, "Win", true);

		yield return StartCoroutine(WaitForAnimatorStateChange(avatarAnimator, AVATAR_WINNING_STATE_ID));
		avatarAnimator.SetBool(AVATAR_FACE_TARGETS_FLAG_ID, true);
		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// Waits one frame so the trigger or bool set just before takes effect. Then it waits until the
	/// animator has finished any transition and left the given state, giving up after 5 seconds.
	/// </summary>
	private IEnumerator WaitForAnimatorStateChange(Animator animator, int stateId) {
		yield return null;

		float timeout = Time.timeSinceLevelLoad + 5f;
		while (animator.IsInTransition(0) || animator.GetCurrentAnimatorStateInfo(0).fullPathHash == stateId) {
			if (Time.timeSinceLevelLoad >= timeout) {
				Debug.LogWarning("WaitForAnimatorStateChange(" + animator + ", " + stateId + ") timed out.");
				break;
			}
			yield return null;
		}
	}

	protected override IEnumerator PlayEndingAnimationRoutine () {
		levelAnimPlaying = true;
		// Ties count as a loss: with 3 correct and 3 wrong trials the losing cinematics play.
		bool winning = correctTrialsInLevel > wrongTrialsInLevel;

		if (winning) {
			yield return StartCoroutine(PlayWinningCinematics());
		} else {
			yield return StartCoroutine(PlayLosingCinematics(lastSelectedTrialTarget));
		}
		
		levelAnimPlaying = false;
	}
	
	protected internal override List<TrialItem> GenerateTrial () {
		trialItemFactory.GenerateTrial(activeTrial, new GameEventListener<BaseEvent>(itemBehaviour.ItemClicked));
		SetTrialInstruction ();

		PirateGameTrialBehaviour pirateTrialBeh = (PirateGameTrialBehaviour)trialBehaviour;
		// Runs on the trial behaviour, so the coroutine lives and stops with that component.
		pirateTrialBeh.StartCoroutine(pirateTrialBeh.ShowBalloons());

		return activeTrial.Items;
	}
}
