/*
 * Runs the star trial game. Each trial shows a line of items, and a trial that ends well makes the
 * star pattern shoot its next star while the avatar looks through the telescope. The pattern's id
 * and progress are read from the current player's progress in Awake and written back in EndLevel,
 * so they carry over between sessions. The ending routine waits for both the pattern and the level
 * animation flag to settle before the victory dance.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.avatar;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.sound;
using QuateVia.ingame;
using QuateVia.ingame.stargame;
using QuateVia.levels;
using QuateVia.player;
using Prime31.GoKitLite;

public class StarGame : BaseTrialGame {
	
	private StarPattern starPattern;
	
	[Header("StarGame")]
	public Sputnik sputnik;
	public EyeFollower avatarEyes;
	public StarGameAvatar avatar;
	
	public override GameLevel GetLevelForTesting () {
		var level = null as GameLevel;
        var gameID = LaunchConfig.Instance.gameID;
        switch (gameID) {
            case GameID.RenvilorVowels:
                level = GameLevels.Instance.GetLevel("Words:StarGame", true);
                break;
            // This game and any unlisted one get a freshly built level with the default sound
            // folder and 10 trials.
            case GameID.RenvilorDevanagariMatras:
            default:
                level = new GameLevel("StarGame");
                level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
                level.settings.adaptationSettings.trialCount = 10;
                break;
        }
        ApplyFeedbackTestSettings(level);
        return level;
	}

	protected override void Awake() {
		base.Awake();

		var starPatternObject = GameObject.Find("StarPattern");
		starPattern = starPatternObject.GetComponent<StarPattern>();
		starPattern.AnimationFinishedObservers += HandleAnimationFinished;
		
		starPattern.PatternId = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.starGamePatterId, string.Empty);
		starPattern.Progress = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.starGameProgress, 0);
		
		// The sputnik flies once, at a random time 5 to 15 s after load.
		var waitTime = RandRange.RandFloat(5f, 15f);
		sputnik.gameObject.SetActive(true);
		sputnik.Invoke("StartFlyingOnce", waitTime);
	}

	private void HandleAnimationFinished() {
		levelAnimPlaying = false;
	}

	protected override void Start() {
		base.Start();
		trialBehaviour.trialEvents.TrialEndingEvent += ShootNextStar;
		PlayLevelInstructionsAndStartTrial(1f);
	}
	
	protected internal override void EndLevel(float waitTime = 0f) {
		PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.starGameProgress, starPattern.Progress, DataChangeImportance.Normal);
		PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.starGamePatterId, starPattern.PatternId, DataChangeImportance.Normal);
		base.EndLevel(waitTime);
	}
	 
	protected override IEnumerator PlayEndingAnimationRoutine()
	{
		var wait = new WaitForSeconds(0.1f);
		// Polled every 0.1 s, so the dance starts only after the pattern stops animating and
		// HandleAnimationFinished has cleared levelAnimPlaying.
		while (starPattern.IsAnimating || levelAnimPlaying) {
			yield return wait;
		}
		{
			var rot = new Vector3(371f, 204f, 3.76f);
			GoKitLite.instance.localRotationTo(avatar.transform, 1f, rot)
				.setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut);
		}
        avatar.avatarAnimator.SetLayerWeight(1, 0.5f);

        PlayVictorySequence(true, avatar.avatarAnimator, "Dance", true);
        yield return new WaitForSeconds(3.0f);
	}

    protected internal override List<TrialItem> GenerateTrial() {
        var items = activeTrial.Items;
		
		SetTrialInstruction();
		
		var generator = trialItemFactory as PositioningItemFactory;
		var trialObjects = generator.GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked);
		foreach (var trialObj in trialObjects) {
			// Raises each generated item by 0.1 units.
			trialObj.transform.Translate(0f, 0.1f, 0f);
		}

        PlayTrialInstruction();
        return items;
	}

	internal void ShootNextStar() {
		// A star is earned only on a first-try correct answer, or on any trial ending when no
		// correct-trial feedback exists. levelAnimPlaying stays true until the pattern reports
		// that its animation has finished.
		if (trialResult == TrialResult.CorrectOnFirst || (!trialBehaviour.feedback.HasCorrectTrialFeedback)) {
			levelAnimPlaying = true;
			avatar.LookThroughTelescope();
			starPattern.ShootNextStar();
		}
	}

	protected override void Update() {
		base.Update();
	}
	
	/// <summary>
	/// Shoots a star every 0.5 s until the pattern is complete.
	/// </summary>
	private IEnumerator CheatStarPattern() {
		while (!starPattern.IsComplete) {
			yield return new WaitForSeconds(0.5f);
			starPattern.ShootNextStar();
		}
	}
}
