/*
 * Runs an end-of-level summary panel that slides in, counts up wrong and then correct answers on
 * two sliders, lights the earned stars, makes a 3D avatar react and drops reward gems.
 * ShowSummaryRoutine resets all state and sets the phase to start. Update then moves the phase
 * through start, wrongAnswers, correctAnswers, feedback and end, while HandleStarsAnim runs
 * alongside and waits on inPosition and phase. A click or Escape before the end phase jumps to the
 * finished state through SkipUIAnimations. In the end phase they set okPressed instead, which lets
 * ShowSummaryRoutine slide the panel out and destroy it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

using QuateVia.game;
using QuateVia.avatar;
using Prime31.GoKitLite;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.Analysis;
using QuateVia.levels;
using QuateVia.Protobuf.Player;

namespace QuateVia.ingame.levelsummary {
	public class LevelSummaryAvatar : LevelSummaryBase, IPointerClickHandler
	{
		[Header("Stars")]
		[SerializeField] private Image[] starImages;
		[SerializeField] private Image[] starGlow;

		[SerializeField] private AudioSource starAudioSource;
		[SerializeField] private ParticleSystem starBurstEffect;
		[SerializeField] private AudioClip threeStarEffect;

		[Header("Avatar")]
		[SerializeField] private GameObject avatarPrefab;
		[SerializeField] private Transform avatarParent;
		[SerializeField] private Light avatarLight;
		[SerializeField] private Transform avatarCamera;
		[SerializeField] private Vector3 legacyAvatarCameraPos = Vector3.zero;

		[Header("Answer bar")]
		[SerializeField] private Slider correctSlider;
		[SerializeField] private Slider wrongSlider;
		[SerializeField] private TMPro.TMP_Text correctCountText;
		[SerializeField] private TMPro.TMP_Text wrongCountText;
		[SerializeField] private AudioClip wrongSound;
		[SerializeField] private AudioClip correctSound;
		[SerializeField] private Transform correctImage;
		[SerializeField] private Transform wrongImage;
		[SerializeField] private TMPro.TMP_Text percentageText;

		[Header("Dropping gems")]
		[SerializeField] private GameObject dropGemModel;
		[SerializeField] private Transform gemShadow;
		[SerializeField] private SoundSet landingSounds;

		[Space]
		[SerializeField] private GameObject layoutSpacer;
		[SerializeField] private GameObject feedbackArea;
		[SerializeField] private TMPro.TMP_Text feedbackText;
		
		[SerializeField] private GameObject endButton;
		

		private GameObject avatarInstance;
		private BaseAvatar avatarScript;
		private LevelStars levelStars;
		private LevelResultStats levelResultStats;
		private bool threeStarEffectPlayed;

		/// <summary>
		/// Equals the reward coin count and sets how many gem copies fall in total.
		/// </summary>
		private int maxGems;
		private float timer;
		private bool okPressed;
		/// <summary>
		/// The order of the enum values matters, because Update and HandleStarsAnim compare phases
		/// with &lt; and &gt;=.
		/// </summary>
		private LevelSummaryPhase phase;

		private int correctCount;
		private int wrongCount;

		private System.Collections.Generic.List<GameObject> droppedGems = new System.Collections.Generic.List<GameObject>();
		private int dropGemCount;
		private float dropGemTimer;
		private float dropAnimationsTime;

		private int wrongSoundCount;
		private float wrongSoundPitch;

		private int correctSoundCount;
		private float correctSoundPitch;

		//slide in
		private Vector3 moveInVelocity;

		//count pop
		private float correctImageScale;
		private float wrongImageScale;
		private float correctVelocity;
		private float wrongVelocity;

		private Sprite starSprite, starSpriteUnlit;

		/// <summary>
		/// Set once the slide-in finishes. Clicks and Escape can skip the animations only after
		/// this is true.
		/// </summary>
		private bool inPosition = false;

		private int lastTextCount;
		private Vector3 origPosition;
		
		private Coroutine starsRoutine;
        /// <summary>
        /// True from setup until the feedback phase. After that, SkipUIAnimations does nothing, so
        /// feedback is not played a second time.
        /// </summary>
        private bool canSkip;
        
        private GameLevel currentLevel;

        private enum LevelSummaryPhase {
			notstarted,
			start,
			wrongAnswers,
			correctAnswers,
			feedback,
			end
		}

		/// <summary>
		/// The lit sprite is read from the first star image and the unlit sprite from the last one,
		/// so the scene must set them up that way. gemShadow starts at zero scale and grows as gems
		/// land.
		/// </summary>
		private void Awake()
		{
			starSprite = starImages[0].sprite;
			starSpriteUnlit = starImages[starImages.Length - 1].sprite;
			gemShadow.localScale = Vector3.zero;
			
			origPosition = transform.localPosition;
			
			feedbackArea.SetActive(false);
        }

        /// <summary>
        /// Forwards Escape to ClosePressed and returns true.
        /// </summary>
        private bool OnEscPressed()
        {
			ClosePressed();

			return true;
        }

		private void OnEnable()
		{
			GInput.OnEscapePressedEvent += OnEscPressed;
        }

		private void OnDisable()
		{
			GInput.OnEscapePressedEvent -= OnEscPressed;
        }

		void Update()
		{
			// Holding either Control key and pressing T marks OK as pressed. In the end phase,
			// this lets ShowSummaryRoutine continue once feedback sound stops.
			if ( (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl)) ) {
				if ( GInput.GetKeyDown(KeyCode.T) ) {
					okPressed = true;
				}
			}

			// Bars fill faster when there are more answers. For example, 6 correct and 3 wrong
			// give 1 + 9 × 0.333 ≈ 4 units per second, so the wrong bar fills in about 0.75 s and
			// the correct bar in about 1.5 s.
			float modifiedSpeedFactor = 1f + (correctCount + wrongCount) * 0.333f;

			switch ( phase ) {
			case LevelSummaryPhase.notstarted:
				return;

			case LevelSummaryPhase.start:
				timer += Time.deltaTime;

				Vector3 target = origPosition;

				transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
				// Counts as arrived once within about 0.03 units. A level with no wrong answers
				// skips the wrong-answer count.
				if ( (transform.localPosition - target).sqrMagnitude < 0.001f ) {
					timer = 0;
					inPosition = true;

					endButton.GetComponent<Button>().interactable = true;

					lastTextCount = 0;
					// lastTextCount is reset so that the next bar's text updates from 0.
					if ( wrongCount > 0 )
						phase = LevelSummaryPhase.wrongAnswers;
					else
						phase = LevelSummaryPhase.correctAnswers;
					}
				break;

			case LevelSummaryPhase.wrongAnswers:
				if ( wrongSlider.value < wrongCount ) {
					wrongSlider.value += Time.deltaTime * modifiedSpeedFactor;
				}
				// Clamps the overshoot from the last frame's step so the bar stops exactly on the
				// count.
				if ( wrongSlider.value > wrongCount )
					wrongSlider.value = wrongCount;
				if ( wrongSlider.value >= wrongCount ) {
					timer += Time.deltaTime;
					// Holds for 0.25 s on the filled wrong bar before starting the correct bar.
					if ( timer > 0.25f ) {
						timer = 0;
						phase = LevelSummaryPhase.correctAnswers;
						lastTextCount = 0;
					}
				}

				// Plays one tick for each whole unit the bar passes. Each tick lowers the pitch by
				// 5 %, so the third tick plays at about 0.857. The icon also jumps to at most 1.1
				// scale and eases back below.
				if ( wrongSoundCount < (int)wrongSlider.value ) {
					wrongSoundCount = (int)wrongSlider.value;

					wrongSoundPitch *= 0.95f;
					SoundEngine.Instance.Play(wrongSound, 0.2f, wrongSoundPitch);
					wrongImageScale = Mathf.Min(1.1f, wrongImageScale * 1.1f);
					wrongVelocity = 0;
				}

				int wrongSliderValueTemp = (int)wrongSlider.value;
				// The text is updated only when the whole-number value changes, not on every
				// frame.
				if ( wrongSliderValueTemp != lastTextCount )
				{
					wrongCountText.SetText("{0}", wrongSliderValueTemp);
					lastTextCount = wrongSliderValueTemp;
				}

				break;

			case LevelSummaryPhase.correctAnswers:
				if ( correctSlider.value < correctCount ) {
					correctSlider.value += Time.deltaTime * modifiedSpeedFactor;
						}
				if ( correctSlider.value > correctCount )
					correctSlider.value = correctCount;
				if ( correctSlider.value >= correctCount ) {
					timer += Time.deltaTime;
					// Waits 1 s on the full correct bar before moving to feedback.
					if ( timer > 1f ) {
						timer = 0;
						phase = LevelSummaryPhase.feedback;
					}
				}

				if ( correctSoundCount < (int)correctSlider.value ) {
					correctSoundCount = (int)correctSlider.value;

					// The correct ticks rise by 5 % each time, the opposite of the falling wrong
					// ticks. The third tick plays at about 1.158.
					correctSoundPitch *= 1.05f;
					SoundEngine.Instance.Play(correctSound, 0.2f, correctSoundPitch);
					correctImageScale = Mathf.Min(1.1f, correctImageScale * 1.1f);
					correctVelocity = 0;
				}

				int correctSliderValueTemp = (int)correctSlider.value;
				if ( correctSliderValueTemp != lastTextCount )
				{
					correctCountText.SetText("{0}", correctSliderValueTemp);
					lastTextCount = correctSliderValueTemp;
				}

				break;

			// Runs for a single frame. It blocks skipping, plays the feedback once and then moves
			// straight to end.
			case LevelSummaryPhase.feedback:
				canSkip = false;
				PlayGenericFeedback(levelResultStats, levelStars.stars, levelStars.maxStars);
				phase = LevelSummaryPhase.end;
				timer = 0;
				break;

			case LevelSummaryPhase.end:
				if ( !okPressed ) {
					// The panel closes on its own after 20 s, but only when a level was given.
					// Without a level, it waits for input.
					if (currentLevel != null) {
						timer += Time.deltaTime;
						if (timer > 20f) {
							okPressed = true;
						}
					}

				}

				break;
			}

			if (correctImageScale > 1) {
				correctImageScale = Mathf.SmoothDamp(correctImageScale, 1f, ref correctVelocity, 0.15f);
				correctImage.localScale = new Vector3(correctImageScale, correctImageScale, correctImageScale);
			}

			if (wrongImageScale > 1) {
				wrongImageScale = Mathf.SmoothDamp(wrongImageScale, 1f, ref wrongVelocity, 0.15f);
				wrongImage.localScale = new Vector3(wrongImageScale, wrongImageScale, wrongImageScale);
			}

			// Gems drop during both the feedback and end phases. For example, 10 gems over 1.5 s
			// gives round(0.75 / 1.5 × 10) = 5 copies at 0.75 s. A count of 0 drops nothing.
			if ( phase >= LevelSummaryPhase.feedback ) {
				dropGemTimer += Time.deltaTime;
				var targetGemCount = Mathf.Min(Mathf.RoundToInt(dropGemTimer / dropAnimationsTime * maxGems), maxGems);

				while ( dropGemCount < targetGemCount ) {

					// Each copy starts at the hidden template's position with a random spin. Its
					// landing sound follows 0.2 s later.
					var gemCopy = Instantiate(dropGemModel, dropGemModel.transform.position, Random.rotation, dropGemModel.transform.parent);
					gemCopy.GetComponent<Rigidbody>().angularVelocity = new Vector3(Random.Range(-100f, 100f), Random.Range(-100f, 100f), Random.Range(-100f, 100f));
					gemCopy.SetActive(true);
					StartCoroutine(PlayGemSound(0.2f));
					droppedGems.Add(gemCopy);

					dropGemCount++;
					// The shadow grows by 0.05 for each gem and reaches full size after 20 gems.
					var targetValue = Mathf.Min(1f, gemShadow.localScale.x + 0.05f);
					gemShadow.localScale = new Vector3( targetValue, targetValue, targetValue);
				}
			}
		}


		public override IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats)
		{
			levelResultStats = resultStats;
            this.currentLevel = currentLevel;

            AdjustLighting();

			// The avatar is created once and reused on later calls. Legacy models get a different
			// camera position.
			if ( avatarInstance == null ) {
				avatarInstance = Instantiate(avatarPrefab, avatarParent);
				avatarScript = avatarInstance.GetComponentInChildren<BaseAvatar>();

				if ( !avatarScript.IsNewAvatarModel )
					avatarCamera.localPosition = legacyAvatarCameraPos;

				// Tell the avatar to look at the camera position from the screen
				EyeFollower eyeFollow = avatarInstance.GetComponent<EyeFollower>();
				eyeFollow.lookAt = avatarCamera;
			}

			ProtoPlayedLevelResult currentResult = new ProtoPlayedLevelResult((short)resultStats.answersCorrect, (short)resultStats.answersWrong);
			if ( PlayerHandler.CurrentPlayer != null && currentLevel != null )
			{
				levelStars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(currentLevel, resultStats.levelPassed, currentResult);
			}
			else
			{
				// Without a current player or level, the stars are chosen at random (1–3 if
				// passed, 0 otherwise) and the feedback area is shown at random.
				levelStars = new LevelStars
				{
					maxStars = 3,
					stars = resultStats.levelPassed ? UnityEngine.Random.Range(1, 4) : 0
				};

				feedbackArea.SetActive(UnityEngine.Random.value < 0.6f);
				feedbackText.text = UnityEngine.Random.value < 0.5f ? "Mediocre." : "Game over, man, it's game over!";
			}

			// The spacer is shown exactly when the feedback area is hidden, so the layout keeps
			// its height either way.
			layoutSpacer.SetActive(!feedbackArea.activeSelf);

			// The panel starts one parent height above its resting position, and Update slides it
			// back to the position saved in Awake.
			transform.localPosition = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);
			moveInVelocity = Vector3.zero;

			correctSlider.value = 0;
			wrongSlider.value = 0;

			correctCountText.text = "0";
			wrongCountText.text = "0";

			dropGemCount = 0;
			dropGemTimer = 0f;

			correctCount = resultStats.answersCorrect;
			wrongCount = resultStats.answersWrong;
			// Both sliders share the total answer count as their maximum, so their lengths show
			// each share of the answers.
			correctSlider.maxValue = correctCount + wrongCount;
			wrongSlider.maxValue = correctCount + wrongCount;

			timer = 0;

			wrongSoundCount = 0;
			wrongSoundPitch = 1;

			correctSoundCount = 0;
			correctSoundPitch = 1;

			correctImageScale = wrongImageScale = 1f;

			phase = LevelSummaryPhase.start;

			inPosition = false;

			dropGemModel.SetActive(false);		// Needs to be deactivated, we only want to instantiate copies of this object

			endButton.GetComponent<Button>().interactable = false;

			threeStarEffectPlayed = false;
            canSkip = true;
            
            maxGems = resultStats.rewardCoins;
            // The drop time grows by 0.1 s per gem, from 0.5 s up to at most 3 s. For example, 10
            // gems take 1.5 s and 40 gems take 3 s.
            dropAnimationsTime = Mathf.Min(3f, 0.5f + maxGems * 0.1f);

            if (!GameSettings.rewardSettings.hideLevelSummaryPercent)
            {
                // Percentage is determined by the share of correct answers
                float percentage = 0;
                // The guard leaves 0 % when there are no answers. For example, 2 correct out of 3
                // gives 66.7, shown as 67%.
                if (resultStats.answersCorrect + resultStats.answersWrong > 0)
                {
                    percentage = 100 * ((float)resultStats.answersCorrect / (float)(resultStats.answersCorrect + resultStats.answersWrong));
                }
                percentageText.text = string.Format(
                    "{0}%", Mathf.RoundToInt(percentage));
                percentageText.gameObject.SetActive(true);
            }
            else
            {
                percentageText.gameObject.SetActive(false);
            }
            
#pragma warning disable 0612
			// The handle is kept so that SkipUIAnimations can stop this animation.
			starsRoutine = StartCoroutine(HandleStarsAnim(levelStars));
#pragma warning restore 0612

			var wait = new WaitForSeconds(0.25f);
			// Polls every 0.25 s until OK is pressed and any feedback sound has stopped.
			while ( !okPressed || feedbackSoundIsPlaying ) {
				yield return wait;
			}

#pragma warning disable 0612
			StartCoroutine(Hide());
#pragma warning restore 0612

			// Gives Hide time to slide the panel out before this routine ends.
			yield return new WaitForSeconds(0.6f);

			yield break;
		}

		private IEnumerator HandleStarsAnim(LevelStars levelStars)
		{
			// All stars are reset to unlit at their normal scale before the panel arrives.
			for ( int i = 0; i < starImages.Length; i++ ) {
				starImages[i].sprite = starSpriteUnlit;
				starImages[i].transform.localScale = Vector3.one;
				starGlow[i].gameObject.SetActive(false);
				}

			// Stars light only after the wrong answers are counted, so they appear alongside the
			// correct-answer count.
			while ( !inPosition || phase < LevelSummaryPhase.correctAnswers ) {
					yield return null;
				}

			var wait = new WaitForSeconds(0.5f);
			int stars = levelStars.stars;
			int lightStars = Mathf.Min(stars, starImages.Length);

			for ( int i = 0; i < lightStars; i++ ) {
				starImages[i].sprite = starSprite;
				starGlow[i].gameObject.SetActive(true);
				starImages[i].transform.goScaleTo(0.33f, new Vector3(1.4f, 1.4f, 1.4f))
					.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setCompletionHandler((tr) => {
						tr.goScaleTo(0.45f, Vector3.one)
						.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
					});

				// Each star plays the sound a step higher: 1.0, 1.1, 1.2.
				starAudioSource.pitch = 1f + i * 0.1f;
				starAudioSource.Play();

				yield return wait;
			}

			// A full score adds a burst effect, a sound and a second pulse of every lit star.
			if ( stars >= levelStars.maxStars ) {
				yield return new WaitForSeconds(0.3f);
				threeStarEffectPlayed = true;

				starBurstEffect.Play();
				SoundEngine.Instance.Play(threeStarEffect, 1f, 1f);

				for ( int i = 0; i < lightStars; i++ ) {
					starImages[i].transform.goScaleTo(0.2f, new Vector3(1.4f, 1.4f, 1.4f))
						.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setCompletionHandler((tr) => {
							tr.goScaleTo(0.6f, Vector3.one)
							.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
						});
				}
			}

			HandleAvatarReaction(stars);
		}

		/// <summary>
		/// Maps the star count to a face: 0 stars show Disappointed for 4 s, 1 star shows Sad for 4
		/// s, 2 stars show Smile for 3 s, and 3 or more show Laugh for 3 s.
		/// </summary>
		private void HandleAvatarReaction(int stars)
		{
			var expressions = avatarInstance.GetComponent<BaseAvatarExpressions>();

			NewAvatarExpressions newExpressions = expressions as NewAvatarExpressions;
			if ( newExpressions != null )
				newExpressions.expressionTransitionTime = 1f;

			if ( stars < 1 )
				expressions.SetCurrentExpression(ExpressionName.Disappointed, 4f);
			else if ( stars <= 1 )
				expressions.SetCurrentExpression(ExpressionName.Sad, 4f);
			else if ( stars == 2 )
				expressions.SetCurrentExpression(ExpressionName.Smile, 3f);
			else if ( stars > 2 )
				expressions.SetCurrentExpression(ExpressionName.Laugh, 3f);

			// Fires an animator trigger named after the count, such as "2Stars" for two stars.
			avatarScript.GetAnimator().SetTrigger(stars + "Stars");
		}

		private IEnumerator Hide()
		{
			Vector3 target = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);
			moveInVelocity = Vector3.zero;

			// Slides back to one parent height above, then destroys the whole panel object.
			while ( (transform.localPosition - target).sqrMagnitude > 0.01f ) {
				transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
				yield return null;
			}

			Destroy(gameObject);
		}

		private IEnumerator PlayGemSound(float delay)
		{
			yield return new WaitForSeconds(delay);
			SoundEngine.Instance.Play(landingSounds, 0.15f, UnityEngine.Random.Range(0.9f, 1.1f));
		}

		public void ClosePressed()
		{
			// Before the end phase, a close request only skips the animations, and only once the
			// panel is in place. Otherwise it is ignored.
			if ( (int)phase < (int)LevelSummaryPhase.end )
			{
				if ( inPosition )
					SkipUIAnimations();
				return;
			}

			okPressed = true;
		}

		private void SkipUIAnimations()
		{
			if (!canSkip)
			{
				return;
			}
			int stars = levelStars.stars;

			// Jumps straight to end, so the feedback phase in Update never runs. Feedback is
			// played at the bottom of this method instead.
			phase = LevelSummaryPhase.end;

			wrongSlider.value = wrongCount;
			correctSlider.value = correctCount;

			wrongCountText.SetText("{0}", (int)wrongSlider.value);
			correctCountText.SetText("{0}", (int)correctSlider.value);

			int lightStars = Mathf.Min(stars, starImages.Length);
			for ( int i = 0; i < lightStars; i++ )
			{
				starImages[i].sprite = starSprite;
				starGlow[i].gameObject.SetActive(true);
				starImages[i].transform.localScale = Vector3.one;
			}


			StopCoroutine(starsRoutine);
			starsRoutine = null;

			// threeStarEffectPlayed stops the burst from playing twice if HandleStarsAnim already
			// played it.
			if ( stars >= levelStars.maxStars && !threeStarEffectPlayed )
			{
				starBurstEffect.Play();
				SoundEngine.Instance.Play(threeStarEffect, 1f, 1f);
				threeStarEffectPlayed = true;
			}

			HandleAvatarReaction(stars);
			PlayGenericFeedback(levelResultStats, levelStars.stars, levelStars.maxStars);
		}


		public void OnPointerClick(PointerEventData eventData)
		{
			if ( inPosition && phase < LevelSummaryPhase.end )
			{
				SkipUIAnimations();
			}
		}


		/// <summary>
		/// The avatar light should stand out, so remove its render layers
		/// from all the other lights of the scene.
		/// </summary>
		private void AdjustLighting()
		{
			// Example: if the avatar light's mask has layers 2 and 5, another light with layers 2
			// and 3 keeps only layer 3.
			int overlappingRenderLayers = avatarLight.cullingMask;

			Light[] lights = FindObjectsOfType<Light>();
			foreach ( Light child in lights )
			{
				if ( child != avatarLight && (child.cullingMask & overlappingRenderLayers) != 0 )
				{
					child.cullingMask &= ~overlappingRenderLayers;
				}
			}
		}
	}
}
