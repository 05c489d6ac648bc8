/*
 * Base for trial cards that stay active for a set number of trials. Start subscribes to the game
 * module's trial events and OnDestroy unsubscribes. The start and finish handlers act only once
 * the subclass reports CardUsed, only for INGAME cards, and only until expiry. At each trial
 * finish, a subclass hook decides whether durationInTrials drops; at zero or below, the card
 * expires, calls OnExpire and stops listening for trial finishes.
 */
using UnityEngine;

public abstract class ExpiringTrialCardBehaviour : TrialCardBehaviour {

	/// <summary>
	/// Remaining trials; a value already at zero still expires the card at its first counted trial
	/// finish.
	/// </summary>
	public int durationInTrials;

	private bool hasExpired = false;

	protected abstract bool CardUsed { get; }

	void Start() {
		if (gameModule != null && gameModule.trialBehaviour != null) {
			gameModule.trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
			gameModule.trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
			gameModule.trialBehaviour.trialEvents.TrialActiveEvent += TrialStarted;
		}
	}

	void OnDestroy() {
		if (gameModule != null && gameModule.trialBehaviour != null) {
			gameModule.trialBehaviour.trialEvents.TrialEndingEvent -= OnTrialEnding;
			gameModule.trialBehaviour.trialEvents.TrialFinishedEvent -= TrialFinished;
			gameModule.trialBehaviour.trialEvents.TrialActiveEvent -= TrialStarted;
		}
	}

	protected virtual void OnExpire() {
		Card.NotifyUsingEnded ();
	}

	protected virtual void OnTrialStarted() {
		Card.NotifyUse ();
	}

	/// <summary>
	/// Subscribed directly to TrialEndingEvent, so unlike the other hooks it runs without the
	/// CardUsed, expiry or category checks.
	/// </summary>
	protected virtual void OnTrialEnding() {
	}

	/// <summary>
	/// By default every finished trial counts against the duration; an override can set the flag
	/// false so that a trial is free.
	/// </summary>
	protected virtual void OnTrialEnded(out bool reduceDurationOnTrial) {
		reduceDurationOnTrial = true;
	}

	protected void TrialStarted() {
		// Skip if card has not been activated or if already expired.
		if (!CardUsed || hasExpired) return;

		// Cards outside the INGAME category ignore trial events.
		if (Card.Category != CardCategory.INGAME) return;

		OnTrialStarted ();
	}

	protected void TrialFinished() {
		// Skip if card has not been activated or if already expired.
		if (!CardUsed || hasExpired) return;

		if (Card.Category != CardCategory.INGAME) return;

		bool reduceDurationOnTrial = false;
		OnTrialEnded (out reduceDurationOnTrial);
		if(reduceDurationOnTrial)
			durationInTrials--;

		if (durationInTrials <= 0) {
			hasExpired = true;
			OnExpire ();
			gameModule.trialBehaviour.trialEvents.TrialFinishedEvent -= TrialFinished;
		}
	}
}
