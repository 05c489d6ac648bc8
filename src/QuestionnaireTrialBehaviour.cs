using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestionnaireTrialBehaviour : QuateVia.ingame.BaseTrialBehaviour
{
	private QuateVia.ingame.QuestionnaireGame _module;
	private TrialQuestionnaireObject[] buttons;

	/// <summary>
	/// Returns whether both buttons are clickable
	/// </summary>
	/// <value><c>true</c> if clickable; otherwise, <c>false</c>.</value>
	public bool AreItemsClickable
	{
		get
		{
			foreach (TrialQuestionnaireObject o in buttons)
			{
				if (!o.gameObject.IsClickable())
				{
					return false;
				}
			}

			return true;
		}

		private set
		{
			foreach (TrialQuestionnaireObject o in buttons)
			{
				o.gameObject.SetClickable(value);
			}
		}
	}

	public QuateVia.ingame.QuestionnaireGame Module
	{
		get {
			if (_module == null)
			{
				_module = (QuateVia.ingame.QuestionnaireGame)this.baseModule;
			}

			return _module;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.trialEvents.TrialEndingEvent += HandleTrialEndingEvent;
		this.trialEvents.TrialActiveEvent += HandleTrialStartedEvent;
		// Module must already be reachable in Awake, since both buttons are read from it here.
		this.buttons = new TrialQuestionnaireObject[] { 
			Module.trueButton.GetComponent<TrialQuestionnaireObject>(), 
			Module.falseButton.GetComponent<TrialQuestionnaireObject>() };
	}

	void HandleTrialStartedEvent ()
	{
		// Do not decrement time-out timer on START page:
		if (Module.PauseTimeOutTimerWhenTrialIsNotActive) {
			Module.pauseTimeOutTimer = false;
		}
	}

	void HandleTrialEndingEvent()
	{
		// Do not decrement time-out timer on END page:
		if (Module.PauseTimeOutTimerWhenTrialIsNotActive) {
			Module.pauseTimeOutTimer = true;
		}
	}

	// Override default behaviour: remove items after fade (instead of destroying them):
	protected internal override void EndTrial()
	{
		List<BaseTrialObject> trialObjects = new List<BaseTrialObject> (this.buttons);

		// Remove wrong target after animation:
		if (this.feedback.wrong == QuateVia.ingame.TrialWrongFeedback.EndShowCorrect && Module.trialResult == QuateVia.ingame.TrialResult.Wrong)
		{
			// Iterates backwards so RemoveAt does not skip the next element.
			for (int i = trialObjects.Count - 1; i >= 0; --i) 
			{
				// The target is kept in its holder so it can stay shown as the correct answer
				// after a wrong choice.
				if (trialObjects [i].Item != null && trialObjects [i].Item.isTarget) 
				{
					trialObjects.RemoveAt (i);
				}
			}

			// Blocks PlayTrialEndAnimationRoutine for one second so the correct answer can be
			// seen.
			Module.levelAnimPlaying = true;
			EventScheduler.Instance.ScheduleEvent (() => 
			{
				Module.levelAnimPlaying = false;
			}, 1.0f);
		}

		// Remove every item from holder/parent on trial end:
		foreach (BaseTrialObject t in trialObjects)
		{
			baseModule.trialItemFactory.SetTrialItemParent (t.transform, false, true);
		}

		base.EndTrial();
	}

	// Override default behaviour: remove items after fade (instead of destroying them):
	protected override IEnumerator PlayTrialEndAnimationRoutine()
	{
		// Waits for the one-second hold set in EndTrial before any fade starts.
		while (Module.levelAnimPlaying) 
		{
			yield return null;
		}

		// Fade all items
		List<BaseTrialObject> trialObjects = new List<BaseTrialObject> (this.buttons);
		foreach (BaseTrialObject t in trialObjects)
		{
			// Display wrong choice for a while before animating out:
			float fadeDelay = 0;
			// The target fades one second later than the wrong choice when the correct answer is
			// shown.
			if (t.Item != null && t.Item.isTarget && this.feedback.wrong == QuateVia.ingame.TrialWrongFeedback.EndShowCorrect) {
				fadeDelay = 1;
			}

			baseModule.trialItemFactory.SetTrialItemParent (t.transform, false, true);
			baseModule.FadeAndResetTrialItem (t.gameObject, false, 0, fadeDelay);
		}
		// Clears the question together with the fading buttons.
		Module.QuestionText = null;

		yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
	}
}
