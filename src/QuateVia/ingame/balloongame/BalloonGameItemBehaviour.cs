/*
 * Adapts the shared item-click handling to the balloon game. A correct or wrong click first plays
 * the BalloonGame click cinematic and then runs the base handling. Items that are disabled or
 * selected are re-parented or reset through the trial item factory. Start installs a callback that
 * BalloonGame invokes after its wrong-answer animations.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.balloongame
{
	public class BalloonGameItemBehaviour : BaseItemBehaviour
	{
		private void Start()
		{
			scheduleEvents = false;
			((BalloonGame)baseModule).afterWrongAnwerAnimations = () => {
				baseModule.levelAnimPlaying = false;
				if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.DisableAnswer || baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect)
					AfterWrongAnswersFaded();
			};
		}

		protected internal override void CorrectItemClicked(GameObject gameItem)
		{
			BalloonGame balloonModule = (BalloonGame)baseModule;
			balloonModule.ClickCinematic(gameItem, true);

			base.CorrectItemClicked(gameItem);
		}

		protected internal override void WrongItemClicked(GameObject gameItem)
		{
			BalloonGame balloonModule = (BalloonGame)baseModule;
			// A correct click always passes true, but here the flag is true only when the trial
			// has no wrong-trial feedback.
			balloonModule.ClickCinematic(gameItem, !baseModule.trialBehaviour.feedback.HasWrongTrialFeedback);
			base.WrongItemClicked(gameItem);
		}

		private void HandleDisablingTargetsAfterShowCorrect()
		{
			// Iterating over a copy keeps the loop stable even if re-parenting changes
			// activeTrialObjects.
			List<BaseTrialObject> activeTrialObjects = new List<BaseTrialObject>(baseModule.trialItemFactory.activeTrialObjects);
			foreach (BaseTrialObject targetItem in activeTrialObjects)
				baseModule.trialItemFactory.SetTrialItemParent(targetItem.transform, false, true);
			baseModule.levelAnimPlaying = false;
		}

		protected override void MarkSelectedItem(BaseTrialObject itemObject)
		{
			// A null object or item is ignored. Targets turn green, and non-targets are reset to
			// their default state.
			if (itemObject != null && itemObject.Item != null)
			{
				if (itemObject.Item.isTarget)
				{
					((BalloonTrialObject)itemObject).Balloon.hilighter.SetSpriteColors(Color.green);
				}
				else
				{
					baseModule.trialItemFactory.ResetItemObject(itemObject);
				}
			}
		}

		protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
		{
			// The item is re-parented through the factory before the base fade and disable run.
			baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
			base.DisableTrialItem(itemObject, fadeTime, delay);
		}
	}
}
