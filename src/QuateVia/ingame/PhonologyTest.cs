/*
 * Runs a phonology trial module. Start reads the module parameters and begins the level.
 * GenerateTrial takes the special items marked feedbackCorrect, feedbackWrong, tutorial and model
 * out of each trial, keeps their sounds, builds the sprite buttons from the remaining items and
 * sets the instruction. The trial behaviour and the item behaviour call the sound helpers. The
 * indicator variant raises levelAnimPlaying, which the trial end routine waits on.
 * PlayTrialInstruction lets only one instruction replay run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame
{
	/// <summary>
	/// Phonology test is a task module where the child is presented with a model sound and four picture buttons. Two of which had a name starting with the model sound. Child chooses these 2 similar sounding buttons (target buttons).
	/// </summary>
	public class PhonologyTest : BaseTrialGame
	{
		/// <summary>
		/// Each parameter is read in Start, and the matching field's initial value is used as the
		/// default.
		/// </summary>
		public enum ModuleParams {
			/// <summary>
			/// Should the highlights remain on, after a correct item has been replayed in correct trial?
			/// </summary>
			[Template(typeof(bool))] highlightReplayedStimuli,
			/// <summary>
			/// Should the hourglass be paused during instructions?
			/// </summary>
			[Template(typeof(bool))] stopHourglassDuringInstructions,
			/// <summary>
			/// Should the item be highlighted during the model sound of the instruction?
			/// </summary>
			[Template(typeof(bool))] highlighItemDuringInstruction,
			/// <summary>
			/// When true, the model sound plays before the item sounds in PlayTrial; otherwise it
			/// plays after them.
			/// </summary>
			[Template(typeof(bool))] playModelSoundFirst,
		}

		/// <summary>
		/// Passed to GenerateLineTrial as the column limit for the buttons.
		/// </summary>
		const int MAX_COLUMN_COUNT = 5;
		/// <summary>
		/// Reset to null for each trial and filled only if the trial contains the matching special
		/// item.
		/// </summary>
		RandomSound[] feedbackCorrectSounds, feedbackWrongSounds, tutorialSounds, modelSounds;

		protected bool highlightItemDuringInstruction = true;
		protected bool highlightReplayedStimuli;
		/// <summary>
		/// Set again in every GenerateTrial call, and true only when the trial has a "model" item.
		/// </summary>
		protected bool hasModel = false;
		protected bool stopHourglassDuringInstruction = false;
		protected bool playModelSoundFirst = false;
		/// <summary>
		/// Non-null while an instruction replay runs; the routine sets it back to null when it
		/// finishes.
		/// </summary>
		Coroutine playTrialInstructionCoroutine;

		public bool HighlightReplayedStimuli {
			get { return highlightReplayedStimuli; }
		}

		public bool HighlightItemDuringInstruction {
			get { return highlightItemDuringInstruction; }
		}

		public bool HasModel {
			get { return hasModel; }
		}

		public bool StopHourglassDuringInstruction {
			get { return stopHourglassDuringInstruction; }
		}

		public bool PlayModelSoundFirst {
			get { return playModelSoundFirst; }
		}

		#region Sound play helpers

		public IEnumerator PlayTutorialSounds()
		{
			yield return StartCoroutine(PlaySoundsWithIndicator(tutorialSounds));
		}

		public IEnumerator PlayFeedbackCorrectSounds()
		{
			yield return StartCoroutine(PlaySoundsWithIndicator(feedbackCorrectSounds));
		}

		public IEnumerator PlayFeedbackWrongSounds()
		{
			yield return StartCoroutine(PlaySoundsWithIndicator(feedbackWrongSounds));
		}

		public IEnumerator PlayModelSound()
		{
			yield return StartCoroutine(PlaySounds(modelSounds));
		}

		/// <summary>
		/// Does nothing when the array is null or empty. Otherwise levelAnimPlaying stays true and
		/// the indicator, if present, is shown until PlaySounds returns.
		/// </summary>
		IEnumerator PlaySoundsWithIndicator(RandomSound[] sounds)
		{
			if (sounds != null && sounds.Length > 0) {
				levelAnimPlaying = true;
				if (audioIndicatorObject!=null) {
					audioIndicatorObject.SetActive(true);
				}
				yield return StartCoroutine(PlaySounds(sounds));
				if (audioIndicatorObject!=null) {
					audioIndicatorObject.SetActive(false);
				}
				levelAnimPlaying = false;
			}
		}

		/// <summary>
		/// The counter starts at 1 and the listener decrements it, so waiting ends the first time
		/// the sound engine calls the listener.
		/// </summary>
		internal IEnumerator PlaySounds(params RandomSound[] sounds)
		{
			if (sounds == null || sounds.Length == 0) {
				yield break;
			}
			int soundsLeft = 1;
			SoundListener playedHandler = sound => soundsLeft--;
			trialSoundEngine.LoadAndQueueSounds(sounds, playedHandler, null, 0f, 0f);
			while (soundsLeft > 0)
				yield return null;
		}
		#endregion

		/// <summary>
		/// Builds two groups for testing, each made of a model item and three picture items, one of
		/// them marked as target.
		/// </summary>
		public override GameLevel GetLevelForTesting()
		{
			var aLevel = new GameLevel("PhonologyTest");
			aLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
			aLevel.contentRawData.Add("group:");
			aLevel.contentRawData.Add("model sound=\"t\"");
			aLevel.contentRawData.Add("n sound=\"n\"");
			aLevel.contentRawData.Add("n sound=\"n\"");
			aLevel.contentRawData.Add("k sound=\"k\" target=\"true\"\n");
			aLevel.contentRawData.Add("group:");
			aLevel.contentRawData.Add("model sound=\"n\"");
			aLevel.contentRawData.Add("a sound=\"a\"");
			aLevel.contentRawData.Add("t sound=\"t\" target=\"true\"\n");
			aLevel.contentRawData.Add("a sound=\"a\"");
			ApplyFeedbackTestSettings(aLevel);

			return aLevel;
		}

		protected override void Start()
		{
			base.Start ();

			UseTemplateBackground();

			// Override with module default values.
			this.highlightReplayedStimuli=GetModuleParam<bool>(ModuleParams.highlightReplayedStimuli,this.highlightReplayedStimuli);
			this.highlightItemDuringInstruction=GetModuleParam<bool>(ModuleParams.highlighItemDuringInstruction,this.highlightItemDuringInstruction);
			this.stopHourglassDuringInstruction=GetModuleParam<bool>(ModuleParams.stopHourglassDuringInstructions,this.stopHourglassDuringInstruction);
			this.playModelSoundFirst=GetModuleParam<bool>(ModuleParams.playModelSoundFirst,this.playModelSoundFirst);

			// Starts the level instructions and then the first trial after a delay of 1 second.
			PlayLevelInstructionsAndStartTrial (1f);
		}

		/// <summary>
		/// Plays the instruction of the active trial.
		/// </summary>
		public override void PlayTrialInstruction(float delay = 0f, SoundListener soundListener = null, bool automaticRepeat = false)
		{
			// A call made while a replay is still running is dropped with a warning, and its
			// listener is never called.
			if (playTrialInstructionCoroutine == null) {
				playTrialInstructionCoroutine = StartCoroutine(PlayTrialInstructionRoutine(delay, soundListener));
			} else {
				Debug.LogWarning("Trying to replay trial instructions while the old one is still playing.");
			}
		}

		IEnumerator PlayTrialInstructionRoutine(float delay, SoundListener soundListener) {
			Debug.Log (string.Format ("Playing trial [{0}] instruction after {1} seconds.", activeTrial, delay));

			// The delay is waited only if there are instructions. The listener is called with null
			// in every case.
			if (activeTrial!=null && activeTrial.HasInstructions ()) {
				yield return new WaitForSeconds (delay);
				PhonologyTestTrialBehaviour ptTrialBehaviour = trialBehaviour as PhonologyTestTrialBehaviour;
				yield return StartCoroutine (ptTrialBehaviour.PlayTrial());
			}

			if (soundListener != null) {
				soundListener (null);
			}

			playTrialInstructionCoroutine = null;
		}

		#region Generate trial DOM

		protected virtual List<BaseTrialObject> CreateTrialObjects(SpriteItemFactory itemFactory) {
			return itemFactory.GenerateLineTrial(activeTrial, MAX_COLUMN_COUNT, itemBehaviour.ItemClicked, null, false);
		}

		/// <summary>
		/// Returns null when the item has no preset sound name. Otherwise the item's sounds are
		/// initialised and returned as an array.
		/// </summary>
		internal static RandomSound[] InitializeTrialSounds(TrialItem trialItem)
		{
			if (!string.IsNullOrEmpty (trialItem.presetSoundName)) {
				trialItem.InitItemSound (true);
				return trialItem.ItemSounds.ToArray();
			}else{
				return null;
			}
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			List<TrialItem> trialItems = this.activeTrial.Items;

			// Clear the sounds of the previous trial; they are set again if the new trial specifies them.
			feedbackCorrectSounds = feedbackWrongSounds = tutorialSounds = modelSounds = null;

			hasModel = false;

			// The loop walks backwards so that RemoveAt does not shift the items not yet visited.
			// The names are matched case-insensitively. If a special name appears more than once,
			// the earliest one is processed last, so its sounds are the ones kept.
			for (int i = trialItems.Count - 1; i >= 0; i--) {
				if (trialItems[i].RichText.Equals("feedbackCorrect", System.StringComparison.OrdinalIgnoreCase)) {
					feedbackCorrectSounds = InitializeTrialSounds(trialItems [i]);
					trialItems.RemoveAt (i);
				} else if (trialItems[i].RichText.Equals("feedbackWrong", System.StringComparison.OrdinalIgnoreCase)) {
					feedbackWrongSounds = InitializeTrialSounds(trialItems [i]);
					trialItems.RemoveAt (i);
				} else if (trialItems[i].RichText.Equals("tutorial", System.StringComparison.OrdinalIgnoreCase)) {
					tutorialSounds = InitializeTrialSounds(trialItems [i]);
					trialItems.RemoveAt (i);
				} else if (trialItems[i].RichText.Equals("model", System.StringComparison.OrdinalIgnoreCase)) {
					hasModel = true;
					modelSounds = InitializeTrialSounds(trialItems [i]);
					trialItems.RemoveAt (i);
				}
			}

			foreach (TrialItem trialItem in trialItems) {
				// Init item sounds for non-target items.
				if (!trialItem.isTarget) {
					InitializeTrialSounds(trialItem);
				}

				if(!string.IsNullOrEmpty(trialItem.Image)) {
					// Remove rich text from the button label if a visual stimulus is used.
					trialItem.RichText = string.Empty;
				}
			}

			// Create trial objects.
			CreateTrialObjects (this.trialItemFactory as SpriteItemFactory);

			// The instruction is set after the buttons are built from the remaining items.
			SetTrialInstruction ();

			// This is activeTrial.Items itself, with the special items removed in place.
			return trialItems;
		}
		#endregion

	}
}
