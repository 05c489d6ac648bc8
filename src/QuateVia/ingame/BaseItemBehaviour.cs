using UnityEngine;
using UnityEngine.SceneManagement;
using QuateVia.game;
using System.Collections;
using System.Collections.Generic;

using System;
using QuateVia.sound;

namespace QuateVia.ingame
{
	/// <summary>
	/// BaseBehaviour for BaseItemModules.<br />
	/// This handles process and functionality of item selection and rendering.
	/// </summary>
	[DisallowMultipleComponent]
	public class BaseItemBehaviour : BaseBehaviour
	{
		/// <summary>
		/// Holds list of correct shown answers.
		/// </summary>
		protected List<string> correctAnswers;

		/// <summary>
		/// Holds list of wrong shown answers.
		/// </summary>
		protected List<string> wrongAnswers;

		/// <summary>
		/// Play pulse animation on correct answer.
		/// </summary>
		[Header("BaseItemBehaviour")]
		public bool pulse = true;

		/// <summary>
		/// Persistent items are not faded out after clicking.
		/// </summary>
		[Tooltip("Persistent items are not faded out after clicking.")]
		public bool persistentItems = false;

		/// <summary>
		/// TrialPhaseBehaviour type trial supported state.<br />
		/// Set this to false for example in MiniGame that controls TrialPhase by itself.
		/// </summary>
		protected bool scheduleEvents = true;

		public ItemEvents _itemEvents = new ItemEvents();
		public ItemEvents itemEvents
		{
			get
			{
				return _itemEvents;
			}
		}

		/// <summary>
		/// Order matters: the trial result and visible answer lists are updated before adaptation
		/// logging, so the logged lists reflect state after this click but before any item is
		/// disabled.
		/// </summary>
		internal virtual void ItemClicked(BaseEvent e)
		{
			// These checks only log; processing continues, so a click with no active trial will
			// still reach the code below.
			if (baseModule.activeTrial == null)
				Debug.LogError("Clicked item but trial is null!");

			if (baseModule.levelEnded)
				Debug.LogError("Clicked item after level end!");
			
			var clickedObject = e.sender;
			var trialObject = clickedObject.GetComponent<BaseTrialObject>();
			var answeredCorrectly = trialObject.Item.isTarget;

			if (trialObject.text != null) {
				trialObject.text.alpha = 1.0f;
			}

			// Result is recorded before Correct/WrongItemClicked, which may end the trial.
			baseModule.UpdateTrialResult(answeredCorrectly);
			SetVisibleAnswers();

			NotifySelection(trialObject, answeredCorrectly);

			// The 1.0f is passed as a constant for every selection; reaction time is the elapsed
			// time of the current trial, not time since the last click.
			baseModule.adaptation.PlayerSelectedAnswer(trialObject.Item.loggingName, answeredCorrectly, 1.0f, correctAnswers, wrongAnswers, GetReactionTime());

			if (answeredCorrectly)
				CorrectItemClicked(clickedObject);
			else {
				WrongItemClicked(clickedObject);
			}
		}

		protected virtual void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect)
		{
			itemEvents.InvokeTrialSelectedEvent(trialObject.Item.loggingName, answerWasCorrect);
			itemEvents.InvokeItemSelectedEvent(trialObject);
		}

		protected virtual void HandleWrongAnswer(GameObject clickedObject)
		{
			// Reaching here without clickable targets means the trial cannot be completed, so it
			// is ended instead of applying wrong-answer feedback.
			if (!HasMoreCorrectAnswers())
			{
				Debug.LogError("How did we click a wrong answer without any correct ones left?");
				baseModule.trialBehaviour.EndTrial();
				return;
			}
			// All items are locked first; DisableAnswer and ForceCorrect re-enable them later, and
			// only when scheduleEvents is true, otherwise the owner must unlock them.
			baseModule.trialBehaviour.SetTrialItemsClickable(false);

			var clickedTrialObject = clickedObject.GetComponent<BaseTrialObject>();
			const float fadeTime = 0.6f; // this is a cinematic rule - human absent-mindedly presses something that seems unrelated to task, as if expecting state change 
										 //it would be psychologically disruptive for all trial items to wait while you fade a few out
			switch (baseModule.trialBehaviour.feedback.wrong)
			{
				case TrialWrongFeedback.EndNoFeedback:
					DisableTrialItem(clickedTrialObject, fadeTime);
					baseModule.trialBehaviour.EndTrial();
					break;
				case TrialWrongFeedback.ForceCorrect:
					DisableTrialItem(clickedTrialObject, fadeTime);
					MakePlayerClickCorrectWhenLimitReached();
					break;
				case TrialWrongFeedback.EndShowCorrect:
					DisableTrialItem(clickedTrialObject, fadeTime);
					// Marks the wrong item itself; correct items are revealed by the coroutine.
					MarkSelectedItem(clickedObject.GetComponent<BaseTrialObject>());
					StartCoroutine(ShowCorrectAnswersAndEndTrial());
					break;
				case TrialWrongFeedback.DisableAnswer:
					MarkSelectedItem(clickedTrialObject);
					DisableTrialItem(clickedTrialObject, fadeTime);
					if (scheduleEvents)
					{
						// Items become clickable again after the configured wait, optionally
						// replaying the instruction.
						StartCoroutine(EnableItemsAfterDelay(GameSettings.generalSettings.defaultWaitAfterWrong));
					}
					break;
			}
		}

		protected virtual IEnumerator EnableItemsAfterDelay(float delay)
		{
			// A zero or negative delay re-enables items in the same frame the coroutine starts.
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			baseModule.trialBehaviour.SetTrialItemsClickable(true);
			if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
			{
				baseModule.PlayTrialInstruction(0, null, false);
			}
		}

		/// <summary>
		/// Indicates if more correct answers are available.
		/// </summary>
		/// <returns>True: more correct items exist that are clickable. False: No more clickable correct answers are available.</returns>
		public virtual bool HasMoreCorrectAnswers()
		{
			// Only targets with canClick count, so targets already picked correctly are excluded
			// even if still visible.
			if (baseModule.trialItemFactory != null)
			{
				List<BaseTrialObject> trialObjects = baseModule.trialItemFactory.activeTrialObjects;
				for (int i = 0; i < trialObjects.Count; i++)
				{
					var trialObject = trialObjects[i];
					if (trialObject.Item != null && trialObject.Item.isTarget && trialObject.Item.canClick)
					{
						return true;
					}
				}
				return false;
			}
			// Scenes without an item factory must override this; otherwise every click on those
			// scenes throws here.
			throw new InvalidOperationException(SceneManager.GetActiveScene().name + " does not have ItemFactory and doesn't override BaseItemBehaviour.HasMoreCorrectAnswers");
		}

		/// <summary>
		/// Called when a correct item is clicked.
		/// </summary>
		/// <param name="gameItem">GameObject that was clicked.</param> 
		protected internal virtual void CorrectItemClicked(GameObject gameItem)
		{
			// canClick is cleared before HandleCorrectAnswer runs, so HasMoreCorrectAnswers no
			// longer counts this item.
			SetCanClickItem(gameItem.GetComponent<BaseTrialObject>(), false);
			gameItem.SetClickable(false);
			baseModule.CorrectClicked(gameItem, 1, true, Vector3.zero);
			HandleCorrectAnswer(gameItem.GetComponent<BaseTrialObject>());
		}

		/// <summary>
		/// Handle correct answer feedback rules.
		/// </summary>
		/// <param name="itemObject">The correct answer trial object that was clicked.</param>
		protected void HandleCorrectAnswer(BaseTrialObject itemObject)
		{
			// Other TrialCorrectFeedback values leave the item as it is but still reach the
			// end-of-trial check.
			switch (baseModule.trialBehaviour.feedback.correct)
			{
				case TrialCorrectFeedback.NoFeedback:
					DisableTrialItem(itemObject);
					break;
				case TrialCorrectFeedback.ShowCorrect:
					MarkSelectedItem(itemObject);
					break;
			}
			// The trial ends when the last clickable target is picked.
			if (!HasMoreCorrectAnswers())
			{
				baseModule.trialBehaviour.EndTrial();
			}
		}

		/// <summary>
		/// Mark clicked items for example with correct or wrong markers.
		/// </summary>
		/// <param name="trialObject">Trial object that was clicked.</param>
		protected virtual void MarkSelectedItem(BaseTrialObject trialObject)
		{
			if (trialObject != null && trialObject.Item != null)
			{
				if (trialObject.Item.isTarget)
				{
					// Marker sprites only apply with a SpriteItemFactory; other factories get only
					// the pulse (for targets).
					if (baseModule.trialItemFactory != null && baseModule.trialItemFactory is SpriteItemFactory)
					{
						SpriteItemFactory spriteItemFactory = baseModule.trialItemFactory as SpriteItemFactory;
						if (spriteItemFactory != null)
						{
							var spriteRenderer = trialObject.GetComponent<SpriteRenderer>();
							if (spriteRenderer != null)
							{
								spriteRenderer.sprite = spriteItemFactory.correctSprite;
							}
						}
						if (trialObject is SpriteTrialObject)
						{
							(trialObject as SpriteTrialObject).IgnoreDisabledGreyout = true;
							(trialObject as SpriteTrialObject).BackSpriteColor = new Color(0.9f, 1.0f, 0.9f);
						}
					}
					// Pulse depends only on the flag, not on the factory type.
					if (pulse)
					{
						trialObject.gameObject.StartPulseAnimation();
					}
				}
				else if (baseModule.trialItemFactory != null && baseModule.trialItemFactory is SpriteItemFactory)
				{
					SpriteItemFactory spriteItemFactory = baseModule.trialItemFactory as SpriteItemFactory;
					if (spriteItemFactory != null)
					{
						var spriteRenderer = trialObject.GetComponent<SpriteRenderer>();
						if (spriteRenderer != null)
						{
							spriteRenderer.sprite = spriteItemFactory.wrongSprite;
						}
					}
					if (trialObject is SpriteTrialObject)
					{
						(trialObject as SpriteTrialObject).IgnoreDisabledGreyout = true;
						(trialObject as SpriteTrialObject).BackSpriteColor = new Color(1.0f, 0.9f, 0.9f);
					}
				}
			}
		}

		/// <summary>
		/// Called when player selected wrong item.
		/// </summary>
		/// <param name="gameItem">GameObject that was clicked.</param>
		protected internal virtual void WrongItemClicked(GameObject gameItem)
		{
			baseModule.WrongClicked(gameItem, true, Vector3.zero);
			HandleWrongAnswer(gameItem);
		}

		/// <summary>
		/// Disable trial item.<br />
		/// Override to add custom functionality (eg. floating up). See ItemFloatingUpBehaviour for example.
		/// </summary>
		/// <param name="itemObject">Trial item to disable.</param>
		/// <param name="fadeTime">Fade time</param>
		/// <param name="delay">Delay (seconds)</param>
		protected internal virtual void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0)
		{
			// Clickability is cleared first so the item stops counting as a remaining answer even
			// while it is still fading.
			SetCanClickItem(itemObject, false);

			baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
			itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
			
			// Persistent items stay visible so that disabled items can be reused.
			if (!persistentItems)
			{
				// Non-persistent items are faded and reset by the module; with persistentItems
				// they stay visible in the DISABLED state.
				baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, fadeTime, delay);
			}
		}

		protected void SetCanClickItem(BaseTrialObject itemObject, bool value)
		{
			if (itemObject != null && itemObject.Item != null)
			{
				itemObject.Item.canClick = value;
			}
		}

		protected virtual IEnumerator ShowCorrectAnswersAndEndTrial()
		{
			// trialAnimPlaying stays true until DisableTrialItemsRoutine finishes, so it spans the
			// whole reveal sequence.
			baseModule.trialBehaviour.trialAnimPlaying = true;
			// The trial is ended before the reveal; remaining targets stay visible only for
			// display.
			baseModule.trialBehaviour.EndTrial();
			// With no active objects, trialAnimPlaying is never reset to false by this coroutine.
			if (baseModule.trialItemFactory != null && baseModule.trialItemFactory.activeTrialObjects.Count > 0)
			{
				var correctTrialObjects = new List<BaseTrialObject>();
				// Iterates backwards, so correctTrialObjects is in reverse list order.
				for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
				{
					var item = baseModule.trialItemFactory.activeTrialObjects[i];
					if (item != null && item.gameObject.activeSelf)
					{
						if (item.Item != null && item.Item.isTarget)
						{
							correctTrialObjects.Add(item);
						}
						else if (CanAutoDisableDistractor(item))
						{
							// disable all distractors (unless overridden)
							DisableTrialItem(item);
						}
					}
				}
				if (correctTrialObjects.Count <= 0)
				{
					Debug.LogWarning("No correct items!");
				}
				// Distractors fade during this second before the targets are removed. Then targets
				// fade 1 s after the replayed instruction finishes, or 1.5 s after this wait when
				// there is no replay.
				yield return new WaitForSeconds(1);
				if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
				{
					baseModule.PlayTrialInstruction(0,new SoundListener((QueuedSound sound) => {

						StartCoroutine(DisableTrialItemsRoutine(correctTrialObjects, 1));
					}), false);
				}
				else
				{
					StartCoroutine(DisableTrialItemsRoutine(correctTrialObjects, 1.5f));
				}
			}
		}

		protected virtual IEnumerator DisableTrialItemsRoutine(List<BaseTrialObject> trialObjects, float wait)
		{
			if (wait > 0)
			{
				yield return new WaitForSeconds(wait);
			}
			const float fadeTime = 0.6f;
			for (int i = 0; i < trialObjects.Count; i++)
			{
				DisableTrialItem(trialObjects[i], fadeTime);
			}
			// Cleared only after all given items are disabled, ending the reveal started in
			// ShowCorrectAnswersAndEndTrial.
			baseModule.trialBehaviour.trialAnimPlaying = false;
		}

		/// <summary>
		/// Enforce player to click correct answer when enough wrong clicks count reached in TrialWrongFeedback.ForceCorrect.<br/>
		/// </summary>
		protected internal virtual void MakePlayerClickCorrect()
		{
			bool hasCorrectItem = false;
			if (baseModule.trialItemFactory != null && baseModule.trialItemFactory.activeTrialObjects.Count > 0)
			{
				for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
				{
					var item = baseModule.trialItemFactory.activeTrialObjects[i];
					// Unlike ShowCorrectAnswersAndEndTrial, there is no null check on item here,
					// so a null entry in activeTrialObjects throws.
					if (item.gameObject.activeSelf && item.Item != null)
					{
						if (item.Item.isTarget)
						{
							hasCorrectItem = true;
						}
						else if (CanAutoDisableDistractor(item))
						{
							// disable all distractors (unless overridden)
							DisableTrialItem(item);
						}
					}
				}
				// hasCorrectItem counts any active target, clickable or not.
				if (hasCorrectItem)
				{
					// With scheduleEvents false, items stay unclickable after the lock in
					// HandleWrongAnswer until the owner restores them.
					if (scheduleEvents)
					{
						ScheduleForceCorrectAfterWrong();
					}
				}
				else
				{
					Debug.LogError("No correct answers left!");
					baseModule.trialBehaviour.EndTrial();
				}
			}
		}

		/// <summary>
		/// Disables all remaining trial items causing player to force select correct answers.
		/// </summary>
		protected virtual void ScheduleForceCorrectAfterWrong()
		{
			// Cleared again in AfterWrongAnswersFaded once the wait has passed.
			baseModule.trialBehaviour.trialAnimPlaying = true;
			EventScheduler.Instance.ScheduleEvent(AfterWrongAnswersFaded, GameSettings.generalSettings.defaultWaitAfterWrong);
		}
		
		/// <summary>
		/// Used when <see cref="TrialWrongFeedback.ForceCorrect"/> is active.<br/>
		/// Override to make some distractor items never be auto disabled in ForceCorrect mode.
		/// </summary>
		/// <param name="trialObject"></param>
		/// <returns></returns>
		protected virtual bool CanAutoDisableDistractor(BaseTrialObject trialObject)
		{
			return true;
		}

		/// <summary>
		/// Called after disabling wrong answers in ForceCorrect mode
		/// </summary>
		public void AfterWrongAnswersFaded()
		{
			baseModule.trialBehaviour.SetTrialItemsClickable(true);
			baseModule.trialBehaviour.trialAnimPlaying = false;
			if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
			{
				baseModule.ReplayStimuliInternal();
			}
		}

		/// <summary>
		/// Enforce player to click correct answer when question limit reached for forced correct.
		/// </summary>
		protected virtual void MakePlayerClickCorrectWhenLimitReached()
		{
			// A limit of zero or less forces the correct choice on the first wrong click. With
			// limit 2, the first wrong click only disables that item and the second forces it.
			// Until the limit is reached, items become clickable again after the usual wait.
			if (baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect <= 0 ||
					(baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect > 0 &&
					baseModule.wrongAnswerClickedTimesOnTrial >= baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect
				))
			{
				MakePlayerClickCorrect();
			}
			else if (scheduleEvents)
			{
				StartCoroutine(EnableItemsAfterDelay(GameSettings.generalSettings.defaultWaitAfterWrong));
			}
		}

		/// <summary>
		/// Gets displayed and avaible answers lists.
		/// </summary>
		public virtual void SetVisibleAnswers()
		{
			// The lists are reused and cleared, not replaced, so references passed earlier to
			// adaptation see the new contents.
			if (correctAnswers == null)
			{
				correctAnswers = new List<string>();
			}
			else
			{
				correctAnswers.Clear();
			}
			if (wrongAnswers == null)
			{
				wrongAnswers = new List<string>();
			}
			else
			{
				wrongAnswers.Clear();
			}
			GetVisibleAnswers(correctAnswers, wrongAnswers);			
		}

		/// <summary>
		/// Gets displayed and avaible answers lists.
		/// </summary>
		/// <param name="correctItems">List of correct items</param>
		/// <param name="wrongItems">List of wrong items</param>
		public virtual void GetVisibleAnswers(List<string> correctItems, List<string> wrongItems)
		{
			if (baseModule.trialItemFactory != null)
			{
				for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
				{
					var trialObject = baseModule.trialItemFactory.activeTrialObjects[i];
					var item = trialObject.gameObject;
					// Inactive objects, including faded-out ones, are left out, so the lists hold
					// only what is currently shown.
					if (!item.activeSelf)
					{
						continue;
					}
					if (trialObject.Item == null)
					{
						continue;
					}
					if (trialObject.Item.isTarget)
					{
						// The RichText is stored, not loggingName.
						correctItems.Add(trialObject.Item.RichText);
					}
					else
					{
						wrongItems.Add(trialObject.Item.RichText);
					}
				}
			}
			else
			{
				Debug.LogError(SceneManager.GetActiveScene().name + " does not use trialItemFactory but doesn't override BaseItemBehaviour.GetVisibleAnswers");
			}
		}

		internal float GetReactionTime()
		{
			return baseModule.trialBehaviour.GetCurrentTrialTime();
		}
	}
}
