/*
 * Animates the end-of-level screen: it counts up wrong and then correct answers, rewards coins and
 * potions, and shows and voices one feedback message. ShowSummaryRoutine resets the state, builds
 * feedback candidates, picks one not shown recently and records it in the player's progress, then
 * waits for okPressed before sliding the panel away. Update drives the phases in order: start,
 * wrongAnswers (skipped when there are none), correctAnswers, feedback and end, while the coin
 * count follows the correct slider. okPressed is set by ClosePressed, by Escape, or by Ctrl+T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuateVia.ingame.levelsummary {
	public class LevelSummaryCorrectAndWrong : LevelSummaryBase {
		[SerializeField] private TMP_Text coinsText;
		[SerializeField] private TMP_Text passedText;
		[SerializeField] private GameObject coinsHolder;
		[SerializeField] private TMP_Text correctCountText;
		[SerializeField] private TMP_Text wrongCountText;
		[SerializeField] private GameObject dropCoinModel;
		[SerializeField] private SoundSet landingSounds;
		[SerializeField] private AudioClip wrongSound;
		[SerializeField] private AudioClip correctSound;
		[SerializeField] private AudioClip fanfareSoundEnd;
		[SerializeField] private GameObject endButton;
		[SerializeField] private GameObject ReplayButton;

		[SerializeField] private GameObject potion1;
		[SerializeField] private GameObject potion2;
		/// <summary>
		/// Whether each of the two potions has been activated, so ActivatePotion runs at most once
		/// per potion.
		/// </summary>
		private bool[] potionActive = new bool[2];
		/// <summary>
		/// Coins awarded for the level; the coin counter reaches it when the correct slider reaches
		/// correctCount.
		/// </summary>
		int maxCoins;
		private float timer;
		private bool okPressed;

		// Sliders for learn results on the writing pad
		public Slider correctSlider;
		public Slider wrongSlider;

		private LevelSummaryPhase phase;

		private int correctCount;
		private int wrongCount;

		/// <summary>
		/// Coins already spawned; Update instantiates coins until this matches the displayed coin
		/// count.
		/// </summary>
		private int dropCoinCount;

		/// <summary>
		/// Last whole slider value that played a tick, and the pitch for the next tick; pitch falls
		/// 5% per wrong tick and rises 5% per correct tick.
		/// </summary>
		private int wrongSoundCount;
		private float wrongSoundPitch;
		private int correctSoundCount;
		private float correctSoundPitch;

		/// <summary>
		/// SmoothDamp velocity shared by the slide-in in Update and the slide-out in Hide; each
		/// movement resets it first.
		/// </summary>
		private Vector3 moveInVelocity;

		private enum LevelSummaryPhase { notstarted, start, correctAnswers, wrongAnswers, feedback, end }

		private LevelFeedback selectedFeedback;

		private GameLevel currentLevel;

		/// <summary>
		/// Escape behaves like the end button, so it only takes effect once that button is visible.
		/// </summary>
		private bool OnEscPressed() { ClosePressed();  return true; }

		private void OnEnable() {
			GInput.OnEscapePressedEvent += OnEscPressed;
		}
		private void OnDisable() {
			GInput.OnEscapePressedEvent -= OnEscPressed;
		}

		public void Start() {
			// Show no animation potions if setting is off
			if (ProgressFeedback.CanGetProgress(currentLevel) && (currentLevel == null || currentLevel.moduleSettings.progressType > 0)) {
				// Potions start greyed and half transparent; ActivatePotion later sets them to
				// full color.
				SetPotionImage(potion1);
				SetPotionImage(potion2);
				potion1.GetComponentInChildren<Image>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
				potion2.GetComponentInChildren<Image>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
			}
			else {
				potion1.SetActive(false);
				potion2.SetActive(false);
			}
		}

		public override IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats) {
			this.currentLevel = currentLevel;
			// Starts the panel one parent height above its rest position; the start phase in
			// Update then eases it down to zero.
			transform.localPosition = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);
			moveInVelocity = Vector3.zero;

			endButton.SetActive(false);

			correctSlider.value = 0;
			wrongSlider.value = 0;
			correctCountText.text = "0";
			wrongCountText.text = "0";
			dropCoinCount = 0;

			correctCount = resultStats.answersCorrect;
			wrongCount = resultStats.answersWrong;
			// Both sliders share the total answer count as their maximum so their fills compare; 6
			// correct and 2 wrong gives a maximum of 8 for both.
			correctSlider.maxValue = correctCount + wrongCount;
			wrongSlider.maxValue = correctCount + wrongCount;
			timer = 0;

			wrongSoundCount = 0;
			wrongSoundPitch = 1;
			correctSoundCount = 0;
			correctSoundPitch = 1;

			phase = LevelSummaryPhase.start;

			dropCoinModel.SetActive(false);
			ReplayButton.SetActive(false);

			// AddFeedbacks appends to this list, so it must exist first.
			if (resultStats.feedback == null) {
				resultStats.feedback = new List<LevelFeedback>();
			}

			AddFeedbacks(resultStats);

			selectedFeedback = null;

			// Sorts by descending importance: Critical first, Trivial last. List.Sort is not
			// stable, so the order among equal importances is not guaranteed.
			resultStats.feedback.Sort((a, b) => { return (int)b.importance - (int)a.importance; });

			List<LevelFeedback.LevelFeedbackID> shownFeedback = new List<LevelFeedback.LevelFeedbackID>();
			if (PlayerHandler.CurrentPlayer != null) {
				shownFeedback = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.shownLevelFeedback, new List<LevelFeedback.LevelFeedbackID>());
			}

			foreach (LevelFeedback feedback in resultStats.feedback) {
				// Window of the last showInterval shown ids; with 10 entries and interval 2,
				// indices 9 and 8 are checked. Interval 0 makes start equal Count, so nothing is
				// checked and the feedback is always eligible.
				int start = Mathf.Max(0, shownFeedback.Count - feedback.showInterval);

				bool awaitingReset = false;
				for (int i = shownFeedback.Count - 1; i >= start; i--) {
					if (shownFeedback[i] == feedback.id) {
						awaitingReset = true;
						break;
					}
				}

				// The first candidate in importance order that is absent from its window wins.
				if (!awaitingReset) {
					selectedFeedback = feedback;
					break;
				}
			}

			// If every candidate was shown recently, fall back to the most important one; the list
			// is never empty because AddFeedbacks always adds LevelDone.
			if (selectedFeedback == null) {
				selectedFeedback = resultStats.feedback[0];
			}

			if (selectedFeedback != null) {
				if (PlayerHandler.CurrentPlayer != null) {
					// Records the pick so the window check on later levels can hold it back; the
					// list grows by one with each summary.
					shownFeedback.Add(selectedFeedback.id);
					PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.shownLevelFeedback, shownFeedback);
				}

				string text = string.Empty;
				// Joins the fragments with single spaces, for example a praise phrase followed by
				// the level-done sentence.
				for (int i = 0; i < selectedFeedback.texts.Count; i++) {
					if (i > 0) {
						text += " ";
					}
					text += selectedFeedback.texts[i];
				}

				passedText.text = text;
			}
			else {
				passedText.text = Language.Get("level_passed");
				Debug.LogError("No feedback, shouldn't happen");
			}

			if (PlayerHandler.CurrentPlayer != null) {
				// Matches the player's upper-case letter setting.
				if (PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.UPPER) {
					passedText.text = passedText.text.ToUpperInvariant();
				}
			}

			coinsText.text = "0";
			maxCoins = resultStats.rewardCoins;
			coinsHolder.SetActive(true);

			// Polls every quarter second until ClosePressed, Escape or Ctrl+T sets okPressed.
			while (!okPressed) {
				yield return new WaitForSeconds(0.25f);
			}

			// Hide runs on its own until the panel is off screen and then destroys it; this
			// routine returns after half a second.
			StartCoroutine(Hide());

			yield return new WaitForSeconds(0.5f);
		}

		private IEnumerator Hide() {
			Vector3 target = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);
			moveInVelocity = Vector3.zero;
			while ((transform.localPosition - target).sqrMagnitude > 0.01f) {
				transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
				yield return null;
			}
			// Destroys the summary once it is within 0.1 units of the off-screen target.
			Destroy(gameObject);
		}

		/// <summary>
		/// Builds the candidate feedback list; LevelDone is always added, so the list is never
		/// empty afterwards.
		/// </summary>
		private static void AddFeedbacks(LevelResultStats resultStats) {
			LevelFeedback levelDoneFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.LevelDone, 1);
			levelDoneFeedback.importance = LevelFeedback.LevelFeedbackImportance.Trivial;
			levelDoneFeedback.AddGenericGood();
			levelDoneFeedback.AddText(Language.Get("feedback_levelDone"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "leveldone"));
			resultStats.feedback.Add(levelDoneFeedback);

			// Fraction correct; 6 correct and 4 wrong gives 0.6, which is below the 0.65
			// threshold.
			float correctness = ((float)resultStats.answersCorrect / (resultStats.answersCorrect + resultStats.answersWrong));
			float goodMedianAnswerTime = 2.5f;
			float goodCorrectness = 0.65f;
			// NoRush fires on more than one speed click, or on low correctness with a median
			// answer time under 2.5 seconds.
			if (resultStats.speedClickedCount > 1 || (correctness < goodCorrectness && resultStats.medianAnswerTime < goodMedianAnswerTime)) {
				LevelFeedback noRushFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.NoRush, 2);
				noRushFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
				noRushFeedback.AddText(Language.Get("feedback_noRush"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "norush"));
				resultStats.feedback.Add(noRushFeedback);
			}

			// Low correctness with slow answers is instead compared against the accuracy of an
			// earlier log.
			if (correctness < goodCorrectness && resultStats.medianAnswerTime > goodMedianAnswerTime) {
				float lastAccuracy = 1;
				if (PlayerHandler.CurrentPlayer != null) {
					var logs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
					// Uses the entry before the last one. With one log or none, lastAccuracy stays
					// 1, so correctness (below 0.65 here) cannot exceed it and
					// PracticeMakesPerfect is chosen.
					if (logs.Count > 1) {
						var lastLog = logs[logs.Count - 2];
						lastAccuracy = ((float)lastLog.GetCorrectTrialCount() / lastLog.trials.Count);
					}
				}
				if (correctness > lastAccuracy) {
					// Interval 0 means the shown history never holds this message back.
					LevelFeedback betterFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.BetterThanLastTime, 0);
					betterFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
					betterFeedback.AddGenericGood();
					betterFeedback.AddText(Language.Get("feedback_betterThanLastTime"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "better_than_last"));
					resultStats.feedback.Add(betterFeedback);
				}
				else {
					LevelFeedback keepOnPracticingFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.PracticeMakesPerfect, 1);
					keepOnPracticingFeedback.importance = LevelFeedback.LevelFeedbackImportance.Trivial;
					keepOnPracticingFeedback.AddGenericGood();
					keepOnPracticingFeedback.AddText(Language.Get("feedback_practiceMakesPerfect"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "practice_makes_perfect"));
					resultStats.feedback.Add(keepOnPracticingFeedback);
				}
			}

			// Alert checks need a current player. Both letter-case alerts are checked, but the
			// second call returns at once if HasFeedback reports a LetterMistake already added.
			if (PlayerHandler.CurrentPlayer != null) {
				HandleLetterMistakeAlert("letterMistakes", resultStats);
				HandleLetterMistakeAlert("letterMistakesLower", resultStats);

				if (MadeReverseMistakeInLastLevel(resultStats)) {
					LevelFeedback reverseReadingFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.ReverseReading, 1);
					reverseReadingFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
					Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert("reverseReading");
					// Raised to Critical when the alert level is above Normal, so it sorts ahead
					// of the Normal and Trivial candidates.
					if (alert != null && (int)alert.AlertLevel > (int) AlertLevel.Normal) {
						reverseReadingFeedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
					}
					reverseReadingFeedback.AddText(Language.Get("feedback_reverseReading"),
						ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "reversereading"));
					resultStats.feedback.Add(reverseReadingFeedback);
				}

				if (MadeDurationMistakeInLastLevel(resultStats)) {
					LevelFeedback doubleLetterFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.Duration, 1);
					doubleLetterFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
					Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert("doubleLetter");
					if (alert != null && (int)alert.AlertLevel > (int) AlertLevel.Normal) {
						doubleLetterFeedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
					}
					doubleLetterFeedback.AddText(Language.Get("feedback_duration"),
						ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "duration"));
					resultStats.feedback.Add(doubleLetterFeedback);
				}
			}
		}

		/// <summary>
		/// True if any wrong, non-null answer is a double-letter distractor of its target.
		/// </summary>
		private static bool MadeDurationMistakeInLastLevel(LevelResultStats resultStats) {
			foreach (var trial in resultStats.log.trials) {
				if (!trial.answerWasCorrect && trial.answer != null && FinnishWordDistractorGenerator.isDoubleLetterDistractor(trial.target, trial.answer)) {
					return true;
				}
			}
			return false;
		}
		
		private static void HandleLetterMistakeAlert(string type, LevelResultStats resultStats) {
			if (resultStats.HasFeedback(LevelFeedback.LevelFeedbackID.LetterMistake)) {
				return;
			}
			
			var letterMistakeAlert = PlayerHandler.CurrentPlayer.Alerts.GetAlert(type) as LetterMistakesAlert;
			if (letterMistakeAlert != null) {
				// Each alert entry pairs a letter with the letter it was confused with. An entry
				// counts if either of them appears as the target or answer of a wrong trial in
				// this level, so several entries can add several LetterMistake feedbacks.
				for (int alertMistakeIndex = 0; alertMistakeIndex < letterMistakeAlert.Mistakes.Count; alertMistakeIndex++) {
					var mistakeLetter = letterMistakeAlert.Mistakes[alertMistakeIndex].letter;
					var mistake = letterMistakeAlert.Mistakes[alertMistakeIndex].mistake;
					if (MadeMistakeInLastLevel(mistakeLetter, resultStats) || MadeMistakeInLastLevel(mistake, resultStats)) {
						LevelFeedback letterMistakeFeedback =
							new LevelFeedback(LevelFeedback.LevelFeedbackID.LetterMistake, 2);
						letterMistakeFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
						if ((int)letterMistakeAlert.AlertLevel > (int) AlertLevel.Normal) {
							letterMistakeFeedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
						}

						// The localized text receives the two letters as format arguments 0 and 1.
						letterMistakeFeedback.AddText(string.Format(Language.Get("feedback_letterMistake"), mistakeLetter, mistake),
							ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake0"));

						// Sounds now outnumber texts. The spoken order is intro, first letter,
						// joiner, second letter, closing, and PlaySound queues all five.
						letterMistakeFeedback.sounds.Add(TrialItem.FindItemSound(mistakeLetter));
						letterMistakeFeedback.sounds.Add(ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake1"));
						letterMistakeFeedback.sounds.Add(TrialItem.FindItemSound(mistake));
						letterMistakeFeedback.sounds.Add(ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake2"));

						resultStats.feedback.Add(letterMistakeFeedback);
					}
				}
			}
		}

		private static bool MadeReverseMistakeInLastLevel(LevelResultStats resultStats) {
			foreach (var trial in resultStats.log.trials) {
				if (!trial.answerWasCorrect && trial.answer != null && ReverseReadingAlertProcessor.IsReversedAnswer(trial.target, trial.answer)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares whole strings, so a letter matches only a target or answer exactly equal to it.
		/// </summary>
		private static bool MadeMistakeInLastLevel(string letter, LevelResultStats resultStats) {
			foreach (var trial in resultStats.log.trials) {
				if (!trial.answerWasCorrect && trial.answer != null) {
					if (trial.target == letter || trial.answer == letter) {
						return true;
					}
				}
			}
			return false;
		}

		private void Update() {
			if ((GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl))) {
				if (GInput.GetKeyDown(KeyCode.T)) {
					okPressed = true;
				}
			}

			// Slider fill speed in units per second; 8 answers give 1 + 8 × 0.125 = 2, so a full
			// slider of 8 fills in about 4 seconds.
			float speedModifier = 1f + (correctCount + wrongCount) * 0.125f; 

			switch (phase) {
				case LevelSummaryPhase.notstarted:
					return;

				case LevelSummaryPhase.start:
					timer += Time.deltaTime;
					Vector3 target = new Vector3(0, 0, 0);
					transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);

					// Once the panel is nearly at rest, the wrong answers phase comes first if
					// there are any, and voicing of the selected feedback starts.
					if ((transform.localPosition - target).sqrMagnitude < 0.001f) {
						timer = 0;
						if(wrongCount > 0)
						{
							phase = LevelSummaryPhase.wrongAnswers;
						}
						else
						{
							phase = LevelSummaryPhase.correctAnswers;
						}
						PlaySound();
					}
					break;

				case LevelSummaryPhase.wrongAnswers:
					if (wrongSlider.value < wrongCount) {
						wrongSlider.value += Time.deltaTime * speedModifier;
					}

					// Clamps the overshoot from the last frame's increment.
					if (wrongSlider.value > wrongCount) {
						wrongSlider.value = wrongCount;
					}

					// Holds for one second after the fill completes before moving to the next
					// phase.
					if (wrongSlider.value >= wrongCount) {
						timer += Time.deltaTime;
						if (timer > 1f) {
							timer = 0;
							phase = LevelSummaryPhase.correctAnswers;
						}
					}

					// Plays a tick each time the slider crosses a whole number.
					if (wrongSoundCount < (int)wrongSlider.value) {
						wrongSoundCount = (int) wrongSlider.value;
						wrongSoundPitch *= 0.95f;
						SoundEngine.Instance.Play(wrongSound, 0.15f, wrongSoundPitch);
					}
					wrongCountText.SetText("{0}", (int)wrongSlider.value);

					break;

				case LevelSummaryPhase.correctAnswers:
					if (correctSlider.value < correctCount) {
						correctSlider.value += Time.deltaTime * speedModifier;
					}

					if (correctSlider.value > correctCount) {
						correctSlider.value = correctCount;
					}

					if (ProgressFeedback.CanGetProgress(currentLevel) && (currentLevel == null || currentLevel.moduleSettings.progressType > 0)) {
						// Potions fill at 60% and 80% of the total; with 8 answers that needs over
						// 4.8 and 6.4 correct, so 5 correct earns one potion and 7 earn both.
						if (!potionActive[0] && correctSlider.normalizedValue > 0.6f) {
							// Queue potion intro before first potion is filled
							GameHandler.Instance.QueueModule(SceneName.ProgressPotion);

							ActivatePotion(potion1, 0);
						}
						if (!potionActive[1] && correctSlider.normalizedValue > 0.8f) {
							ActivatePotion(potion2, 1);
						}
					}
					if (correctSlider.value >= correctCount) {
						timer += Time.deltaTime;
						if (timer > 1f) {
							timer = 0;
							phase = LevelSummaryPhase.feedback;
						}
					}
					if (correctSoundCount < (int)correctSlider.value) {
						correctSoundCount = (int)correctSlider.value;
						correctSoundPitch *= 1.05f;
						SoundEngine.Instance.Play(correctSound, 0.15f, correctSoundPitch);
					}
					correctCountText.SetText("{0}", (int)correctSlider.value);
					break;

				// Runs once: after the switch to end no case matches, while the coin logic below
				// still runs every frame.
				case LevelSummaryPhase.feedback:
					if (fanfareSoundEnd != null) {
						SoundEngine.Instance.Play(fanfareSoundEnd);
					}
					phase = LevelSummaryPhase.end;
					endButton.SetActive(true);
					break;
			}

			// Coins scale with the correct slider's progress; 3 of 6 filled with 10 maximum coins
			// gives 5. With no correct answers, no coins are shown.
			int coins = correctCount > 0 ? Mathf.Min((int)(correctSlider.value / correctCount * maxCoins), maxCoins) : 0;
			coinsText.SetText("{0}", coins);

			// Spawns one physics coin per newly earned coin, each with a landing sound delayed
			// half a second.
			while (dropCoinCount < coins) {
				GameObject go = GameObject.Instantiate(dropCoinModel);
				go.transform.SetParent(dropCoinModel.transform.parent, true);
				go.transform.position = dropCoinModel.transform.position + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), 0, 0);
				go.transform.localScale = dropCoinModel.transform.localScale;
				go.transform.rotation = UnityEngine.Random.rotation;
				go.GetComponent<Rigidbody>().angularVelocity = new Vector3(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f));
				go.SetActive(true);

				StartCoroutine(PlayCoinSound(0.5f));

				dropCoinCount++;
			}
		}

		/// <summary>
		/// Adds progress under the level's progress type, or type 0 when there is no level.
		/// </summary>
		private void ActivatePotion(GameObject potion, int index) {
			potionActive[index] = true;
			potion.SetActive(true);
			potion.GetComponentInChildren<Animation>().Play();
			potion.GetComponentInChildren<AudioSource>().Play();
			potion.GetComponentInChildren<Image>().color = new Color(1f, 1f, 1f);
			if (currentLevel != null) {
				ProgressFeedbackModule.AddProgress(currentLevel.moduleSettings.progressType);
			}
			else {
				ProgressFeedbackModule.AddProgress(0);
			}
		}

		private void SetPotionImage(GameObject potion) {
			var potionIcon = global::ProgressFeedback.GetProgressIcon(currentLevel);
			if (potionIcon != null) {
				potion.GetComponentInChildren<Image>().sprite = potionIcon;
			}
		}

		private IEnumerator PlayCoinSound(float delay) {
			yield return new WaitForSeconds(delay);
			SoundEngine.Instance.Play(landingSounds, 0.15f, UnityEngine.Random.Range(0.9f, 1.1f));
		}

		/// <summary>
		/// Replays only when the sound queue is empty, so repeated presses do not queue the clips
		/// again.
		/// </summary>
		public void ReplaySound() {
			if (SoundEngine.Instance.IsQueueEmpty()) {
				PlaySound();
			}
		}

		private void PlaySound() {
			if (selectedFeedback.sounds.Count > 0) {
				try {
					// The completion callback shows the replay button; exceptions thrown while
					// queuing are logged.
					SoundEngine.Instance.LoadAndQueueSounds(selectedFeedback.sounds, (a) => { if (ReplayButton != null) { ReplayButton.SetActive(true); } }, null, 0, 0.1f);
				}
				catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Acts only while the end button is visible, which happens after the feedback phase;
		/// hiding the button stops repeated presses.
		/// </summary>
		public void ClosePressed() {
			if (endButton.activeInHierarchy) {
				okPressed = true;
				endButton.SetActive(false);
			}
		}
	}
}
