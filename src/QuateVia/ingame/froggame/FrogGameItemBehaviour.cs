/*
 * Handles clicks on the frog game's bee-flower items and shows their feedback. A click switches
 * the frog to its eating frame, turns off the item's collider, stops its bee and queues the bee
 * for eating, then lets the base class judge the answer. Correct and wrong results raise Answered,
 * detach the item from the trial parent and start FrogGame's flower animation coroutines. Forcing
 * a correct answer disables the remaining distractors, and MarkSelectedItem tints the picked
 * flower.
 */
using System.Collections;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.froggame
{
	public class FrogGameItemBehaviour : BaseItemBehaviour
	{
		public delegate void FlowerClickEvent(bool correct);

		/// <summary>
		/// Raised with true for a correct pick and false for a wrong one, after the base class has
		/// handled the click.
		/// </summary>
		public event FlowerClickEvent Answered;

		[Header ("FrogGameItemBehaviour")]
		public Color correctCenterColor = Color.green;
		public Color wrongLeafColor = Color.red;
		public Color wrongCenterColor = Color.red;

		internal override void ItemClicked (QuateVia.game.BaseEvent e)
		{
			var module = (FrogGame)baseModule;
			var gameItem = e.sender;
			module.frogFrame = FrogGame.FrogFrames.EAT;
			// With its collider off, the same flower cannot receive another click while it is
			// being eaten.
			gameItem.GetComponent<Collider2D>().enabled = false;
			gameItem.GetComponent<ScriptFlower>().StopBeeMovement();
			var button = gameItem.transform.Find("Bee");
			module.beesBeingEaten.Add(button);
			base.ItemClicked(e);
		}

		private void Start()
		{
			scheduleEvents = false;
		}

		protected internal override void CorrectItemClicked (GameObject gameItem)
		{
			base.CorrectItemClicked (gameItem);
			if(Answered != null)
				Answered(true);
			baseModule.trialItemFactory.SetTrialItemParent(gameItem.transform, false);
			StartCoroutine (((FrogGame)baseModule).CorrectFlowerAnimRoutine (gameItem));
		}

		protected internal override void WrongItemClicked (GameObject gameItem)
		{
			base.WrongItemClicked (gameItem);
			if(Answered != null)
				Answered(false);
			baseModule.trialItemFactory.SetTrialItemParent(gameItem.transform, false);
			if(baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
			{
				// Unless the wrong answer is only disabled, every non-target item is detached as
				// well.
				if(baseModule.trialBehaviour.feedback.wrong != TrialWrongFeedback.DisableAnswer)
				{
					// Loops over a copy so the loop stays valid even if detaching an item changes
					// the factory's list.
					var activeObjectsCopy = new System.Collections.Generic.List<BaseTrialObject>(baseModule.trialItemFactory.activeTrialObjects);
					foreach (var activeTrialObject in activeObjectsCopy)
					{
						if (!activeTrialObject.Item.isTarget)
						{
							baseModule.trialItemFactory.SetTrialItemParent(activeTrialObject.transform, false);
						}
					}
				}
				StartCoroutine(HandleWrongAnswerAnimationRoutine(gameItem));
			}
			else
			{
				// With no wrong-answer feedback configured, a wrong pick plays the same flower
				// animation as a correct one.
				StartCoroutine (((FrogGame)baseModule).CorrectFlowerAnimRoutine (gameItem));
			}
		}

		IEnumerator HandleWrongAnswerAnimationRoutine(GameObject gameItem)
		{
			yield return StartCoroutine(((FrogGame)baseModule).WrongFlowerAnimRoutine (gameItem));
			// Only for DisableAnswer, once the wrong animation finishes, the instruction may
			// replay and the items become clickable again for another try.
			if(baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.DisableAnswer)
			{
				if(baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
					baseModule.PlayTrialInstruction();
				baseModule.trialBehaviour.SetTrialItemsClickable(true);
			}
		}

		protected internal override void DisableTrialItem (BaseTrialObject itemObject, float fadeTime, float delay)
		{
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false);
			base.DisableTrialItem (itemObject, fadeTime, delay);
		}

		protected internal override void MakePlayerClickCorrect ()
		{
			bool hasCorrect = false;
			if (baseModule.trialItemFactory != null && baseModule.GetActiveIngameObjectsCount() > 0) {

				// Walking from the end keeps the indices not yet visited valid if disabling an
				// item removes it from the list.
				for (var i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; --i)
				{
					var trialObject = baseModule.trialItemFactory.activeTrialObjects [i];

					if (!trialObject.gameObject.activeSelf || trialObject.Item == null)
					{
						continue;
					}

					if (trialObject.Item.isTarget)
					{
						hasCorrect = true;
						continue;
					}

					// Targets only set hasCorrect. Distractors fade out over 0.6 seconds when
					// CanAutoDisableDistractor allows it.
					if (CanAutoDisableDistractor (trialObject))
					{
						DisableTrialItem (trialObject, 0.6f, 0f);
					}
				}

				if (hasCorrect)
				{
				    ScheduleForceCorrectAfterWrong ();
				}
				else
				{
					// With no active target left, the trial is ended instead of scheduling a
					// forced correct answer.
					Debug.LogError ("No correct answers left!");
					baseModule.trialBehaviour.EndTrial ();
				}
			}
		}

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            if (trialObject == null)
                return;

	        if (trialObject.Item == null)
				return;
			
	        var center = trialObject.transform.Find("Center");

			// A target tints only its "Center" child. A wrong item tints both its own leaf and its
			// centre over 0.5 seconds, and the leaf tween keeps GoKitLite's default easing.
			if (trialObject.Item.isTarget)
            {
                GoKitLite.instance.colorTo(center, 0.5f, correctCenterColor, "_Color").setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            }
            else
            {
                GoKitLite.instance.colorTo(trialObject.transform, 0.5f, wrongLeafColor, "_Color");
                GoKitLite.instance.colorTo(center, 0.5f, wrongCenterColor, "_Color").setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            }
        }
	}
}
