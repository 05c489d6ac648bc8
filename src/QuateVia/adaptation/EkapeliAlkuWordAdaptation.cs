/*
 * Picks word trials for a word-recognition exercise: each trial shows one target word among
 * distractor words, and the next word comes from a content list that a persisted position walks
 * through. SetContent must run before GetNextTrialInternal, because it builds the word list, and
 * SetupAdaptation loads the saved position, the per-length distractor counts and the recent
 * accuracy. TrialFinished then adjusts the distractor count for that word length, advances and
 * saves the position, and counts down the remaining trials. GiveDemo may attach a demo trial to
 * the current trial, which spells the word out in syllables or letters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.ingame;
using QuateVia;
using QuateVia.player;
using System.Linq;
using QuateVia.Protobuf.Logging;
using Localization;

namespace QuateVia.adaptation
{
	public class EkapeliAlkuWordAdaptation : AdaptationBase
	{
		/// <summary>
		/// Level parameters read in SetupAdaptation, each with a default there: indexName
		/// "default", both flags false, maxDistractors 3.
		/// </summary>
		public enum AdaptationParams
		{
			[TemplateAttribute(typeof(string))]
			indexName,
			[TemplateAttribute(typeof(bool))]
			ContinueOnWrong,
			[TemplateAttribute(typeof(bool))]
			DemosEnabled,
			[TemplateAttribute(typeof(int))]
			maxDistractors
		}

		private IList<WordAdaptationWord> content;
		/// <summary>
		/// Stays -1 until SetupAdaptation loads the level's trial count, and TrialFinished only
		/// counts down while it is above zero.
		/// </summary>
		private int trialsLeft = -1;
		public ItemCase letterCaseSetting = ItemCase.Undefined;
		/// <summary>
		/// Position in content for the next trial, stored per indexName in player progress so a
		/// later level with the same name resumes here.
		/// </summary>
		private int index = 0;
		/// <summary>
		/// The current trial, shared by GetNextTrialInternal, GiveDemo and TrialFinished.
		/// </summary>
		private Trial trial;
		private bool continueOnWrong; 

		private string indexName = "default";

		private bool DemosEnabled = false;

		/// <summary>
		/// Distractor counts keyed by word length, so short and long words adapt separately;
		/// lengths without an entry use defaultDistractorCount.
		/// </summary>
		private Dictionary<int, int> distractorCount = new Dictionary<int, int>();

		public int defaultDistractorCount = 2;

		private int trialsSinceLastDemo = 0;

		/// <summary>
		/// Correct fraction of recent multi-letter trials, computed in SetupAdaptation and used to
		/// tune how often demos appear.
		/// </summary>
		private float WordCorrectAnswerPercentage = 0;

		private int shownDemosOnThisLevel = 0;

		private bool givenAnswerToTrial;

		protected bool removeDash = true;

		public class WordAdaptationWord
		{
			public string target;
			public string[] distractors;
			/// <summary>
			/// Set in SetContent for single letters the player already knows well;
			/// GetNextTrialInternal skips dead words.
			/// </summary>
			internal bool dead = false;
		}

		public EkapeliAlkuWordAdaptation()
		{
		}

		public override Trial GetNextTrialInternal()
		{
			int trialIndex = index;
			givenAnswerToTrial = false;

			// Skips dead words by moving both the candidate and the saved position forward. Past
			// the end of the list, a random word is picked instead. EASY moves back and HARD moves
			// forward by 10 to 19 words, clamped to the list bounds.
			while (true)
			{
				if (trialIndex >= content.Count)
					trialIndex = UnityEngine.Random.Range(0, content.Count);

				switch (PreferredTrialDifficulty)
				{
					case TrialDifficulty.EASY:
						trialIndex = Mathf.Max(0, trialIndex - UnityEngine.Random.Range(10, 20));
						break;
					case TrialDifficulty.HARD:
						trialIndex = Mathf.Min(content.Count - 1, trialIndex + UnityEngine.Random.Range(10, 20));
						break;
					case TrialDifficulty.DEFAULT:
					default:
						break;
				}

				if (!content[trialIndex].dead)
					break;

				trialIndex++;
				index++;
			}


			string word = content[trialIndex].target;
			// Dashes mark syllables; they are kept only when the player has syllable marks on.
			if (removeDash && !QuateVia.player.PlayerHandler.CurrentPlayer.progress.SyllableMarksOn())
			{
				word = word.Replace("-", string.Empty);
			}

			string target = AdaptationBase.HandleCase(word, this.letterCaseSetting);
			trial = new Trial();

			int dcount;

			// Distractor count for this word length, capped by maxDistractors when that is not
			// negative.
			if (!distractorCount.TryGetValue(target.Length, out dcount))
				dcount = defaultDistractorCount;

			if (maxDistractors >= 0)
				dcount = Mathf.Min(dcount, maxDistractors);

			int doubleLetterDistractors = 0;
			if (word.Length > 1)
			{

				// The chance grows with the distractor count: 1 gives 5%, 2 gives 45% and 3 gives
				// 85% that one double-letter distractor is requested.
				int doubleLetterDistractorChance = 5 + (dcount - 1) * 40;

				if (UnityEngine.Random.Range(0, 100) < doubleLetterDistractorChance)
				{
					doubleLetterDistractors = 1;
				}
			}


			string[] distractors = FindDistractors(word, dcount, doubleLetterDistractors, content[trialIndex].distractors);

			for (int j = 0; j < distractors.Length; j++)
			{
				string answerstring = AdaptationBase.HandleCase(distractors[j], this.letterCaseSetting);

				// Each item's display text shows syllable dashes as middle dots.
				TrialItem item = new TrialItem(answerstring, answerstring.Replace("-", "·"));
				trial.AddItem(item);
			}

			if (trial.Contains(target))
			{
				Debug.LogError("Trial already contains " + target + " as distractor!");
			}

			// The target is added after the distractors and the list is shuffled, so its position
			// is random.
			TrialItem item2 = new TrialItem(target, target.Replace("-", "·"));
			item2.isTarget = true;
			item2.InitItemSound(true);
			trial.AddItem(item2);

			trial.Items.Shuffle();

			trialsSinceLastDemo++;
			// At most two demos per level, and only for words longer than one letter.
			if (DemosEnabled && target.Length > 1 && shownDemosOnThisLevel < 2)
			{
				GiveDemo(word);
			}

			return trial;
		}

		/// <summary>
		/// Takes up to dcount forced distractors from the content line, in shuffled order (the
		/// stored array itself is shuffled) and with dashes removed. If those fall short,
		/// FinnishWordDistractorGenerator fills the rest, and it receives the ones already chosen.
		/// </summary>
		private string[] FindDistractors(string word, int dcount, int doubleLetterDistractors, string[] ForcedDistractors)
		{
			List<string> Distractors = new List<string>();

			if (ForcedDistractors != null)
			{
				ForcedDistractors.Shuffle();
				for (int i = 0; Distractors.Count < dcount && i < ForcedDistractors.Length; i++)
				{
					Distractors.Add(ForcedDistractors[i].Replace("-", string.Empty));
				}
			}

			int missingDCount = dcount - Distractors.Count;
			if (missingDCount > 0)
			{
				string[] generatedDistractors = dimension.FinnishWordDistractorGenerator.GetRandomDistractors(word, missingDCount, doubleLetterDistractors, Distractors.ToArray());
				Distractors.AddRange(generatedDistractors);
			}

			return Distractors.ToArray();
		}

		/// <summary>
		/// Returns false as soon as any letter has knowledge below 4 in both upper and lower case.
		/// Characters that are not letters are ignored, and an empty string returns true.
		/// </summary>
		private bool KnowsLetters(string p)
		{
			for (int i = 0; i < p.Length; i++)
			{
				string s = p.Substring(i, 1);
				if (char.IsLetter(p, i))
				{
					float k = Mathf.Max(PlayerKnowledge.GetItemKnowledge(s.ToLowerInvariant()), PlayerKnowledge.GetItemKnowledge(s.ToUpperInvariant()));
					if (k < 4)
					{
						return false;
					}
				}
			}
			return true;
		}

		private void GiveDemo(string word)
		{

			// A demo is wanted on each of the first 15 positions, on every third position below
			// 30, or at random with a chance that drops as accuracy and position rise.
			bool showDemo = false;
			if (index < 15)
				showDemo = true;

			if (index < 30 && index % 3 == 0)
				showDemo = true;

			// Example: 70% accuracy at position 50 gives 1 - 0.7 - 0.1 - 0.1 = 0.1, so a 10%
			// chance; zero or negative means no random demo.
			float demoFrequency = (1f - WordCorrectAnswerPercentage - .1f) - index * 0.002f;

			if (UnityEngine.Random.Range(0f, 1f) < demoFrequency)
				showDemo = true;

			if (showDemo)
			{
				// After the first demo of a level, more than three trials must pass before another
				// one.
				if (trialsSinceLastDemo > 3 || shownDemosOnThisLevel == 0)
				{
					shownDemosOnThisLevel++;
					trialsSinceLastDemo = 0;

					string demoWord = null;
					// Early positions demo the current word itself. Later ones demo one of the six
					// words most similar to it, so the answer is not given away.
					if (index < 15)
					{
						demoWord = HandleCase(word, this.letterCaseSetting);
					}
					else
					{
						List<WordAdaptationWord> sorted = new List<WordAdaptationWord>(content);
						// Only words of equal length that differ from the current word score 1000
						// minus their edit distance, and all others score 0. Returning valB - valA
						// sorts scores from high to low.
						sorted.Sort((WordAdaptationWord a, WordAdaptationWord b) =>
						{
							int valA = 0;
							if (a.target.Length == word.Length && a.target != word)
							{

								int levenDist = LevenshteinDistance(a.target, word);
								valA = 1000 - levenDist;
							}


							int valB = 0;
							if (b.target.Length == word.Length && b.target != word)
							{
								int levenDist = LevenshteinDistance(b.target, word);
								valB = 1000 - levenDist;
							}
							return -valA + valB;
						});

						demoWord = HandleCase(sorted[UnityEngine.Random.Range(0, Mathf.Min(sorted.Count, 6))].target, this.letterCaseSetting);
					}


					Trial demoTrial = new Trial();
					// The demo hangs on the current trial; its first item is the whole word
					// without dashes, followed by one item per syllable or, if there are no
					// dashes, one per character.
					trial.demo = demoTrial;

					TrialItem item = new TrialItem(demoWord, demoWord.Replace("-", string.Empty));
					item.InitItemSound(true);
					item.isTarget = true;
					trial.demo.AddItem(item);

					if (demoWord.Contains("-"))
					{
						string[] parts = demoWord.Split('-');
						foreach (string part in parts)
						{
							TrialItem demoItem = new TrialItem(part, part);
							demoItem.InitItemSound(true);
							demoTrial.AddItem(demoItem);
						}
					}
					else
					{
						for (int i = 0; i < demoWord.Length; i++)
						{
							string s = demoWord.Substring(i, 1);
							TrialItem demoItem = new TrialItem(s, s);
							demoItem.InitItemSound(true);
							demoTrial.AddItem(demoItem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Edit distance by dynamic programming: d[i,j] is the cost of turning the first i
		/// characters of s into the first j of t. Example: "cat" to "cut" is 1 substitution, so 1.
		/// Null and empty strings count as length 0.
		/// </summary>
		static public Int32 LevenshteinDistance(string s, string t)
		{
			if (string.IsNullOrEmpty(s))
			{
				if (string.IsNullOrEmpty(t))
					return 0;
				return t.Length;
			}

			if (string.IsNullOrEmpty(t))
			{
				return s.Length;
			}

			int n = s.Length;
			int m = t.Length;
			int[,] d = new int[n + 1, m + 1];

			int i = 0;
			while (i <= n)
			{
				d[i, 0] = i++;
			}
			int j = 1;
			while (j <= m)
			{
				d[0, j] = j++;
			}
			for (int i2 = 1; i2 <= n; i2++)
			{
				for (int j2 = 1; j2 <= m; j2++)
				{
					int cost = (t[j2 - 1] == s[i2 - 1]) ? 0 : 1;
					int min1 = d[i2 - 1, j2] + 1;
					int min2 = d[i2, j2 - 1] + 1;
					int min3 = d[i2 - 1, j2 - 1] + cost;
					d[i2, j2] = Math.Min(Math.Min(min1, min2), min3);
				}
			}

			return d[n, m];
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return trialsLeft;
		}

		public override void SetupAdaptation()
		{
			trialsLeft = levelSettings.adaptationSettings.trialCount;
			letterCaseSetting = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();

			// Saved per-length distractor counts; an empty dictionary is used when none are saved.
			this.distractorCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.EkapeliAlkuWordAdaptationDistractorCount, new Dictionary<int, int>());

			Dictionary<string, int> indexes = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex, null);

			continueOnWrong = levelSettings.adaptationSettings.GetAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.ContinueOnWrong, false);
			DemosEnabled = levelSettings.adaptationSettings.GetAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.DemosEnabled, false);
			MaxDistractors = levelSettings.adaptationSettings.GetAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.maxDistractors, 3);

			indexName = levelSettings.adaptationSettings.GetAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.indexName, indexName);

			// Stays 0 when no positions are saved or none exists for this indexName, because
			// TryGetValue writes 0 on a miss.
			index = 0;
			if (indexes != null)
				indexes.TryGetValue(indexName, out index);

			List<ProtoMiniLog> miniLogs = QuateVia.player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
			int trialCount = 0;
			int correctTrialCount = 0;
			int maxTrialCount = 20;

			// Walks each log's trials from last to first, counting only targets longer than one
			// character, and stops after counting 21.
			foreach (ProtoMiniLog miniLog in miniLogs)
			{
				for (int i = miniLog.trials.Count - 1; i >= 0; i--)
				{
					ProtoMiniLogTrial trial = miniLog.trials[i];
					if (trial != null && trial.target != null && trial.target.Length > 1)
					{
						if (trial.answerWasCorrect)
							correctTrialCount++;
						trialCount++;

						if (trialCount > maxTrialCount)
							break;
					}
				}

				if (trialCount > maxTrialCount)
					break;
			}

			// The divisor is at least 20, so a short history keeps accuracy low: 5 correct of 8
			// gives 5/20 = 0.25.
			if (trialCount < maxTrialCount)
				trialCount = maxTrialCount;

			WordCorrectAnswerPercentage = correctTrialCount / (float)trialCount;
		}

		public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
		{
			// Saves the adapted distractor counts without triggering a save to the server.
			QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationDistractorCount, this.distractorCount, DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			if (trialResult == TrialResult.Canceled)
				return;

			int distractorCount = this.defaultDistractorCount;
			if (!this.distractorCount.TryGetValue(trial.firstTarget.PlainText.Length, out distractorCount))
			{
				distractorCount = this.defaultDistractorCount;
			}

			// Correct on the first try adds a distractor, up to MaxDistractors. Any other
			// uncanceled result removes one, down to a minimum of 1.
			if (trialResult == TrialResult.CorrectOnFirst)
			{
				distractorCount++;
				if (distractorCount > MaxDistractors)
					distractorCount = MaxDistractors;
			}
			else
			{
				distractorCount--;
				if (distractorCount < 1)
					distractorCount = 1;
			}
			this.distractorCount[trial.firstTarget.PlainText.Length] = distractorCount;


			// Moves to the next word only on a first-try success, unless continueOnWrong is set.
			// Other indexName entries in the saved dictionary are kept.
			if (trialResult == TrialResult.CorrectOnFirst || continueOnWrong)
			{
				index++;
				Dictionary<string, int> indexes = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex, null);
				if (indexes == null)
				{
					indexes = new Dictionary<string, int>();
				}
				indexes[indexName] = index;
				QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationIndex, indexes, DataChangeImportance.Normal);
			}

			if (trialsLeft > 0)
			{
				// With CountOnlyCorrectTrialsForLevelEnding, only first-try successes use up a
				// trial.
				if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
				{
					if (trialResult == TrialResult.CorrectOnFirst)
						trialsLeft--;
				}
				else
				{
					trialsLeft--;
				}
			}


			// Adds an "error in word" feedback at most once per level, showing the word in upper
			// case with its sound; words of one or two characters never trigger it.
			if (trialResult == TrialResult.Wrong
				&& !baseTrialGame.HasFeedback(LevelFeedback.LevelFeedbackID.ErrorInWord) 
				&& trial.firstTarget.PlainText.Length > 2)
			{
				LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.ErrorInWord, 3);
				feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
				feedback.AddText(Language.Get("feedback_errorInWord"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "errorinword"));
				feedback.AddText("\n<size=150>" + trial.firstTarget.PlainText.ToUpperInvariant() + "</size>", TrialItem.FindItemSound(trial.firstTarget.PlainText, levelSettings.trialSettings.soundFolder));

				baseTrialGame.AddLevelFeedback(feedback);
			}
		}

		public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
		{

			// Only the first answer to each trial sets the flag; GetNextTrialInternal clears it.
			if (givenAnswerToTrial)
				return;

			givenAnswerToTrial = true;
		}

		public override void SetContent(IList<string> contentIn)
		{
			this.content = new List<WordAdaptationWord>(contentIn.Count);

			for (int i = 0; i < contentIn.Count; i++)
			{
				// Each content line is comma-separated: the target word first, then optional
				// forced distractors, all trimmed.
				string[] lineParts = contentIn[i].Split(',');
				WordAdaptationWord w = new WordAdaptationWord();
				w.target = lineParts[0].Trim();

				if (w.target.Length == 1)
				{
					// Single letters the player knows above level 4 in either case are marked dead
					// and never shown.
					if (PlayerKnowledge.GetItemKnowledge(w.target.ToUpperInvariant()) > 4 || PlayerKnowledge.GetItemKnowledge(w.target.ToLowerInvariant()) > 4)
					{
						w.dead = true;
					}
				}

				if (lineParts.Length > 1)
				{
					w.distractors = new string[lineParts.Length - 1];
					for (int j = 0; j < w.distractors.Length; j++)
					{
						w.distractors[j] = lineParts[j + 1].Trim();
					}
				}

				this.content.Add(w);
			}
		}

		public override bool IsTrialDifficultySupported()
		{
			// Returning true lets the EASY and HARD cases in GetNextTrialInternal take effect.
			return true;
		}
	}
}
