/*
 * Runs a letter-sound test. SetContent turns content columns into a pool of items and a list of
 * target names. Each trial shows every item, with the head of that list marked as the target and
 * its sounds given as the instruction, and TrialFinished removes the head after any non-canceled
 * result. SetContent reads the shuffle flag, so SetupAdaptation must run first for that setting to
 * apply.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using QuateVia.player;

namespace QuateVia.adaptation {

	/// <summary>
	/// Adaptation test for choosing which of the letter sounds presented.
	/// </summary>
	public class LetterSoundTestAdaptation : AdaptationBase {

		public enum AdaptationParams {
			[Template(typeof(bool))]
			storeKnowledge,
			[Template(typeof(bool))]
			shuffle
		}

		/// <summary>
		/// Every trial shows clones of all these items; targets is the queue whose first entry is
		/// the current trial's target.
		/// </summary>
		private List<TrialItem> items;
		private List<string> targets;
		private bool storeKnowledge;
		private Trial previousTrial;
		private int correctCount;
		private bool shuffle;

		public LetterSoundTestAdaptation() {
		}

		public override Trial GetNextTrialInternal() {
			if (targets.Count == 0) {
				return null;
			}

			string target = targets[0];
			Trial trial = new Trial();
			foreach (TrialItem item in items) {
				TrialItem itemClone = item.Clone();
				// Only clones whose name equals the target string are marked and give sound
				// instructions; if none matches, the trial has no target.
				if (target.Equals(item.name)) {
					itemClone.isTarget = true;

					// Get item sound
					IList<RandomSound> itemSounds = item.ItemSounds;
					trial.AddSoundInstruction(itemSounds);
				}

				trial.AddItem(itemClone);
			}

			previousTrial = trial;
			previousTrial.ItemCase = GetItemCase();

			return trial;
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true) {
			return targets.Count;
		}

		public override void SetupAdaptation() {
			// The current field values act as defaults when a parameter is absent.
			storeKnowledge = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.storeKnowledge, storeKnowledge);
			shuffle = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.shuffle, shuffle);
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
			// A canceled trial keeps its target at the head, so the same target is asked again.
			if (trialResult == TrialResult.Canceled) {
				return;
					
			}

			targets.RemoveAt (0);


			string structure = null;
			if (storeKnowledge) {
				
				// Knowledge book
				try {
					structure = this.previousTrial.firstTarget.RichText.ToLower ();
					// One-character strings are used as they are; longer ones go through
					// WordStructure, and any failure leaves an empty structure key.
					if (structure.Length > 1) {
						structure = QuateVia.ValtaNix.Content.WordStructure.GetStructure (structure);
					}

				} catch (Exception) {
					structure = string.Empty;

				}

			}


			if (trialResult == TrialResult.CorrectOnFirst) {
				// Count positive results
				correctCount++;

				if (storeKnowledge) {
					PlayerKnowledge.IncreaseItemKnowledge(structure, 3f);
					// Distractors are all the other items, e.g. 4 items give 3.
					PlayerKnowledge.SetDistractorsCount(structure, previousTrial.Items.Count - 1);
				}


			} else {
				if (storeKnowledge) {
					PlayerKnowledge.ResetItemKnowledge(structure);
				}
			}
		}

		public override void SetContent(IList<string> content) {
			items = new List<TrialItem>();
			targets = new List<string>();

			ItemCase itemCase = GetItemCase();

			foreach (string column in content) {
				if (column.Contains("sound=\"")) {
					TrialItem item = AdaptationBase.ParseItem(column, itemCase, levelSettings.trialSettings.soundFolder);
					item.InitItemSound(true);
					items.Add(item);
					targets.Add(item.RichText);
				} else {

					// Other columns are comma-separated entries such as a(ah), *b. Here a gets the
					// sound ah and becomes a target, while b gets a sound looked up by its own
					// name and only appears as a distractor.
					string[] targetS = column.Split(',');

					foreach (string target in targetS) {
						
						RandomSound itemSound = null;
						int soundIndex = target.IndexOf("(");
						if (soundIndex == -1) {
							soundIndex = target.Length;
						}
						string trialTarget = target.Substring(0, soundIndex).Trim();

						bool noTarget = false;
						if (trialTarget.StartsWith("*")) {
							noTarget = true;
							trialTarget = trialTarget.Substring(1);
						}

						int endSoundIndex = target.IndexOf(")");
						// Without a parenthesis soundIndex equals the length, so any closing
						// bracket lies before it and no sound name is read.
						if (endSoundIndex > soundIndex) {
							string soundName = target.Substring(soundIndex + 1, endSoundIndex - soundIndex - 1).Trim();
							itemSound = TrialItem.FindItemSound(soundName, levelSettings.trialSettings.soundFolder);
						}

						TrialItem item = new TrialItem(trialTarget, trialTarget);
						if (itemSound == null) {
							// If no soundname it is found the first target is used 
							itemSound = TrialItem.FindItemSound(trialTarget, levelSettings.trialSettings.soundFolder);
						}
			
						if (itemSound != null) {
							item.SetItemSound(new RandomSound[] { itemSound });
						}
						item.ItemCase = itemCase;
						items.Add(item);
			
						if (!noTarget) {
							targets.Add(trialTarget);
						}
					}
				}
			}

			// Randomize order
			if (!shuffle) {
				// Without the shuffle flag the targets get Shuffle with the fixed value 123456;
				// the else branch calls it with no argument.
				targets.Shuffle(123456);
			} else {
				targets.Shuffle();
			}

			levelSettings.adaptationSettings.trialCount = targets.Count;
			levelSettings.adaptationSettings.minItems = targets.Count;
			levelSettings.adaptationSettings.maxItems = targets.Count;
		}
	}
}
