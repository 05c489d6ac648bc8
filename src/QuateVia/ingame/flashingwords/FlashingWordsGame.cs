/*
 * Runs a flash-reading trial: the target word is briefly shown, then masked, and the player
 * answers with category buttons. GenerateTrial builds the hidden word and the answer buttons,
 * starts the countdown on the first trial, and schedules ShowMaskedWord and ShowWord. ShowWord
 * flashes the whole word or one letter at a time, and HideWord masks it again and reveals the
 * answer panel. trialAnimPlaying stays set while the word is on screen so the trial behaviour can
 * wait for it. After the level, PlayEndingAnimationRoutine compares the presentation time with the
 * previous record on two speedometers.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using System.Text;
using TMPro;
using QuateVia.sound;
using QuateVia.adaptation;
using game = QuateVia.game;

namespace QuateVia.ingame.flashingwords
{
    /// <summary>
    /// Present a word with the possibility of stressing some letter. 
    /// </summary>
    public class FlashingWordsGame : BaseTrialGame
    {
        public enum TrialType
        {
            FlashWords,
            FlashLetters,
        }

        /// <summary>
        /// Per-level settings read in Start, where each current field value is passed to
        /// GetModuleParam as the fallback.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(TrialType))]
            trialType,
            [Template(typeof(bool))]
            dynamicSpeedMeterRange,
            [Template(typeof(float))]
            speedMeterRangeMin,
            [Template(typeof(float))]
            speedMeterRangeMax,
        }
		
		private TrialType trialType;

		[Header("Flashing Words")]
		[SerializeField]
		private GameObject wordPanel;
		[SerializeField]
		private TMP_Text wordText;
		[SerializeField]
		private RectTransform answerPanel;
        [SerializeField]
        private GameObject recordPanel;
        [SerializeField]
        private Speedometer newRecordMeter;
        [SerializeField]
        private Speedometer oldRecordMeter;
        [SerializeField]
        private GameObject newRecordBadge;
        [SerializeField]
        private AudioClip newRecordSound;

		[Header("Countdown")]
		[SerializeField]
		private Countdown countdown;
		
		[Header("Default icons")]
		[SerializeField]
		private Sprite correctSprite;
		[SerializeField]
		private Sprite wrongSprite;
		
		private FlashingWordsAdaptation flashAdaptation;
        private UIItemFactory itemFactory;
        private Dictionary<string, Sprite> spriteMap;

        /// <summary>
        /// When true, the speedometer range is computed from the speeds shown. Otherwise
        /// speedMeterRangeMin and speedMeterRangeMax are used.
        /// </summary>
        private bool dynamicSpeedMeterRange = true;
        private float speedMeterRangeMin;
        private float speedMeterRangeMax = 5;
        /// <summary>
        /// Static, so all instances share one builder. Every user clears it by setting Length to 0
        /// before writing.
        /// </summary>
        private static readonly StringBuilder buf = new StringBuilder();
        private readonly WaitForSeconds wait = new WaitForSeconds(1f);

		/// <summary>
		/// Builds a level for testing with a fixed content file and forceWordLength 0.
		/// </summary>
		public override QuateVia.levels.GameLevel GetLevelForTesting()
		{
			var level = new QuateVia.levels.GameLevel("FlashingWords");
			level.settings.adaptationSettings.AddAdaptationParam(
				FlashingWordsAdaptation.AdaptationParams.contentFile, "levels/FlashingWordsContent.txt");
			level.settings.adaptationSettings.AddAdaptationParam(
				FlashingWordsAdaptation.AdaptationParams.forceWordLength, 0);
			ApplyFeedbackTestSettings(level);
			return level;
		}

		protected override void Start()
		{
			base.Start();

			trialType = GetModuleParam(ModuleParams.trialType, trialType);
            dynamicSpeedMeterRange = GetModuleParam(ModuleParams.dynamicSpeedMeterRange, dynamicSpeedMeterRange);
            speedMeterRangeMin = GetModuleParam(ModuleParams.speedMeterRangeMin, speedMeterRangeMin);
            speedMeterRangeMax = GetModuleParam(ModuleParams.speedMeterRangeMax, speedMeterRangeMax);

            flashAdaptation = adaptation as FlashingWordsAdaptation;

			// Targets, categories and timing all come from FlashingWordsAdaptation, so any other
			// adaptation fails at start.
			if (flashAdaptation == null)
			{
				throw new System.InvalidOperationException(
					"FlashingWordsGame needs FlashingWordsAdaptation! Adaptation is " + adaptation);
			}

            //destroy tmp items
            itemFactory = (UIItemFactory)trialItemFactory;

            // DestroyImmediate removes the child at once, so iterating from the last index keeps
            // the remaining indices valid.
            for (int i = answerPanel.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(answerPanel.GetChild(i).gameObject);
            }

			SetPanelVisibility(false, false);

            recordPanel.SetActive(false);

			newRecordBadge.SetActive(false);
		}

		/// <summary>
		/// Shows or hides the word and answer panels.
		/// </summary>
		/// <param name="wordPanel">Word panel</param>
		/// <param name="answerPanel">Answer panel</param>
		private void SetPanelVisibility(bool wordPanel, bool answerPanel)
		{
			this.wordPanel.SetActive(wordPanel);
			this.answerPanel.gameObject.SetActive(answerPanel);
		}

        protected internal override List<TrialItem> GenerateTrial()
        {
            var items = activeTrial.Items;

            // The canvas may have been disabled by OnSetTrialItemsVisible, so it is turned back on
            // for the new trial.
            var canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = true;
            }

            foreach (var item in items)
            {
                switch (item.itemType)
                {
                    case ItemType.MODEL:
                        //hide the target until it's needed
                        wordText.text = item.RichText;
                        // The text is set now but kept invisible until ShowMaskedWord enables it.
                        wordText.enabled = false;
                        break;
                    case ItemType.SELECTION:
                        var cat = flashAdaptation.GetCategory(item.name);
						if (cat == null)
						{
							Debug.LogError("Didn't find category for item " + item + "!");
							// An item without a category gets no button.
							continue;
						}

                        var imageName = item.Image;
                        //remove image string so that the factory creates an UITrialObject
                        //for which we can set sprite according to category
                        item.Image = null; 
                        var itemObj = itemFactory.CreateItem(item) as UITrialObject;
                        Button button = itemObj.GetComponentInChildren<Button>();
                        // Clearing first leaves exactly one click handler, which routes through
                        // ItemClicked.
                        button.onClick.RemoveAllListeners();
                        button.onClick.AddListener(() =>
						{
							ItemClicked(itemObj);
						});

                        itemObj.gameObject.StopPulseAnimation();
                        // The image name is put back on the data item because it was cleared only
                        // for the factory call.
                        item.Image = imageName;

                        if (!string.IsNullOrEmpty(imageName))
                        {
							// Icons named CORRECT or WRONG, in any letter case, use the serialized
							// sprites. Any other icon name is loaded from ResourceList once and
							// cached in spriteMap.
							if (cat.Icon.EqualsIgnoreCase("CORRECT"))
							{
								itemObj.itemImage.sprite = correctSprite;
							}
							else if (cat.Icon.EqualsIgnoreCase("WRONG"))
							{
                                itemObj.itemImage.sprite = wrongSprite;
							}
							else
							{
                                Sprite sprite = null;
                                if (spriteMap == null)
                                {
                                    spriteMap = new Dictionary<string, Sprite>();
                                }
                                else
                                {
                                    spriteMap.TryGetValue(cat.Icon, out sprite);
                                }
                                // A null result is cached too, but this check makes the next
                                // lookup load it again.
                                if(sprite == null) 
                                {
                                    sprite = ResourceList.Instance.GetSprite(cat.Icon);
                                    spriteMap[cat.Icon] = sprite;
                                }
                                itemObj.itemImage.sprite = sprite;
                            }
                            //show, because factory doesn't set image anymore
                            itemObj.itemImage.gameObject.SetActive(true);
                        }
                        break;
                }
            }

            // The countdown runs only before the first trial shown.
            if (adaptation.trialsShown == 1)
            {
                countdown.Activate();
            }

            // On the first trial with the default countdown, the masked word appears at 1.5 s and
            // the real word at 2.0 s. Later trials use 0.2 s and 0.7 s.
            var wordShowDelay = countdown.gameObject.activeSelf ? countdown.countdownTime : 0.2f;
            trialBehaviour.trialAnimPlaying = true;
            SetPanelVisibility(true, false);
            EventScheduler.Instance.ScheduleEvent(ShowMaskedWord, wordShowDelay);
            var wordPresentationTime = flashAdaptation.WordPresentationTimeSeconds;
            EventScheduler.Instance.ScheduleEvent(() => ShowWord(wordPresentationTime), wordShowDelay + .5f);
            return items;
        }

        private void ShowMaskedWord()
        {
            countdown.gameObject.SetActive(false);
            wordText.enabled = true;
            MaskWord();
        }

        private void ShowWord(float presentationTime)
        {
            // MaskWord changed the spacing for the bullets, so the real word is drawn with normal
            // spacing.
            wordText.characterSpacing = 0;
            wordText.text = flashAdaptation.CurrentTarget.word;

            // A zero or negative time leaves the word visible and opens the answers immediately,
            // with no hide step.
            if (presentationTime <= 0)
            {
                trialBehaviour.trialAnimPlaying = false;
                SetPanelVisibility(true, true);
                return; // no need for timers
            }
            if (game.GameSettings.logging.fullLogs)
            {
                game.Logging.GameLogger.instance.LogTrialEvent(
                    game.Logging.GameLogEventType.TrialAnimationStart);
            }

			if (trialType == TrialType.FlashLetters)
			{
                // Example: 0.2 s for a five-letter word becomes 0.6 s, shown as 0.12 s per letter
                // by AnimateLetters.
                presentationTime *= 3; //drawing per letter takes longer so animate quicker if we have to pass the full animation sequence
				StartCoroutine(AnimateLetters(flashAdaptation.CurrentTarget.word, presentationTime));
			}
			else
			{
				EventScheduler.Instance.ScheduleEvent(HideWord, presentationTime);
			}
			
            if (Game.IsDebugBuild)
                Debug.Log(" - Displaying " + flashAdaptation.CurrentTarget + " for " + presentationTime * 1000f + " ms.");
		}
		
		private void HideWord()
		{
			if (game.GameSettings.logging.fullLogs)
			{
                game.Logging.GameLogger.instance.LogTrialEvent(
                    game.Logging.GameLogEventType.TrialAnimationEnd);
            }
            trialBehaviour.trialAnimPlaying = false;
            SetPanelVisibility(true, true);
            
			MaskWord();
        }

		/// <summary>
		/// Replace the text with the same amount of • characters.
		/// </summary>
		private void MaskWord()
		{
			var t = flashAdaptation.CurrentTarget.word;
			buf.Length = 0;
			for(int i = 0; i < t.Length; i++)
				buf.Append('•');

			var masked = buf.ToString();
			var preferredSize = wordText.GetPreferredValues(masked);
            var textSize = wordText.GetPreferredValues(t);
			wordText.text = masked;
            
            // The width gap between word and bullets is spread over the gaps between letters,
            // halved and reduced by 2. A word 100 wide whose bullets measure 60 with 5 letters
            // gives 40 / 4 * 0.5 - 2 = 3. One-letter words get 0, avoiding a division by zero.
            var diff = textSize.x - preferredSize.x;
            wordText.characterSpacing = t.Length > 1 ? (diff / (t.Length - 1)) * 0.5f - 2 : 0;
		}

		private IEnumerator AnimateLetters(string word, float presentationTime)
		{
			// Every letter gets an equal share of the time, and this local wait shadows the
			// one-second field. An empty word skips the loop and hides at once.
			float perLetterTime = presentationTime / word.Length;
            var wait = new WaitForSeconds(perLetterTime);
            for(int i = 0; i < word.Length; i++)
			{
				buf.Length = 0;
				// Each step renders the full word with every letter but one transparent, so the
				// visible letter keeps its own position. For "cat" at i = 1 the text is
				// <alpha=#00>c<alpha=#ff>a<alpha=#00>t.
				if(i > 0)
					buf.Append("<alpha=#00>");
				for(int j = 0; j < i; j++)
					buf.Append(word[j]);
                
				buf.Append("<alpha=#ff>");
				buf.Append(word[i]);

				if (i < word.Length - 1)
					buf.Append("<alpha=#00>");
				for(int j = i + 1; j < word.Length; j++)
					buf.Append(word[j]);
				
				wordText.SetText(buf);
                yield return wait;
            }
			
			// Runs after the last letter's wait, ending the animation and opening the answers.
			HideWord();
		}
		
		protected internal override void EndLevel(float waitTime = 0.5f)
		{
			base.EndLevel(waitTime);
			// Both panels are hidden in addition to the base end-of-level work.
			SetPanelVisibility(false, false);
		}
		
		// (For data analysis)
		protected override string GetTrialInfoString()
		{
			buf.Length = 0;
			buf.AppendLine(flashAdaptation.CurrentTarget.ToString());
			buf.Append("Presentation time: "); buf.Append((flashAdaptation.WordPresentationTimeSeconds*1000f).ToString("0.0")); buf.AppendLine(" ms");
			return buf.ToString();
		}

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // No record screen is shown when the level was skipped or the word was never timed.
            if (levelWasSkipped || flashAdaptation.WordPresentationTimeSeconds <= 0)
            {
                yield break;
            }
            yield return wait;

            // With a fixed presentation time, the record screen is skipped after the one-second
            // pause.
            if (flashAdaptation.FixedPresentationTime)
            {
                yield break;
            }

            if (flashAdaptation.MadeNewRecord)
            {
                PlayVictorySequence(true, playerAvatar.GetComponentInChildren<Animator>(), "Dance", false);
            }

            SetPanelVisibility(false, false);
            recordPanel.SetActive(true);

            // Speed is 1 / sqrt(seconds): 0.25 s gives 2 and 0.04 s gives 5, so shorter times read
            // as faster. A missing previous record gives speed 0.
            float currentSpeed = 1f / Mathf.Pow(flashAdaptation.WordPresentationTimeSeconds, .5f);
            float previousSpeed = flashAdaptation.PreviousRecordTimeSeconds > 0 ? (1f / Mathf.Pow(flashAdaptation.PreviousRecordTimeSeconds, .5f)) : 0;
			Debug.LogWarning(" CUR SPEED: " + currentSpeed + ", time: " + flashAdaptation.WordPresentationTimeSeconds*1000f + " ms\n" +
							 "PREV SPEED: " + previousSpeed + ", time: " + flashAdaptation.PreviousRecordTimeSeconds*1000f + " ms");
			
			{
                float minSpeed, maxSpeed;
                if (dynamicSpeedMeterRange)
                {
                    // The range rounds outward around both speeds: current 2 and previous 1.6 give
                    // [floor(0.85), ceil(2.25)] = [0, 3]. With no previous record the floor gives
                    // -1, and the minimum is clamped up to 0.
                    minSpeed = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(currentSpeed, previousSpeed) - 0.75f));
                    maxSpeed = Mathf.CeilToInt(Mathf.Max(currentSpeed, previousSpeed) + 0.25f);
                }
                else
                {
                    minSpeed = speedMeterRangeMin;
                    maxSpeed = speedMeterRangeMax;
                }
				Debug.LogWarning("RANGE: [" + minSpeed + "," + maxSpeed +"]");
				
				newRecordMeter.minValue = oldRecordMeter.minValue = minSpeed;
				newRecordMeter.maxValue = oldRecordMeter.maxValue = maxSpeed;

				newRecordMeter.Value = currentSpeed;

				// The old-record meter appears only when a previous record exists.
				if (flashAdaptation.PreviousRecordTimeSeconds > 0)
				{
					oldRecordMeter.Value = previousSpeed;
					oldRecordMeter.gameObject.SetActive(true);
				}
				else
				{
					oldRecordMeter.gameObject.SetActive(false);
				}

				newRecordMeter.SetTextualValue(flashAdaptation.WordPresentationTimeSeconds * 1000f);

				// activeInHierarchy is false when the meter was hidden above.
				if (oldRecordMeter.gameObject.activeInHierarchy)
				{
					oldRecordMeter.SetTextualValue(flashAdaptation.PreviousRecordTimeSeconds * 1000f);
				}

				// The badge needs a previous record to beat, so a first result counted as a new
				// record gets the victory dance but no badge.
				if (flashAdaptation.MadeNewRecord && flashAdaptation.PreviousRecordTimeSeconds > 0)
				{
                    newRecordBadge.SetActive(true);

                    var particles = newRecordBadge.GetComponentInChildren<ParticleSystem>();

                    // The badge and particles use the needle color at 90% brightness with full
                    // opacity.
                    var newRecordParticleColor = newRecordMeter.NeedleColor * 0.9f;
                    newRecordParticleColor.a = 1f;
                    newRecordBadge.GetComponent<Image>().color = newRecordParticleColor;

					GoKitLite.Tween tween = GoKitLite.instance.scaleFrom(newRecordBadge.transform, 1.25f, new Vector3(.001f, .001f, .001f), false);
					tween.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
					tween.setCompletionHandler((tr) => 
					{
						tr.GetComponent<PulseAnimation>().enabled = true;

						particles.transform.SetParent(newRecordMeter.transform, true);
					});
                    
                    var mainParams = particles.main;
                    mainParams.startColor = newRecordParticleColor;
					
					if (newRecordSound != null)
					{
						SoundEngine.Instance.Play(newRecordSound);
					}
					
					yield return wait;
				}
			}
			
            // The record screen stays up for six more seconds before the routine ends.
            yield return new WaitForSeconds(6f);
        }

        /// <summary>
        /// Ignores the fade, destroy and wait arguments and resets the item with no delay.
        /// </summary>
        protected internal override void FadeAndResetTrialItem(GameObject gameObject, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0)
        {
            ResetTrialItemAfterDelay(gameObject, 0);
        }

        /// <summary>
        /// Shows or hides every answer item at once by toggling the items group's canvas; the item
        /// list itself is not used.
        /// </summary>
        public void OnSetTrialItemsVisible(List<BaseTrialObject> items, bool visible)
        {
            var canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = visible;
            }
        }

        /// <summary>
        /// Wraps the click in a BaseEvent whose sender is the clicked object, the form that
        /// ItemClicked in the item behaviour takes.
        /// </summary>
        private void ItemClicked(UITrialObject trialObject)
        {
            game.BaseEvent e = new game.BaseEvent();
            e.sender = trialObject.gameObject;
            itemBehaviour.ItemClicked(e);
        }

        /// <summary>
        /// Two or more clicks on the answer area before the answer panel is shown are reported to
        /// the adaptation as rapid clicking.
        /// </summary>
        public void AnswerAreaClicked(int clickCount)
        {
            if (clickCount >= 2 && !answerPanel.gameObject.activeSelf)
            {
                flashAdaptation.RapidClickingDetected(clickCount);
            }
        }
    }
}
