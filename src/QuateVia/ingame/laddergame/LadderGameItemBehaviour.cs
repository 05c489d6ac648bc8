/*
 * Adds ladder-game behaviour to item clicks and item enabling. A click records the clicked item on
 * the LadderGame and plays the avatar's reaction. If the ghost is idle, the click also starts its
 * cinematics. Re-enabling items and forcing the correct answer after a wrong one both wait until
 * the level animation stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;

namespace QuateVia.ingame.laddergame
{
	public class LadderGameItemBehaviour : BaseItemBehaviour {
		internal override void ItemClicked (BaseEvent e) {
            LadderGame ladderGame = (LadderGame)baseModule;
			GameObject button = e.sender;
			
			// Clicks that arrive while no trial is active are logged and ignored.
			if (baseModule.activeTrial == null) {
				Debug.LogWarning ("Clicked an item while a trial wasn't active!");
				return;
			}

			var trialBase = button.GetComponent<BaseTrialObject>();

            // The clicked holder is recorded before the base click handling runs.
            ladderGame.ClickedItem = trialBase.ItemHolder;

            base.ItemClicked (e);

            var isTarget = trialBase.Item.isTarget;
            ladderGame.PlayAvatarReaction(isTarget);

            if(ladderGame.ghost.GhostIdle())
            {
                StartCoroutine(ladderGame.PlayGhostCinematics(false));
            }
		}

		protected internal override void DisableTrialItem (BaseTrialObject itemObject, float fadeTime, float delay) {
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
			base.DisableTrialItem (itemObject, fadeTime, delay);
		}

		protected override IEnumerator ShowCorrectAnswersAndEndTrial () {
			yield return StartCoroutine (base.ShowCorrectAnswersAndEndTrial ());
			
			// The loop works on a copy, so changes to activeTrialObjects during re-parenting
			// cannot break the enumeration.
			List<BaseTrialObject> activeTrialObjects = new List<BaseTrialObject> (baseModule.trialItemFactory.activeTrialObjects);
			
			foreach (BaseTrialObject trialObject in activeTrialObjects) {
				baseModule.trialItemFactory.SetTrialItemParent(trialObject.transform, false, true);
			}
		}
		
		protected override IEnumerator EnableItemsAfterDelay (float delay) {			
			// Wait for the item animation to end
            if (delay > 0) yield return new WaitForSeconds(delay);
			while (baseModule.levelAnimPlaying) yield return null;
			
			// The base is passed 0 because this method has already done the waiting.
			yield return StartCoroutine (base.EnableItemsAfterDelay(0));
		}
		
		protected override void ScheduleForceCorrectAfterWrong () {
			StartCoroutine (ScheduleForceCorrectAfterWrongRoutine ());
		}
		
		private IEnumerator ScheduleForceCorrectAfterWrongRoutine() {
			// The trial is marked as animating for the whole wait, up to the point where the wrong
			// answers are handled.
			baseModule.trialBehaviour.trialAnimPlaying = true;
			yield return new WaitForSeconds (GameSettings.generalSettings.defaultWaitAfterWrong);
			
			// Wait for the item animation to end
			while (baseModule.levelAnimPlaying) yield return null;
			
			AfterWrongAnswersFaded ();
		}
	}
}
