/*
 * Scores a trial as correct clicks over correct plus wrong plus missed, passing at 0.7. On a pass
 * it raises the gravity kept between trials by 10%. The end animation waits for BubbleGame's
 * bubble-removal routine.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.bubblegame {
	public class BubbleGameTrialBehaviour : BaseTrialBehaviour {

		BubbleGameItemBehaviour bubbleItemBehaviour;
		WaitForSeconds trialEndWait;

		internal Vector2 LastTrialGravity { get; set; }

		protected override void Start() {
			base.Start();
			bubbleItemBehaviour = baseModule.itemBehaviour as BubbleGameItemBehaviour;
			trialEndWait = new WaitForSeconds(defaultTrialDelay);
		}

		/// <summary>
		/// Example: 7 correct, 2 wrong and 1 missed give 0.7, a pass; no answers give 0, a fail. On
		/// a pass, gravity first returns to LastTrialGravity, undoing changes made during the
		/// trial, then rises 10% (0.2 becomes 0.22, at most 0.4). A failed trial keeps the gravity
		/// it drifted to.
		/// </summary>
		protected internal override void EndTrial() {
			var allAnswers = bubbleItemBehaviour.CorrectClicks + bubbleItemBehaviour.WrongClicks + bubbleItemBehaviour.MissedTargets;
			var ratio = allAnswers > 0 ? (float)bubbleItemBehaviour.CorrectClicks / (float)allAnswers : 0;
			if (ratio >= .7f) {
				Physics2D.gravity = LastTrialGravity;
				BubbleGame.ChangeGravity(Physics2D.gravity.y * .1f);
				LastTrialGravity = Physics2D.gravity;
			}
			baseModule.trialResult = ratio >= .7f ? TrialResult.CorrectOnFirst : TrialResult.Wrong;
			if (baseModule.trialResult == TrialResult.CorrectOnFirst) {
				baseModule.scoreBar.CorrectClick(TrialResult.Undetermined, TrialResult.CorrectOnFirst, false);
			} else {
				baseModule.scoreBar.WrongClick(TrialResult.Undetermined, TrialResult.Wrong, false);
			}
			print($"CORRECT PERCENTAGE: {ratio}, trial -> {baseModule.trialResult}\nCorrect: {bubbleItemBehaviour.CorrectClicks}, wrong: {bubbleItemBehaviour.WrongClicks}, missed: {bubbleItemBehaviour.MissedTargets}");
			baseModule.trialSoundEngine.ClearQueue(true);
			base.EndTrial();
			bubbleItemBehaviour.ResetCounters();
		}

		protected override IEnumerator PlayTrialEndAnimationRoutine() {
			// Waits while BubbleGame pops the remaining bubbles, then the default delay; a
			// canceled trial also hides its items after 0.66 seconds.
			while (trialAnimPlaying) {
				yield return null;
			}
			yield return trialEndWait;
			if (baseModule.trialResult == TrialResult.Canceled) {
				yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(true, .66f));
			}
		}
	}
}
