using UnityEngine;
using System;
using System.Text;
using QuateVia.ingame;
using System.Collections.Generic;
using QuateVia.adaptation.generaldimension;

namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// Holds one content list and picks targets from it. The list order matters: it starts as the
	/// file order, hard targets are taken from the earliest unknown entries, and
	/// PlayerSelectedSomething moves known entries to the front.
	/// </summary>
	public class Dimension
	{
		private const int CORRECT_PERCENTAGE_FROM_N_TRIALS = 10;
		private const int CORRECT_LIMIT = 3;

		private RequirementType requirementType;
		private DistractorGenerator distractorGenerator;
		private int howManyTargetsForHard;
		private bool onlyHard;
		private ContentData previousContent;
		private float targetCorrectPercentage = 0.75f;
		private TargetSelector targetSelector;
		private DimensionAdaptation adaptation;

		private List<float> previousTrialAnswers = new List<float>();
		private List<ContentData> difficultyAdjustedContent = new List<ContentData>();

		System.Random rand = new MersenneTwister ();

		public Dimension(DimensionAdaptation adaptation, ContentType type, string dimensionName, string contents, RequirementType requirementType, DistractorGenerator distractorGenerator, int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector)
		{
			this.adaptation = adaptation;
			this.ContentType = type;
			this.DimensionName = dimensionName;
			this.requirementType = requirementType;
			this.distractorGenerator = distractorGenerator;
			this.howManyTargetsForHard = howManyTargetsForHard;
			this.onlyHard = onlyHard;
			this.targetSelector = targetSelector;

			// Keep the same order as in content data file

			using (var reader = new System.IO.StringReader(contents))
			{
				string line;
				ContentData c;
				while((line = reader.ReadLine()) != null)
				{
					// Each non-blank line not starting with '#' reads as "content instance
					// instance ...", split on single spaces. A line with only content gets no
					// instances, and GetTarget then shows the content itself.
					line = line.Trim();
					if(line.Length <= 0 || line.StartsWith("#"))
						continue;

					c = new ContentData();
					string[] split = line.Split(' ');
					c.content = split[0];
					if(split.Length > 1)
					{
						for(int i = 1; i < split.Length; i++)
						{
							c.instances.Add(split[i]);
						}
					}
					
					difficultyAdjustedContent.Add(c);
				}
			}

			if(Game.IsDebugBuild)
				GeneralDimension.CheckForMissingSounds(difficultyAdjustedContent);
		}

		/// <summary>
		/// The trial orders list in the difficulty adjusted order
		/// </summary>
		public List<ContentData> DifficultyAdjustedContent { get { return this.difficultyAdjustedContent; } }

		/// <summary>
		/// Dimension name
		/// </summary>
		public string DimensionName { get; private set; }

		/// <summary>
		/// What the dimension measures
		/// </summary>
		public ContentType ContentType { get; private set; }
		
		/// <summary>
		/// Retrieves the next trial. Returns null if no trials are available.
		/// </summary>
		public Trial GetNextTrial()
		{
			ContentData targetData = null;
			string target = null;

			if(Game.IsDebugBuild)
				Debug.Log("Giving " + adaptation.PreferredTrialDifficulty + " trial.");
			
			bool getEasyTarget = false;
			switch(adaptation.PreferredTrialDifficulty)
			{
				default:
				case TrialDifficulty.DEFAULT:
					// With no recorded answers the ratio is float 0/0, which is NaN. NaN < 0.75 is
					// false, so a fresh window starts on a hard target. onlyHard blocks easy
					// targets only here; an EASY preference still gets one.
					getEasyTarget = GetCorrectPercentage() < targetCorrectPercentage && !onlyHard;
					break;
				case TrialDifficulty.EASY:
					getEasyTarget = true;
					break;
				case TrialDifficulty.HARD:
					getEasyTarget = false;
					break;
			};
			
			// Each branch falls back to the other kind, so null is returned only when neither an
			// easy nor a hard target yields a showable string.
			if(getEasyTarget)
			{
				targetData = GetEasyTarget();
				target = GetTarget(targetData);
				
				if(target == null)
				{
					targetData = GetHardTarget();
					target = GetTarget(targetData);
				}
			}
			else
			{
				targetData = GetHardTarget();
				target = GetTarget(targetData);
				
				// It is possible to select a targetData that is known and has no instances that could be selected
				// because it is the only grapheme in the word ("LL" -> "L").
				// To solve it we just reset the shown count and allow ourselves to get the same grapheme again.
				
				if(target != null)
					PlayerKnowledge.ResetShownCount(targetData.content);
				else
				{
					//failsafe if we cannot find anything
					targetData = GetEasyTarget();
					target = GetTarget(targetData);
				}
			}
			
			if(target == null)
				return null;
			
			// This runs after the ResetShownCount above, so a hard pick's count restarts before
			// being incremented.
			PlayerKnowledge.IncreaseShownCount(targetData.content, 1);
			Trial trial = new Trial ();
			TrialItem item = new TrialItem(target, target, string.Empty);
			item.SoundFolder = this.adaptation.levelSettings.trialSettings.soundFolder;
			item.isTarget = true;
			trial.AddItem(item);
			trial.AddItems(distractorGenerator.GetDistractors(difficultyAdjustedContent, item, targetData));
			// PlayerSelectedSomething and TrialFinished read this, so they need a trial served
			// first.
			this.previousContent = targetData;							
			return trial;
		}

		public float GetCorrectPercentageValuedByGuessChance()
		{
			// The window is trimmed on read rather than on add. Only the latest 10 answers count.
			while(previousTrialAnswers.Count > CORRECT_PERCENTAGE_FROM_N_TRIALS)
				previousTrialAnswers.RemoveAt(0);
			
			float correctScore = 0;
			
			for(int i = 0; i < this.previousTrialAnswers.Count; i++)
			{
				correctScore += previousTrialAnswers[i];
			}
			
			return correctScore / previousTrialAnswers.Count;
		}

		public float GetCorrectPercentage()
		{
			while(previousTrialAnswers.Count > CORRECT_PERCENTAGE_FROM_N_TRIALS)
				previousTrialAnswers.RemoveAt(0);

			float correctScore = 0;

			for(int i = 0; i < this.previousTrialAnswers.Count; i++)
			{
				// Any non-zero score counts as a full hit here, whereas the method above averages
				// the guess-adjusted scores.
				correctScore += previousTrialAnswers[i] > 0f ? 1f : 0f;
			}

			return correctScore / previousTrialAnswers.Count;
		}

		private ContentData GetHardTarget()
		{
			List<int> targetSelection = new List<int> ();
			
			// A hard target is some new grapheme that the player has possibility of
			// knowing with the currently known graphemes
			for(int i = 0; i < this.difficultyAdjustedContent.Count; i++)
			{
				if(!this.IsKnown(difficultyAdjustedContent[i].content) && this.CanAsk(difficultyAdjustedContent[i]))
				{
					targetSelection.Add(i);
					
					// Only the first howManyTargetsForHard matches in list order are candidates. A
					// value of 0 or less still yields one, because the check comes after the add.
					if(targetSelection.Count >= this.howManyTargetsForHard)
						break;
				}
			}
			
			// If not a single conent was added, then lets just pick an unknown content
			
			if(targetSelection.Count == 0)
			{
				// This fallback ignores CanAsk, so it may pick content whose requirements are not
				// yet met.
				for(int i = 0; i < this.difficultyAdjustedContent.Count; i++)
				{
					if(!this.IsKnown(difficultyAdjustedContent[i].content))
					{
						targetSelection.Add(i);
						
						if(targetSelection.Count >= this.howManyTargetsForHard)
							break;
					}
				}
			}
			
			if(targetSelection.Count == 0)
				return null;

			// Emphasize more difficult items
			if(targetSelection.Count > 1)
			{
				// Duplicating entries weights the draw. For example, [3, 5, 8] becomes [3, 5, 8,
				// 5, 3, 3], so index 3 appears three times and index 5 twice.
				targetSelection.Add(targetSelection[1]);
			}

			// Emphasize easier items
			if(targetSelection.Count > 0)
			{
				targetSelection.Add(targetSelection[0]);
				targetSelection.Add(targetSelection[0]);
			}

			return difficultyAdjustedContent[targetSelector.GetTarget(targetSelection, rand)];
		}
		
		private ContentData GetEasyTarget()
		{
			List<int> knownContent = new List<int> ();
			
			for(int i = 0; i < this.difficultyAdjustedContent.Count; i++)
			{
				if(IsKnown(difficultyAdjustedContent[i].content))
					knownContent.Add(i);
			}
			
			if(knownContent.Count > 0)
			{
				// Pick the content that has been shown the least amount of times
				int selectedContent = knownContent[0];
				int selectedContentCount = PlayerKnowledge.GetShownCount(difficultyAdjustedContent[selectedContent].content);
				for(int i = 0; i < knownContent.Count; i++)
				{
					int c = PlayerKnowledge.GetShownCount(difficultyAdjustedContent[knownContent[i]].content);
					
					// Strict < keeps the earlier index on ties. The chosen index is then added
					// twice more so the selector sees it repeatedly.
					if(c < selectedContentCount)
					{
						selectedContentCount = c;
						selectedContent = knownContent[i];
					}
				}
				
				// Add this item multiple time so it is more likely to be selected
				for(int i=0; i < 2; i++)
					knownContent.Add(selectedContent);
				
				if(Game.IsDebugBuild)
				{
					Debug.Log("Known items:");
					string items = string.Empty;
					for(int i=0; i < knownContent.Count;i++)
						items += difficultyAdjustedContent[knownContent[i]].content + ",";
					Debug.Log(items);
				}

				return difficultyAdjustedContent[this.targetSelector.GetTarget(knownContent, rand)];
			}
			
			return null;
		}

		private string GetTarget(ContentData targetData)
		{
			if(targetData == null)
				return null;
			
			// if the target is ingoring sound and instances, return the target itself as a target
			if(targetData.instances.Count == 0)
				return targetData.content;
			
			List<string> targetSelection = new List<string> ();
			
			// pick a random instance that we can show

			for(int i = 0; i < targetData.instances.Count; i++)
			{
				string instance = targetData.instances[i];
				// Instances are filtered only under the two alphabet-based requirement types.
				// Otherwise every instance is eligible.
				if((requirementType == RequirementType.knowsCharacters || requirementType == RequirementType.knowsAlphabetAndSyllableStructure) && !KnowsAlphabet(instance))
					continue;

				targetSelection.Add(instance);
			}
			
			if(targetSelection.Count == 0)
			{
				Debug.Log("NF " + targetData.content);
				return null;
			}

			return this.targetSelector.GetTarget(targetSelection, rand);
		}

		/// <summary>
		/// Trial is finished. Record the result.
		/// </summary>
		/// <param name="trialResult">Trial result.</param>
		/// <param name="recordResult">If set to <c>false</c> the result of this trial does not affect adaptation</param>
		public void TrialFinished(TrialResult trialResult, bool recordResult, int itemsCount, int repeatCount)
		{
			if(trialResult == TrialResult.CorrectOnFirst)
			{
				// A first-try answer is scored by how unlikely a guess was. With 4 items it scores
				// 1 - 1/4 = 0.75, and with 1 item it scores 0. The distractor generator is told
				// only about the first attempt (repeatCount 0).
				this.previousTrialAnswers.Add(1f - 1f / itemsCount);
			}
			else
			{
				this.previousTrialAnswers.Add(0);
			}
			
			if (recordResult && repeatCount == 0)
				this.distractorGenerator.TrialFinished(previousContent.content, trialResult);
		}

		/// <summary>
		/// Called whenever the player selected an item.
		/// </summary>
		/// <param name="answer">Player's answer</param>
		/// <param name="knowledgeChange">The value of how much the item knowledge is changed.</param>
		public void PlayerSelectedSomething(string answer, float knowledgeChange)
		{
			// This needs previousContent, which GetNextTrial sets.
			PlayerKnowledge.ChangeKnowledge(this.previousContent.content, knowledgeChange);

			// Only case where this would fail is when we play grapheme sound and user answered with the grapheme 
			if(answer.Length == 1 && Char.IsLetter(answer[0]) && IsKnown(answer))
			{
				DateTime learnDate = PlayerKnowledge.GetLearnedDate(QuateVia.player.PlayerHandler.CurrentPlayer, answer);
				
				if(learnDate.IsUnixZeroOrLess())
				{
					PlayerKnowledge.SetLearnedDate(QuateVia.player.PlayerHandler.CurrentPlayer, answer, DateTime.Now);
				}
			}

			// This is a stable partition: known items first, unknown after, each group keeping its
			// earlier relative order.
			List<ContentData> newContent = new List<ContentData> ();

			// First make known content as easy to pick as possible

			for(int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				ContentData data = difficultyAdjustedContent[i];
				if(IsKnown(data.content))
					newContent.Add(data);
			}

			// Add the rest of the items after
			for(int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				ContentData data = difficultyAdjustedContent[i];
				if(!IsKnown(data.content))
					newContent.Add(data);
			}

			difficultyAdjustedContent = newContent;
		}

		/// <summary>
		/// Returns true if player knows all the characters in the parameter.
		/// </summary>
		/// <param name="content">Content.</param>
		protected bool KnowsAlphabet(string content) 
		{
			for(int i = 0; i < content.Length; i++) 
			{
				// Non-letters are skipped, so an empty string or one with only punctuation counts
				// as known.
				if (!Char.IsLetter(content[i]))
					continue;

				if (!this.IsKnown(Char.ToString(content[i])))
					return false;
			}

			return true;
		}

		protected bool KnowsStructure(string structure)
		{
			string[] split = structure.Split('-');
			for(int i = 0; i < split.Length; i++)
			{
				// Parts are split on '-'. A part also passes if the same part with "LL" replaced
				// by "VV" is known.
				if(!IsKnown(split[i]) && !IsKnown(split[i].Replace("LL", "VV")))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether this instance can ask the content.
		/// </summary>
		protected bool CanAsk(ContentData contentData)
		{
			// No requirement
			if(requirementType == RequirementType.knowsNothing)
				return true;

			// Check if the alphabet requirement is met
			bool meetsAlphabetRequirement = false;
			
			// Content with no instances never meets this check. Any requirement type other than
			// noClue or these two also ends in false.
			if(requirementType == RequirementType.knowsCharacters || requirementType == RequirementType.knowsAlphabetAndSyllableStructure)
			{
				for(int i = 0; i < contentData.instances.Count; i++)
				{
					string instance = contentData.instances[i];
					if(this.KnowsAlphabet(instance))
					{
						meetsAlphabetRequirement = true;
						break;
					}
				}
			}
			
			if(!meetsAlphabetRequirement)
				return false;
			
			// Check if the structure requirement is met
			
			if(requirementType == RequirementType.knowsAlphabetAndSyllableStructure)
			{
				if(this.KnowsStructure(contentData.content))
					return true;
			}
			else
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Determines whether specified content is known or not.
		/// </summary>
		/// <param name="content">Content.</param>
		protected bool IsKnown(string content)
		{
			// An item counts as known once its knowledge value reaches 3.
			return PlayerKnowledge.GetItemKnowledge(content) >= Dimension.CORRECT_LIMIT;
		}

		/// <summary>
		/// Returns the amount of trials that are known by the player.
		/// </summary>
		public int GetKnownCount()
		{
			int known = 0;

			for(int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				ContentData data = difficultyAdjustedContent[i];
				if(IsKnown(data.content))
					known++;
			}

			return known;
		}

		/// <summary>
		/// Returns percentage of content and instances that are known by the player.
		/// </summary>
		public float GetPercentageKnown()
		{
			// With an empty list this is float 0/0, which gives NaN.
			return (float)GetKnownCount() / (float)difficultyAdjustedContent.Count;
		}

		/// <summary>
		/// Resets the data of previous trial results.
		/// </summary>
		public void ClearPreviousTrialKnowledge()
		{
			previousTrialAnswers.Clear();
		}

		public string PreviewNextHardItem(int count)
		{
			List<string> items = new List<string>();
			
			int fails = 0;
			
			// Each attempt goes through GetNextTrial, so previewing changes shown counts and
			// previousContent just as real trials do. It uses the current preferred difficulty,
			// not only hard picks. Duplicates are dropped, and the loop stops after 50 attempts
			// even if fewer than count items were found.
			while(items.Count < count && fails++ < 50)
			{
				Trial trial = GetNextTrial();
				
				if(trial == null)
					return null;
				
				string item = trial.firstTarget.RichText;
				
				bool contains = false;
				for(int i = 0; i < items.Count; i++)
				{
					string s = items[i];
					if(s.Equals(item))
					{
						contains = true;
						break;
					}
				}
				
				if(!contains)
					items.Add(item);
			}
			
			if(items.Count == 0)
				return null;
			
			StringBuilder sb = new StringBuilder();
			
			for(int i = 0; i < items.Count; i++)
			{
				string item = items[i];
				if(sb.Length > 0)
					sb.Append(", ");
				sb.Append(item);
			}

			return sb.ToString();
		}

		public string PrintState()
		{
			StringBuilder sb = new StringBuilder();
			
			List<string> known = new List<string>();
			List<string> unknown = new List<string>();

			for(int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				if(this.IsKnown(difficultyAdjustedContent[i].content))
					known.Add(difficultyAdjustedContent[i].content);
				else
					unknown.Add(difficultyAdjustedContent[i].content);
			}

			try
			{
				sb.Append((int)((float)known.Count / (float)(known.Count + unknown.Count) * 100) + "% ");
			}
			catch(Exception)
			{
			}

			for(int i=0; i < known.Count;i++)
			{
				if(i >= 1)
					sb.Append(",");
				sb.Append(known[i]);
			}
			
			sb.Append("|");
			
			for(int i=0; i < unknown.Count;i++)
			{
				if(i >= 1)
					sb.Append(",");
				sb.Append(unknown[i]);
			}

			return sb.ToString();
		}
	}
}
