/*
 * Builds spelling trials from word pairs where the longer word equals the shorter with one extra
 * character, such as tuli and tuuli. SetContent turns each pair into two trials, one per word, in
 * which the player picks the single or doubled letter among the word's other letters.
 * GetNextTrialInternal walks that list using a saved count of first-try correct answers. Progress
 * therefore persists across sessions, and a wrong answer repeats the same trial. SetupAdaptation
 * must run before SetContent, and the answer history is the same one AuditoryDurationAdaptation
 * keeps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.sound;

namespace QuateVia.adaptation
{
	public class AuditoryDurationWritingAdaptation: AdaptationBase
	{
		private List<Trial> contentToShow;
		private ItemCase letterCaseSetting;
		private List<bool> answerHistory;
		
		public override Trial GetNextTrialInternal ()
		{
			// The saved count of first-try correct answers doubles as the index of the next trial.
			int itemsCorrect = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.AuditoryDurationWritingAdaptationIndex, 0);
			int itemIndex = itemsCorrect;
			bool skipAudioIntro = false;
			// Past the end of the list, a random trial is chosen and its instruction sound is
			// removed.
			if (itemsCorrect >= contentToShow.Count)
			{
				itemIndex = Random.Range(0, contentToShow.Count);
				skipAudioIntro = true;
			}
			var trial = contentToShow [itemIndex].Clone();
			if (skipAudioIntro)
			{
				RemoveInstructionSound(trial);
			}
			trial.firstTarget.InitItemSound(true);
			trial.Items.Shuffle();
			return trial;	
		}

		private void RemoveInstructionSound(Trial trial)
		{
			foreach (TrialItem item in trial.Items)
			{
				if (item.itemType == ItemType.INSTRUCTION)
				{
					item.SetItemSound(null);
				}
			}
		}

		public override int GetTrialsLeft (bool includePracticeTrials = true)
		{
			return -1;
		}
		
		public override void SetupAdaptation ()
		{
			contentToShow = new List<Trial> ();
			letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase ();
			answerHistory = AuditoryDurationAdaptation.GetAnswerHistory();
		}

		public enum AdaptationParams
		{
			/// <summary>
			/// Optional sound name for the instruction item, read in SetContent.
			/// </summary>
			[Template (typeof(string))] endInstructionSound = 0,
		}
		
		/// <summary>
		/// Each non-empty line not starting with ';' holds two words separated by a tab or space,
		/// each written as word or word(image); without parentheses the raw text names the image.
		/// For tuli tuuli the longer word is tuuli, so u is the key character and t, l and i become
		/// selection items.
		/// </summary>
		public override void SetContent (IList<string> content)
		{
			int itemCount = 0;
			for (int i = 0; i < content.Count; i++) 
			{
				string line = content [i].Trim ();
				const string syllableSplitSeparator = "(";

				if (line.StartsWith (";") || line.Length == 0) {
					continue;
				}
				
				string[] parts = line.Split(new char[]{'\t', ' '});

			 	string[,] itemImagePairs = new string[parts.Length, 2];
				for (int p = 0; p < parts.Length; p ++) {
					int syllableSplit = parts[p].IndexOf (syllableSplitSeparator);
					if (syllableSplit >= 0) {
						int imageSplit = parts[p].IndexOf (")");
						itemImagePairs[p,0] = HandleCase(parts[p].Substring(0, syllableSplit), letterCaseSetting);
						itemImagePairs[p,1] = parts[p].Substring(syllableSplit + 1, imageSplit - syllableSplit - 1);
					} else {
						itemImagePairs[p,0] = HandleCase(parts[p], letterCaseSetting);
						itemImagePairs[p,1] = parts[p];
					}
				} 
				
				// Index 0 counts as the longer word unless the second word is strictly longer.
				int longerIndex = 0, shorter = 1;
				if (itemImagePairs[1,0].Length > itemImagePairs[0,0].Length) 
				{
					longerIndex = 1;
					shorter = 0;
				}
				string theCharacter = null;
				Trial trial = new Trial ();
				for (int j = 0; j < itemImagePairs[longerIndex,0].Length; j ++) 
				{
					string selectionItemString = itemImagePairs[longerIndex,0][j].ToString();
					string newStr = itemImagePairs[longerIndex,0].Remove(j, 1);
					// Every position whose removal gives the shorter word sets the key character,
					// so both letters of a double stay out of the selection items.
					if (newStr == itemImagePairs[shorter,0]) 
					{
						theCharacter = selectionItemString;
					} 
					else 
					{
						TrialItem selectionItem = new TrialItem (selectionItemString, selectionItemString, null);
						selectionItem.itemType = ItemType.SELECTION;
						trial.AddItem (selectionItem);
					}
				}

				// Cloned before the key-letter items are added, so both trials start from the same
				// plain selection letters.
				var trialShorter = trial.Clone();

				TrialItem theCharItem = new TrialItem(theCharacter, theCharacter, null);
				TrialItem distractor1 = new TrialItem(theCharacter + theCharacter, theCharacter + theCharacter, null);
				// The longer word's trial makes the doubled letter selectable and the single one a
				// distractor; the shorter word's trial swaps these roles.
				theCharItem.itemType = ItemType.DISTRACTOR;
				distractor1.itemType = ItemType.SELECTION;
				// Clones are added because the same two objects are reused with swapped types just
				// below.
				trial.AddItem(theCharItem.Clone());
				trial.AddItem(distractor1.Clone());
				
				distractor1.itemType = ItemType.DISTRACTOR;
				theCharItem.itemType = ItemType.SELECTION;
				trialShorter.AddItem(theCharItem.Clone());
				trialShorter.AddItem(distractor1.Clone());
				
				TrialItem modelItem = (new TrialItem (itemImagePairs[longerIndex,0], itemImagePairs[longerIndex,0], null));
				modelItem.itemType = ItemType.MODEL;
				modelItem.isTarget = true;
				modelItem.Image = itemImagePairs[longerIndex,1];
				modelItem.FindImage(this.levelSettings.trialSettings.imageFolder);
				trial.AddItem (modelItem);
				
				TrialItem modelItemShorter = (new TrialItem (itemImagePairs[shorter,0], itemImagePairs[shorter,0], null));
				modelItemShorter.itemType = ItemType.MODEL;
				modelItemShorter.isTarget = true;
				modelItemShorter.Image = itemImagePairs[shorter,1];
				modelItemShorter.FindImage(this.levelSettings.trialSettings.imageFolder);
				trialShorter.AddItem(modelItemShorter);

				// Copied from the shorter model, but added only to the longer word's trial.
				TrialItem instructionItem = modelItemShorter.Clone();
				instructionItem.isTarget = false;
				instructionItem.itemType = ItemType.INSTRUCTION;

				string instructionSound = levelSettings.adaptationSettings.GetAdaptationParam<string>(AuditoryDurationWritingAdaptation.AdaptationParams.endInstructionSound, null);
				// The end instruction sound is attached only for the first ten parsed pairs.
				if (instructionSound != null && itemCount < 10) {
					instructionItem.SetItemSound(new RandomSound[]{ new RandomSound(new string[] { instructionSound })});
				}
				trial.AddItem (instructionItem);
				
				// Pair n lands at indices 2n and 2n+1, with the shorter word first.
				contentToShow.Add (trialShorter);
				contentToShow.Add (trial);

				itemCount++;
			}
		}
		
		public override void TrialFinished (ingame.TrialResult trialResult, int answerClickedTimes)
		{
			
			if (trialResult == ingame.TrialResult.Canceled) {
				return;
			}
			
			// Only a first-try correct answer advances the saved index, stored with Normal
			// importance, unlike the history.
			if (trialResult == ingame.TrialResult.CorrectOnFirst)
			{
				AuditoryDurationAdaptation.UpdateAnswerHistory(true, answerHistory);
				int itemsCorrect = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.AuditoryDurationWritingAdaptationIndex, 0);
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AuditoryDurationWritingAdaptationIndex, 
					itemsCorrect + 1, DataChangeImportance.Normal);
			}
			else if (trialResult == ingame.TrialResult.Wrong)
			{
				AuditoryDurationAdaptation.UpdateAnswerHistory(false, answerHistory);
			}
		}
	}
}
