/*
 * Shows an end-of-level summary panel. It slides in from above, counts up the wrong answers and
 * then the correct answers on two sliders with ticking sounds, drops physics coins in step with
 * the correct count, lights progress potions and shows one chosen feedback message.
 * ShowRewardRoutine resets all state, builds candidate feedback with AddFeedbacks and the
 * trial-log checks, picks one message and then polls okPressed. Update moves through the phases
 * from start to end and shows the end button at the end. ClosePressed, Escape or Ctrl+T set
 * okPressed, and Hide then slides the panel away and destroys this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.levels;
using QuateVia.ingame;
using UnityEngine.UI;
using QuateVia.sound;
using QuateVia.player;
using UnityEngine.SceneManagement;
using QuateVia.player.alerts;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.Protobuf.Logging;
using System;
using TMPro;
using Localization;

public class LevelSummaryCorrectAndWrong : LevelSummaryBase
{
	/// <summary>
	/// Update moves through these phases in order: start, then wrongAnswers (only when wrongCount
	/// &gt; 0), then correctAnswers, feedback and end. In notstarted, Update returns before doing
	/// anything.
	/// </summary>
	private enum LevelSummaryPhase
	{
		notstarted,
		start,
		correctAnswers,
		wrongAnswers,
		feedback,
		end
	}

	[SerializeField]
	private TMP_Text coinsText;
	[SerializeField]
	private TMP_Text passedText;

    [SerializeField]
    private GameObject coinsHolder;

   
    [SerializeField]
    private TMP_Text correctCountText;
    [SerializeField]
    private TMP_Text wrongCountText;

    [SerializeField] 
	private GameObject dropCoinModel;

	[SerializeField] private SoundSet landingSounds;
	[SerializeField]
	private AudioClip wrongSound;
	[SerializeField]
	private AudioClip correctSound;
	[SerializeField]
	private AudioClip fanfareSoundEnd;
 
	[SerializeField]
	private GameObject endButton;
    [SerializeField]
    private GameObject ReplayButton;

	/// <summary>
	/// Taken from resultStats.rewardCoins; the coin counter never shows more than this.
	/// </summary>
	private int maxCoins;
	/// <summary>
	/// Shared by the phases: it counts time during the slide-in, which is reset on arrival, and the
	/// one-second hold after each slider fills.
	/// </summary>
	private float timer = 0;
	private LevelSummaryPhase phase = LevelSummaryPhase.notstarted;

	public Slider correctSlider;
	public Slider wrongSlider;
	
	private int correctCount;
	private int wrongCount;

	/// <summary>
	/// Number of coin copies spawned so far; Update spawns more until this equals the coin count on
	/// display.
	/// </summary>
	private int dropCoinCount;

	/// <summary>
	/// Each count holds the last whole slider value that played a tick. The pitch falls 5% per
	/// wrong tick and rises 5% per correct tick.
	/// </summary>
	private int wrongSoundCount;
	private float wrongSoundPitch;
	private int correctSoundCount;
	private float correctSoundPitch;

	/// <summary>
	/// Polled every 0.25 s by ShowRewardRoutine; setting it starts the hide sequence.
	/// </summary>
	private bool okPressed = false;

	/// <summary>
	/// SmoothDamp velocity shared by the slide-in in Update and the slide-out in Hide, so it is
	/// zeroed before each movement.
	/// </summary>
	private Vector3 moveInVelocity;

    // progress feedback
    [SerializeField]
    private GameObject potion1;
    [SerializeField]
    private GameObject potion2;

    /// <summary>
    /// One flag per potion, so each potion activates at most once. ShowRewardRoutine does not reset
    /// these flags.
    /// </summary>
    private bool[] potionActive = new bool[2];

	/// <summary>
	/// Chosen in ShowRewardRoutine before the start phase begins; PlaySound reads its sounds.
	/// </summary>
	private LevelFeedback selectedFeedback;

    private GameLevel currentLevel;

	/// <summary>
	/// Escape goes through ClosePressed, so it only closes the panel once the end button is
	/// showing.
	/// </summary>
	private bool OnEscPressed() {
		ClosePressed();
		return true;
	}

	/// <summary>
	/// The subscription is paired with the removal in OnDisable, so a disabled panel ignores
	/// Escape.
	/// </summary>
	private void OnEnable() {
		GInput.OnEscapePressedEvent += OnEscPressed;
	}

	private void OnDisable() {
		GInput.OnEscapePressedEvent -= OnEscPressed;
	}

    /// <summary>
    /// Potions are hidden when no progress can be had, or when a known level's progress type is
    /// None; a null currentLevel passes the second test. Otherwise they get the progress icon and
    /// are dimmed to half-transparent grey until ActivatePotion turns them full white. Update
    /// checks the same condition before activating them.
    /// </summary>
    public void Start()
    {
        if (ProgressFeedback.CanGetProgress(currentLevel) == false ||
            (currentLevel != null && currentLevel.moduleSettings.progressType == LevelSettings.ModuleSettings.ProgressType.None))
        {
            potion1.SetActive(false);
            potion2.SetActive(false);
        }
        else
        {
            SetPotionImage(potion1);
            SetPotionImage(potion2);

            // set the potions less visible so that its easy to notice that they become visible soon?
            potion1.GetComponentInChildren<Image>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
            potion2.GetComponentInChildren<Image>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
        }
    }

	public override IEnumerator ShowRewardRoutine(GameLevel currentLevel, LevelResultStats resultStats)
	{
        this.currentLevel = currentLevel;
		// Puts the panel one parent-height above its rest position, so the start phase slides it
		// down to the origin.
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
		
		// Both sliders share the total answer count as maximum, so their fill lengths compare
		// directly. For example, 6 correct and 2 wrong give a maximum of 8, and the correct slider
		// ends three-quarters full.
		correctSlider.maxValue = correctCount + wrongCount;
		wrongSlider.maxValue = correctCount + wrongCount;
		
		timer = 0;
		wrongSoundCount = 0;
		wrongSoundPitch = 1f;
		correctSoundCount = 0;
		correctSoundPitch = 1f;
		
		phase = LevelSummaryPhase.start;
		dropCoinModel.SetActive(false);
        ReplayButton.SetActive(false);
		
		// A null list is replaced so AddFeedbacks has something to add to.
		if(resultStats.feedback == null) {
			resultStats.feedback = new List<LevelFeedback>();
		}
		AddFeedbacks(resultStats);
		selectedFeedback = null;
		// Sorts with the higher importance value first; candidates are then tried in that order.
		resultStats.feedback.Sort(
			delegate(LevelFeedback a, LevelFeedback b) {
				return b.importance - a.importance;
			}
		);
		// Find first feedback which hasn't shown in passedInterval last passes
		{
			// The feedback history is read from player progress; without a player it stays empty
			// and the first candidate wins.
			List<LevelFeedback.LevelFeedbackID> shownLevelFeedback = new List<LevelFeedback.LevelFeedbackID>();
			if (PlayerHandler.CurrentPlayer != null) {
				shownLevelFeedback = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.shownLevelFeedback, new List<LevelFeedback.LevelFeedbackID>());
			}
			foreach (LevelFeedback f in resultStats.feedback) {
				// A feedback counts as recent if its id is among the last showInterval history
				// entries. For example, with history [LevelDone, NoRush, LevelDone], NoRush with
				// interval 2 checks indices 2 and 1, finds NoRush at index 1 and is skipped.
				int startIndex = Mathf.Max(0, shownLevelFeedback.Count - f.showInterval);
				bool shown = false;
				for (int i = shownLevelFeedback.Count - 1; i >= startIndex; --i) {
					if (shownLevelFeedback[i] == f.id) {
						shown = true;
					}
				}
				if (!shown) {
					selectedFeedback = f;
					break;
				}
			}
			// AddFeedbacks always adds the LevelDone entry, so the list has at least one item
			// here.
			if (selectedFeedback == null) {
				// Couldn't find anything, use the highest importance?
				selectedFeedback = resultStats.feedback[0];
			}
			if (selectedFeedback != null) {
				if (PlayerHandler.CurrentPlayer != null) {
					// The history grows by one id per summary and is saved with Normal importance;
					// nothing here trims it.
					shownLevelFeedback.Add(selectedFeedback.id);
					PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.shownLevelFeedback, shownLevelFeedback, DataChangeImportance.Normal);
				}
				// The feedback's text parts are joined with single spaces.
				string text = string.Empty;
				for (int i = 0; i < selectedFeedback.texts.Count; ++i) {
					if (i > 0) {
						text += " ";
					}
					text += selectedFeedback.texts[i];
				}
				passedText.text = text;
			} else {
				passedText.text = Language.Get("level_passed");
				Debug.LogError("No feedback, shouldn't happen");
			}
		}
		// The message is upper-cased with the invariant culture when the player's letter case is
		// UpperCase.
		if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.UpperCase) {
			passedText.text = passedText.text.ToUpperInvariant();
		}
		coinsText.text = "0";
		maxCoins = resultStats.rewardCoins;
		coinsHolder.SetActive(true);
		
		while(!okPressed) {
			yield return new WaitForSeconds(0.25f);
		}
		// Hide runs as its own coroutine on this component; this routine ends half a second later
		// while the slide-out continues.
		StartCoroutine(Hide());
		yield return new WaitForSeconds(0.5f);
	}

	/// <summary>
	/// Slides back to the parent-height position with 0.25 s smoothing until within 0.1 units
	/// (squared distance 0.01), then destroys this component but not its GameObject.
	/// </summary>
	private IEnumerator Hide() {
		Vector3 target = new Vector3(0f, transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		moveInVelocity = Vector3.zero;
		while((transform.localPosition - target).sqrMagnitude > 0.01f) {
			transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
			yield return null;
		}
		Destroy(this);
	}

	/// <summary>
	/// Always adds LevelDone. Accuracy is correct / (correct + wrong); with no answers it is 0/0 =
	/// NaN, every comparison against it is false, and only the speedClickedCount test can still add
	/// NoRush.
	/// </summary>
	private static void AddFeedbacks(LevelResultStats resultStats) {
		LevelFeedback levelDoneFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.LevelDone, 1);
		levelDoneFeedback.importance = LevelFeedback.LevelFeedbackImportance.Trivial;
		levelDoneFeedback.AddGenericGood();
		levelDoneFeedback.AddText(Language.Get("feedback_levelDone"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "leveldone"));
		resultStats.feedback.Add(levelDoneFeedback);
		
		float accuracy = (float)resultStats.answersCorrect / (float)(resultStats.answersCorrect + resultStats.answersWrong);
		float speedReq = 2.5f;
		float accReq = 0.65f;
		// NoRush is added when the speed button was clicked more than once, or when accuracy is
		// under 65% with a median answer time under 2.5 s. For example, 5 of 10 correct (0.5) with
		// a 1.8 s median gives NoRush.
		if(resultStats.speedClickedCount > 1 || (accuracy < accReq && resultStats.medianAnswerTime < speedReq)) {
			LevelFeedback noRushFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.NoRush, 2);
			noRushFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
			noRushFeedback.AddText(Language.Get("feedback_noRush"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "norush"));
			resultStats.feedback.Add(noRushFeedback);
		}
		// This branch covers slow but inaccurate play; a median of exactly 2.5 s matches neither
		// this branch nor the NoRush time test. The accuracy is compared with the log before the
		// latest one (index Count - 2). previousAccuracy defaults to 1.0, so without a player or
		// earlier logs the result is always PracticeMakesPerfect. For example, 0.5 now against 3
		// of 10 before gives BetterThanLastTime.
		if(accuracy < accReq && resultStats.medianAnswerTime > speedReq) {
			float previousAccuracy = 1.0f;
			if(PlayerHandler.CurrentPlayer != null) {
				List<ProtoMiniLog> miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
				if(miniLogs.Count > 1) {
					ProtoMiniLog previousLog = miniLogs[miniLogs.Count - 2];
					previousAccuracy = (float)(previousLog.GetCorrectTrialCount()) / previousLog.trials.Count;
				}
			}
			if(accuracy > previousAccuracy) {
				LevelFeedback betterThanLastTimeFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.BetterThanLastTime, 0);
				betterThanLastTimeFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
				betterThanLastTimeFeedback.AddGenericGood();
				betterThanLastTimeFeedback.AddText(Language.Get("feedback_betterThanLastTime"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "better_than_last"));
				resultStats.feedback.Add(betterThanLastTimeFeedback);
			}
			else {
				LevelFeedback practiceFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.PracticeMakesPerfect, 1);
				practiceFeedback.importance = LevelFeedback.LevelFeedbackImportance.Trivial;
				practiceFeedback.AddGenericGood();
				practiceFeedback.AddText(Language.Get("feedback_practiceMakesPerfect"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "practice_makes_perfect"));
				resultStats.feedback.Add(practiceFeedback);
			}
		}
		// HandleLetterMistakeAlert returns early once a LetterMistake entry exists, so the
		// lowercase check adds entries only when the first call added none.
		if(PlayerHandler.CurrentPlayer != null) {
			HandleLetterMistakeAlert("letterMistakes", resultStats);
			HandleLetterMistakeAlert("letterMistakesLower", resultStats);
			// Normal feedback, can be overwritten if other feedback is more relevant
			if(MadeReverseMistakeInLastLevel(resultStats)) {
				LevelFeedback reversedReadingFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.ReverseReading, 1);
				reversedReadingFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
				Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert("reverseReading");
				// The feedback becomes Critical when the player's matching alert is above the
				// Beginner threshold.
				if(alert != null && alert.AlertLevel > Alert.AlertThreshold.Beginner) {
					reversedReadingFeedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
				}
				reversedReadingFeedback.AddText(Language.Get("feedback_reverseReading"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "reversereading"));
				resultStats.feedback.Add(reversedReadingFeedback);
			}
			if(MadeDurationMistakeInLastLevel(resultStats)) {
				LevelFeedback durationFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.Duration, 1);
				durationFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
				Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert("doubleLetter");
				if(alert != null && alert.AlertLevel > Alert.AlertThreshold.Beginner) {
					durationFeedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
				}
				durationFeedback.AddText(Language.Get("feedback_duration"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "duration"));
				resultStats.feedback.Add(durationFeedback);
			}
		}
	}

	/// <summary>
	/// Returns true at the first wrong trial with a non-null answer that the double-letter
	/// distractor check accepts. Trials without an answer are ignored.
	/// </summary>
	private static bool MadeDurationMistakeInLastLevel(LevelResultStats resultStats) {
		foreach(ProtoMiniLogTrial t in resultStats.log.trials) {
			if(!t.answerWasCorrect && t.answer != null) {
				if(FinnishWordDistractorGenerator.isDoubleLetterDistractor(t.target, t.answer) == true) {
					return true;
				}
			}
		}
		return false;
	}

	// Type is either letterMistakes or letterMistakesLower
	private static void HandleLetterMistakeAlert(string type, LevelResultStats resultStats) {
		if(resultStats.HasFeedback(LevelFeedback.LevelFeedbackID.LetterMistake)) {
			return;
		}

		Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert(type);
		if (alert != null) {
			LetterMistakesAlert letterMistakesAlert = alert as LetterMistakesAlert;
			for (int j = 0; j < letterMistakesAlert.Mistakes.Count; ++j) {
				string letter = letterMistakesAlert.Mistakes[j].letter;
				string mistake = letterMistakesAlert.Mistakes[j].mistake;
				if (MadeMistakeInLastLevel(letter, resultStats) || MadeMistakeInLastLevel(mistake, resultStats)) {
					LevelFeedback letterFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.LetterMistake, 2);
					letterFeedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
					if (alert.AlertLevel > Alert.AlertThreshold.Beginner) {
						letterFeedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
					}
					// The format arguments are the letter and then the mistake.
					letterFeedback.AddText(string.Format(Language.Get("feedback_letterMistake"), letter, mistake), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake0"));
					// Appended in the order letter sound, second clip, mistake sound, third clip,
					// so playback interleaves the spoken items with the fixed clips.
					letterFeedback.sounds.Add(TrialItem.FindItemSound(letter));
					letterFeedback.sounds.Add(ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake1"));
					letterFeedback.sounds.Add(TrialItem.FindItemSound(mistake));
					letterFeedback.sounds.Add(ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake2"));
					resultStats.feedback.Add(letterFeedback);
				}
			}
		}
	}

	/// <summary>
	/// Same scan as the duration check, but using the reversed-reading test on target and answer.
	/// </summary>
	private static bool MadeReverseMistakeInLastLevel(LevelResultStats resultStats) {
		foreach(ProtoMiniLogTrial t in resultStats.log.trials) {
			if(!t.answerWasCorrect && t.answer != null) {
				if(ReverseReadingAlertProcessor.IsReversedAnswer(t.target, t.answer) == true) {
					return true;
				}
			}
		}
		return false;
	}
		
	/// <summary>
	/// Exact string match against a trial's target or answer, counted only for wrong trials that
	/// have an answer.
	/// </summary>
	private static bool MadeMistakeInLastLevel(string letter, LevelResultStats resultStats) {
		foreach(ProtoMiniLogTrial t in resultStats.log.trials) {
			if(!t.answerWasCorrect && t.answer != null) {
				if(t.target == letter || t.answer == letter) {
					return true;
				}
			}
		}
		return false;
	}

	void Update() {
		// Ctrl+T sets okPressed directly in any phase, without waiting for the end button.
		if(GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl)) {
			if(GInput.GetKeyDown(KeyCode.T)) {
				okPressed = true;
			}
		}

		// Slider units per second. For example, 6 correct and 2 wrong give 1 + 8 × 0.125 = 2 per
		// second, so the correct slider takes about 3 s.
		float countUpSpeed = 1 + (correctCount + wrongCount) * 0.125f;

		switch(phase) {
			case LevelSummaryPhase.notstarted:
				return;
			case LevelSummaryPhase.start:
				timer += Time.deltaTime;
				{
					Vector3 target = new Vector3(0, 0);
					transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
					// Once within about 0.03 units of the origin (squared distance 0.001), the
					// phase advances and the selected feedback's sounds start.
					if((transform.localPosition - target).sqrMagnitude < 0.001f) {
						timer = 0;
						if(wrongCount > 0) {
							phase = LevelSummaryPhase.wrongAnswers;
                        }
                        else {
							phase = LevelSummaryPhase.correctAnswers;
                        }
						PlaySound();
					}
				}
				break;
			case LevelSummaryPhase.wrongAnswers:
				// The slider climbs and is clamped to the count. After it is full, the phase waits
				// one second before moving on.
				if(wrongSlider.value < wrongCount) {
					wrongSlider.value += Time.deltaTime * countUpSpeed;
				}
				if(wrongSlider.value > wrongCount) {
					wrongSlider.value = wrongCount;
				}

				if(wrongSlider.value >= wrongCount) {
					timer += Time.deltaTime;
					if(timer > 1)
					{
						timer = 0;
						phase = LevelSummaryPhase.correctAnswers;
                    }
				}
				// A tick plays whenever the whole part of the value rises, with pitch 0.95 after
				// the first and 0.9025 after the second. If one frame crosses two whole numbers,
				// only one tick plays.
				if(wrongSoundCount < (int)wrongSlider.value) {
					wrongSoundCount = (int)wrongSlider.value;
					wrongSoundPitch *= 0.95f;
					SoundEngine.Instance.Play(wrongSound, 0.15f, wrongSoundPitch);
				}
				wrongCountText.text = ((int)wrongSlider.value).ToString();
				break;
			case LevelSummaryPhase.correctAnswers:
				if(correctSlider.value < correctCount) {
					correctSlider.value += Time.deltaTime * countUpSpeed;
				}
				if(correctSlider.value > correctCount) {
					correctSlider.value = correctCount;
				}

                // Uses the same condition as Start. normalizedValue is measured against the total
                // answers, so with 6 of 8 correct (0.75) only the first potion lights; both need
                // more than 80% correct.
                if (ProgressFeedback.CanGetProgress(currentLevel) && (currentLevel == null || currentLevel.moduleSettings.progressType != LevelSettings.ModuleSettings.ProgressType.None))
                {
                    if (potionActive[0] == false && correctSlider.normalizedValue > 0.6f)
                    {
                        // prevent progressfeedbackmodule unload as there might be a short period when its not loaded
                        GameHandler.Instance.QueueModule(SceneName.ProgressFeedback);

                        ActivatePotion(potion1, 0);
                    }

                    if (potionActive[1] == false && correctSlider.normalizedValue > 0.8f)
                    {
                        ActivatePotion(potion2, 1);

                    }
                }

                if (correctSlider.value >= correctCount) {
					timer += Time.deltaTime;
					if(timer > 1)
					{
						timer = 0;
						phase = LevelSummaryPhase.feedback;
					}
				}
				// Pitch rises by 5% per tick, the opposite of the wrong-answer ticks.
				if(correctSoundCount < (int)correctSlider.value) {
					correctSoundCount = (int)correctSlider.value;
					correctSoundPitch *= 1.05f;
					SoundEngine.Instance.Play(correctSound, 0.15f, correctSoundPitch);
				}

				correctCountText.text = ((int)correctSlider.value).ToString();
				break;
			// Runs for a single frame. End has no case, so after this only the coin update below
			// runs each frame.
			case LevelSummaryPhase.feedback:
				if(fanfareSoundEnd != null) {
					SoundEngine.Instance.Play(fanfareSoundEnd);
				}
				phase = LevelSummaryPhase.end;
				endButton.SetActive(true);
				break;
		}
		// The coin count follows the correct slider's progress, capped at maxCoins and 0 when
		// nothing is correct. For example, maxCoins 10, correctCount 4 and slider value 2.5 give
		// (int)(0.625 × 10) = 6.
		int numShowCoinsInCounter = correctCount > 0 ? Mathf.Min((int)(correctSlider.value / (float)correctCount * maxCoins), maxCoins) : 0;

        coinsText.SetText("{0}", numShowCoinsInCounter);

		float coinSpinSpeed = 100;
		// Spawns enough coins to catch up with the counter. Each clone copies the template's
		// parent, position and scale, gets a random rotation and a random spin of up to ±100 per
		// axis, and is activated only after setup because the template was deactivated. The
		// template must carry a Rigidbody.
		while(dropCoinCount < numShowCoinsInCounter) {
			GameObject go = Instantiate(dropCoinModel) as GameObject;
			go.transform.SetParent(dropCoinModel.transform.parent, true);
			go.transform.position = dropCoinModel.transform.position;
			go.transform.localScale = dropCoinModel.transform.localScale;
			go.transform.rotation = UnityEngine.Random.rotation;
			go.GetComponent<Rigidbody>().angularVelocity = new Vector3(UnityEngine.Random.Range(-coinSpinSpeed, coinSpinSpeed), UnityEngine.Random.Range(-coinSpinSpeed, coinSpinSpeed), UnityEngine.Random.Range(-coinSpinSpeed, coinSpinSpeed));
			go.SetActive(true);

			StartCoroutine(PlayCoinSound(0.5f));
			++dropCoinCount;
		}
	}

    /// <summary>
    /// Marks the flag first so Update does not repeat the activation. The potion is then shown,
    /// animated, sounded, restored to full white and reported as progress; a null level reports
    /// ProgressType.None.
    /// </summary>
    private void ActivatePotion(GameObject potion, int index)
    {
        potionActive[index] = true;
        potion.SetActive(true);
        potion.GetComponentInChildren<Animation>().Play();
        potion.GetComponentInChildren<AudioSource>().Play();
        potion.GetComponentInChildren<Image>().color = new Color(1, 1, 1);

        if (currentLevel != null)
        {
            ProgressFeedbackModule.AddProgress(currentLevel.moduleSettings.progressType);
        }
        else
        {
            ProgressFeedbackModule.AddProgress(LevelSettings.ModuleSettings.ProgressType.None);
        }
    }

    /// <summary>
    /// When no icon is returned, the potion keeps its existing sprite.
    /// </summary>
    private void SetPotionImage(GameObject potion)
    {
        Sprite image = ProgressFeedback.GetProgressIcon(currentLevel);

        if (image != null)
        {
            potion.GetComponentInChildren<Image>().sprite = image;
        }
    }

	private IEnumerator PlayCoinSound(float delay) {
		yield return new WaitForSeconds(delay);
		// Each landing sound is varied by a random factor between 0.9 and 1.1.
		SoundEngine.Instance.Play(landingSounds, 0.15f, UnityEngine.Random.Range(0.9f, 1.1f));
	}

	public override void PreloadShaders() {
	}

	public void ReplaySound()
	{
		// The replay only plays when the sound queue is empty.
		if (SoundEngine.Instance.IsQueueEmpty()) // don't play over lesson sound
		{
            PlaySound();
		}
    }

    private void PlaySound()
    {
        // selectedFeedback must already be set, which ShowRewardRoutine does before the start
        // phase. Exceptions from queueing are logged rather than rethrown, so the summary keeps
        // running.
        if (selectedFeedback.sounds.Count > 0)
        {
            try
            {
                // The replay button is shown from the load callback, so it appears only after the
                // queueing step reports back.
                SoundEngine.Instance.LoadAndQueueSounds(selectedFeedback.sounds, (sa) =>
                {
                    if (ReplayButton != null)
                    {
                        ReplayButton.SetActive(true);
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

	public void ClosePressed() {
		// Presses are ignored until the end phase shows the end button. Hiding the button makes
		// further presses do nothing.
		if(endButton.activeInHierarchy)
		{
			okPressed = true;
            endButton.SetActive(false);
		}
	}

}
