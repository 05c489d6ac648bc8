/*
 * Runs the phonology trial's instruction sequence and controls when the trial's items can be
 * clicked. PlayTrial is started both from StartTrialRoutine when a trial begins and from
 * PhonologyTest's instruction replay. While it runs, trialAnimPlaying reports true, and clicking
 * stays off until the sounds end. The hourglass pause flag it changes is shared with the module,
 * and its earlier value is put back afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame;
using UnityEngine;

public class PhonologyTestTrialBehaviour : BaseTrialBehaviour
{
	/// <summary>
	/// Set in Start by casting baseModule, so it is null if the module is not a PhonologyTest.
	/// </summary>
	PhonologyTest module;
	
	bool _instructionPlaying;
	
	/// <summary>
	/// Reports true while PlayTrial runs, even when the base flag is false. The setter writes only
	/// the base flag, so it cannot clear _instructionPlaying.
	/// </summary>
	public override bool trialAnimPlaying {
		get {
			return base.trialAnimPlaying || _instructionPlaying;
		}
		set {
			base.trialAnimPlaying = value;
		}
	}
	
	protected override void Start()
	{
		base.Start ();

		module = baseModule as PhonologyTest;
	}

	/// <summary>
	/// Only items active in the hierarchy are changed, and each one is treated as a
	/// SpriteTrialObject.
	/// </summary>
	void SetItemsEnabled(bool enabled) {
		foreach (var b in module.trialItemFactory.activeTrialObjects) {
			if (b.isActiveAndEnabled) {
				(b as SpriteTrialObject).IsDisabled=!enabled;
			}
		}
	}

	public IEnumerator PlayTrial()
	{
		_instructionPlaying=true;

		// Clicking is turned off only when the trial is already active and its items are
		// clickable.
		if (trialState==TrialState.Active && this.ItemsClickableStatus) {
			SetTrialItemsClickable(false);
		}
		// Keeps the pause state from before the instruction so that it can be restored once the
		// sounds finish.
		bool hourglassWasPaused=module.pauseTimeOutTimer;
		if (module.StopHourglassDuringInstruction)
			module.pauseTimeOutTimer = true;


		// Wait until game fully started before playing instructions.
		if (trialState!=TrialState.Active) {
			yield return new WaitForSeconds (0.5f);
		}

		if (GameSettings.logging.fullLogs) {
			GameLogger.instance.LogTrialEvent (GameLogEventType.TrialSoundStart);
		}

		// Play trial instructions
		if (module.HasModel) {
			// With a model, all items are greyed out first. If PlayModelSoundFirst is true, the
			// order is model sound, then each active item's sounds in list order; if it is false,
			// the model sound plays last.
			SetItemsEnabled(false);
			if (module.PlayModelSoundFirst) {
				yield return StartCoroutine (module.PlayModelSound());
			}
			for (int i = 0; i < module.trialItemFactory.activeTrialObjects.Count; i++) {
				if (module.trialItemFactory.activeTrialObjects[i].isActiveAndEnabled) {
					yield return StartCoroutine (PlayItem (module.trialItemFactory.activeTrialObjects [i]));
				}
			}
			if (!module.PlayModelSoundFirst) {
				yield return StartCoroutine (module.PlayModelSound());
			}
			// Items are shown as enabled again only if the trial became active while the sounds
			// were playing.
			if (trialState==TrialState.Active) {
				SetItemsEnabled(true);
			}
		} else {
			// Without a model, only the sounds of the trial's first target are played.
			TrialItem targetItem = module.activeTrial.firstTarget;
			yield return StartCoroutine (module.PlaySounds (targetItem.ItemSounds.ToArray()));
		}

		if (GameSettings.logging.fullLogs) {
			GameLogger.instance.LogTrialEvent (GameLogEventType.TrialSoundEnd);
		}

		module.pauseTimeOutTimer = hourglassWasPaused;
		if (trialState==TrialState.Active) {
			SetTrialItemsClickable(true);
		}
		_instructionPlaying=false;
	}
	
	/// <summary>
	/// Left empty, so that clicking is not turned on when the trial becomes active; PlayTrial turns
	/// it on after the instruction instead.
	/// </summary>
	protected override void SetTrialItemsClickableAfterTrialActive ()
	{
	}

	/// <summary>
	/// Starts the trial and plays its instruction.
	/// </summary>
	protected internal override IEnumerator StartTrialRoutine(float startDelay = 0.0f)
	{
		// Hour-glass is paused during play through of instruction audio.
		module.pauseTimeOutTimer = module.StopHourglassDuringInstruction;

		yield return StartCoroutine(base.StartTrialRoutine(startDelay));

		// The instruction is skipped if the level ended during the base start routine. Afterwards
		// the hourglass is unpaused whatever its earlier state was.
		if (!module.levelEnded) {
			if (module.StopHourglassDuringInstruction)
				module.pauseTimeOutTimer = true;

			yield return StartCoroutine (PlayTrial());

			module.pauseTimeOutTimer = false;
		}
	}

	/// <summary>
	/// levelAnimPlaying is true while feedback or tutorial sounds play through the module's
	/// indicator helper.
	/// </summary>
	protected override IEnumerator PlayTrialEndAnimationRoutine()
	{
		// Don't proceed with the trial until the playing of sound files has been completed.
		while (module.levelAnimPlaying) {
			yield return null;
		}

		yield return StartCoroutine (base.PlayTrialEndAnimationRoutine());
	}

	/// <summary>
	/// With highlighting on, the item is enabled only while its own sounds play. Otherwise it stays
	/// as SetItemsEnabled(false) left it.
	/// </summary>
	IEnumerator PlayItem(BaseTrialObject trialObject)
	{
		SpriteTrialObject spriteObject = (trialObject as SpriteTrialObject);
		if (module.HighlightItemDuringInstruction) {
			spriteObject.IsDisabled=false;
		}
		yield return StartCoroutine (module.PlaySounds (trialObject.Item.ItemSounds.ToArray()));
		if (module.HighlightItemDuringInstruction) {
			spriteObject.IsDisabled=true;
		}
	}
}
