/*
 * Builds a fill-in-the-missing-part spelling trial on top of the base word trial. The target word
 * is split at random into a missing part at the start or the end and a given part. Each letter
 * becomes its own item carrying its position in the word. Given letters are shown as previews, and
 * missing letters are mixed with case-matched distractor letters.
 */
using System;
using System.Collections.Generic;
using QuateVia.game;
using UnityEngine.Assertions;
using UnityEngine;

namespace QuateVia.adaptation
{
	internal class WritingMissingPartAdaptation: EkapeliAlkuWordAdaptation
	{
		public enum AdaptationParams
		{
			[Template(typeof(string))]
			missingPartType,
			[Template(typeof(string))]
            indexName,
			[Template(typeof(bool))]
			ContinueOnWrong,
			[Template(typeof(bool))]
			DemosEnabled,
			[Template(typeof(int))]
			maxDistractors,
		}

		string missingPartType;

		public WritingMissingPartAdaptation() : base()
		{
		}

		public override Trial GetNextTrialInternal()
		{
			removeDash = false;
			var trial = base.GetNextTrialInternal();
			var target = trial.firstTarget;
			// The delimiter marks syllable boundaries: a middle dot is used if the word contains
			// one, otherwise a hyphen.
			var delimeter = target.RichText.Contains("·") ? "·" : "-";
			string missingPart = null;
			string givenPart = null;
			int prefixIndex;
			int middlePartIndex;
			
			// In letter mode, "talo" yields either a missing "t" (index 0) with a given "alo"
			// (indices 1 to 3), or a given "tal" (indices 0 to 2) with a missing "o" (index 3).
			if (missingPartType == "letter")
			{
				// remove delimeters
				target.RichText = target.RichText.Replace(delimeter, string.Empty);

				// split first letter to target, rest of letters given. Or the oposite
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					missingPart = target.RichText.Substring(0, 1);
					givenPart = target.RichText.Substring(1);
					prefixIndex = 1;
					middlePartIndex = 0;
				}
				else
				{
					missingPart = target.RichText.Substring(target.RichText.Length - 1, 1);
					givenPart = target.RichText.Substring(0, target.RichText.Length - 1);
					prefixIndex = 0;
					middlePartIndex = target.RichText.Length - 1;
				}
			}
			else
			{
				// split word to two parts: missingPart and givenPart
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					// For "ta-lo", the delimiter index is 2, which equals the length of the first
					// syllable once delimiters are stripped. The result is a missing "ta" at
					// positions 0 and 1 and a given "lo" starting at 2. With no delimiter, the
					// whole word goes missing.
					int indexOfDelimeter = target.RichText.IndexOf(delimeter);
					if (indexOfDelimeter < 0)
						indexOfDelimeter = target.RichText.Length;
					target.RichText = target.RichText.Replace(delimeter, string.Empty);
					missingPart = target.RichText.Substring(0, indexOfDelimeter);
					givenPart = target.RichText.Substring(indexOfDelimeter);
					prefixIndex = indexOfDelimeter;
					middlePartIndex = 0;
				}
				else
				{
					// For "ta-lo", lastIndex is 2, so the missing part is "lo" and the given part
					// is "ta-", which becomes "ta" after stripping. With no delimiter, lastIndex
					// is -1 and the whole word is missing.
					int lastIndex = target.RichText.LastIndexOf(delimeter);
					missingPart = target.RichText.Substring(lastIndex + 1);
					givenPart = target.RichText.Substring(0, target.RichText.Length - missingPart.Length);
					target.RichText = target.RichText.Replace(delimeter, string.Empty);
					givenPart = givenPart.Replace(delimeter, string.Empty);
					prefixIndex = 0;
					// The last syllable starts right after the given part.
					middlePartIndex = givenPart.Length;
				}
			}

			target.name = target.RichText;
			target.itemType = ItemType.MODEL;

			// These items keep the default item type. indexInWordFormingTarget places each letter
			// in the stripped word.
			for (int i = 0; i < missingPart.Length; i++)
			{
				string eachPart = missingPart.Substring(i, 1);
				TrialItem newTargetPart = new TrialItem(eachPart, eachPart);
				newTargetPart.indexInWordFormingTarget = middlePartIndex + i;
				trial.AddItem(newTargetPart);
			}

			for (int i = 0; i < givenPart.Length; i++)
			{
				string eachPart = givenPart.Substring(i, 1);
				TrialItem newTargetPart = new TrialItem(eachPart, eachPart);
				newTargetPart.itemType = ItemType.PREVIEW;
				newTargetPart.indexInWordFormingTarget = prefixIndex + i;
				trial.AddItem(newTargetPart);
			}

			// The case is matched to the first missing letter. Letters that occur in the missing
			// part are left out, so a distractor never duplicates a needed letter.
			List<string> letterScreenLetters = new List<string>();
			foreach (string x in GameSettings.generalSettings.letterScreenLetters)
			{
				//match upper vs lowercase of the target item
				string xchr = MatchCase(x, missingPart);
				
				//don't include correct letter in distractors
				if (!missingPart.Contains(xchr))
					letterScreenLetters.Add(xchr);
			}

			letterScreenLetters.Shuffle();
			// The missing letters plus the distractors total 5. A missing part of 5 or more
			// letters gets no distractors.
			for (int i = 0; i < 5 - missingPart.Length; ++i)
			{
				string xchr = letterScreenLetters[i];
				TrialItem xItem = new TrialItem(xchr, xchr);
				xItem.itemType = ItemType.DISTRACTOR;
				trial.AddItem(xItem);
			}
			
			trial.Items.Shuffle();
			return trial;
		}

		private string MatchCase(string s, string model)
		{
			// Only the first character of the model decides whether the whole candidate is
			// uppercased or lowercased.
			return char.IsUpper(model[0])
				? s.ToUpperInvariant()
				: s.ToLowerInvariant();
		}

		public override void SetupAdaptation()
		{
			base.SetupAdaptation();
			missingPartType = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.missingPartType, "letter");
		}
	}
}
