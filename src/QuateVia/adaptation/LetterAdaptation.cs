/*
 * Builds letter-recognition trials from what the current player knows about each letter.
 * SetupAdaptation must run before SetContent, which builds the per-letter items in a chosen letter
 * case, loads distractor probabilities and collects the pool of possible distractors.
 * GetNextTrialInternal repeats a canceled or wrongly answered trial, otherwise serves a queued
 * trial, otherwise picks an easy trial on a known letter or a hard one on a letter still being
 * learned. GenerateTrial fills the distractors from past mistakes, the probability queue and the
 * pool. PlayerSelectedAnswer updates knowledge from the first answer to a fresh trial,
 * TrialFinished records results and counts trials down, and EndAdaptation stores the letters still
 * being learned and announces newly learned ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.player;
using System.Globalization;
using UnityEngine;
using Localization;

namespace QuateVia.adaptation
{
	public class LetterAdaptation : AdaptationBase
	{
		/// <summary>
		/// Keyed by the case-adjusted letter text; each item's index is its insertion order, which
		/// breaks ties when sorting.
		/// </summary>
		private Dictionary<string,LetterAdaptationItem> letters = new Dictionary<string,LetterAdaptationItem>();
		/// <summary>
		/// Every content letter plus the mistakes from the distractor file and the optional extra
		/// letters, with no duplicates.
		/// </summary>
		private List<string> possibleDistractors = new List<string>();
		/// <summary>
		/// First-attempt results of fresh trials that had distractors; GetCorrectPercent reads the
		/// latest ones.
		/// </summary>
		private List<TrialResult> results = new List<TrialResult>();
		/// <summary>
		/// Follow-up trials queued by GiveHardTrial; they are served before any new target is
		/// chosen.
		/// </summary>
		private Queue<Trial> waitingTrials = new Queue<Trial>();
		private TargetSelector targetSelector = new TargetSelector();
		private System.Random rand = new System.Random();
		/// <summary>
		/// trialCount counts trials handed out and is compared with predictedTrialCount to switch
		/// to super-easy trials.
		/// </summary>
		private int trialsLeft = -1;
		private int trialCount = -1;

		public const string KEY_CURRENT_LEARNING_LETTERS = "currLetters";

		private WordChecker wordchecker = new WordChecker();

		public LetterAdaptation()
		{
		}

		// In test mode as many as possible random elements are replaced by pseudo random elements.
		// Pseudo random is also used for repeatable tests of materials adaption
		public bool TestMode
		{
			get
			{
				return testMode;
			}
			set
			{
				// A fixed seed makes target selection repeatable; choices that use
				// UnityEngine.Random (random case, hard distractor pick) stay random.
				if (value)
					rand = new System.Random (54326234);
				else
					rand = new System.Random ();
				testMode = value;
			}
		}

		/// <summary>
		/// previousTrial keeps an unshuffled clone of the last new trial so that a repeat gets a
		/// fresh copy with its tryCount raised.
		/// </summary>
		private bool repeatTrial;
		private Trial previousTrial;

		public bool playedThrough {
			get;
			private set;
		}

		/// <summary>
		/// Base number of unknown letters trained at the same time; each letter in extra training
		/// raises this limit by one in GetCurrentLearningItems.
		/// </summary>
		private const int ConcurrentLearningCount = 2;

		private int playerSelectedAnswerCalled;
		private Trial currentTrial;
		private string distractorProbabilityFile;
		private bool testMode;
		private float initiallyKnownPercent;
		private ItemCase letterCaseSetting;
		/// <summary>
		/// Static, so it survives between adaptation instances and a change of letter case from one
		/// level to the next can be detected; the default value means no case was chosen yet.
		/// </summary>
		private static ItemCase previousLetterCaseSetting;
		/// <summary>
		/// Ensures only the first answer given to a trial updates knowledge.
		/// </summary>
		private bool givenAnswerToTrial;
		private player.alerts.LetterMistakesAlert extraTrainingPairs;
		private string distractorLetters;
		private player.stats.CurrentPlayerKnowledge.PlayerKnowledge currentLetterKnowledge;

		public enum AdaptationParams {
			[Template(typeof(string))]
			distractorProbabilityFile,
			[Template(typeof(string))]
			additionalDistractorLetters
		}

		/// <summary>
		/// Letter case starts as Undefined unless the player's progress supplies one; SetContent
		/// may still replace it.
		/// </summary>
		public override void SetupAdaptation()
		{
			distractorProbabilityFile = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.distractorProbabilityFile, distractorProbabilityFile);
			distractorLetters = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.additionalDistractorLetters, null);
			trialsLeft = levelSettings.adaptationSettings.trialCount;

			// Default by letter case
			letterCaseSetting = ItemCase.Undefined;

			// Forced by player
			if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null) {
				letterCaseSetting = player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();
			}
		}

		public override void EndAdaptation(Protobuf.Logging.ProtoMiniLog log, LevelResult result)
		{
			base.EndAdaptation(log, result);

			// Set the letters we're still learning on
			if (player.PlayerHandler.CurrentPlayer.progressOverview != null)
			{
				// Stores up to three letters still being learned, joined as e.g. "a, b, c"; once
				// every letter was known at the start, the stored value is cleared.
				if (initiallyKnownPercent < 1f)
				{
					StringBuilder sb = new StringBuilder();
					List<LetterAdaptationItem> items = GetCurrentLearningItems();
					for (int i = 0, cnt = 0; i < items.Count && cnt < 3; ++i, ++cnt)
					{
						if (i > 0)
							sb.Append(", ");
						sb.Append(HandleCase(items[i].item.RichText, letterCaseSetting));
					}
					player.PlayerHandler.CurrentPlayer.progressOverview.SetString(KEY_CURRENT_LEARNING_LETTERS, sb.ToString());
				}
				else
				{
					player.PlayerHandler.CurrentPlayer.progressOverview.SetString(KEY_CURRENT_LEARNING_LETTERS, null);
				}
			}

			bool newLearnedLetter = false;
			string learnedLetters = string.Empty;
			List<string> newlyLearnedLetters = new List<string>();
			foreach (var pair in letters) {
				var i = pair.Value;

				// Newly learned means known now but not when SetContent ran; the learned date is
				// only written if none was stored before.
				if (this.isKnown(i) && !i.initiallyKnown) {
					if(PlayerKnowledge.GetLearnedDate(player.PlayerHandler.CurrentPlayer, i.item.RichText).IsUnixZeroOrLess()) {
						PlayerKnowledge.SetLearnedDate(player.PlayerHandler.CurrentPlayer, i.item.RichText, DateTime.Now);
					}

					if (learnedLetters.Length > 0)
						learnedLetters += ", ";
					learnedLetters += i.item.RichText;
					newlyLearnedLetters.Add(i.item.RichText);
					LearnedLettersScreen.newLetters.Add (i.item.RichText);
					newLearnedLetter = true;
				}
			}
			if (newLearnedLetter && GameSettings.generalSettings.letterScreenLetters != null) {
				GameHandler.Instance.QueueModule(SceneName.LearnedLettersScreen);
			}

			// Show alert message if the player learned new letter
			if (learnedLetters.Length > 0 && baseTrialGame != null)
			{
				LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.LearnedLetter, 0);
				feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
				feedback.AddGenericGood();
				feedback.texts.Add ("\n");
				// The single-letter text is used only when the joined string is one character
				// long, so "a, b" or a single multi-character letter uses the plural text.
				if (learnedLetters.Length == 1) {
					feedback.AddText(
						string.Format(Language.Get("feedback_learnedLettersSingle"), learnedLetters),
						ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "learned_letter_single")
					);
				}
				else
				{
					feedback.AddText(
						string.Format(Language.Get("feedback_learnedLettersMultiple"), learnedLetters),
						ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "learned_letter_multiple")
					);
				}
				foreach(string letter in newlyLearnedLetters) {
					var letterSound = TrialItem.FindItemSound(letter, levelSettings.trialSettings.soundFolder);
					feedback.sounds.Add(letterSound);
				}
				baseTrialGame.AddLevelFeedback(feedback);
			}
		}

		/// <summary>
		/// Looks up the knowledge of the same letter in the opposite case, e.g. "a" checks "A"; a
		/// character without case differences is compared with itself.
		/// </summary>
		private bool KnownInOtherCase(string letter)
		{
			string otherLetter;
			if (letter.ToUpperInvariant().Equals(letter))
				otherLetter = letter.ToLowerInvariant();
			else
				otherLetter = letter.ToUpperInvariant();
			return PlayerKnowledge.GetItemKnowledge(otherLetter) >= knownLimit;
		}

		public override void SetContent(IList<string> content)
		{
			string playerName = null;
			if(player.PlayerHandler.CurrentPlayer != null && !string.IsNullOrEmpty(player.PlayerHandler.CurrentPlayer.playerName)) {
				playerName = player.PlayerHandler.CurrentPlayer.playerName;
			}

			// Snapshot of per-letter performance used by isKnown for the rest of the session.
			currentLetterKnowledge = player.PlayerHandler.CurrentPlayer.GetCurrentPlayerKnowledge();

			List<TrialItem> itemsWithName = new List<TrialItem>();
			List<TrialItem> otherItems = new List<TrialItem>();

			if (content != null)
			{
				var parsedContent = ParseItemList(content);

				// Counts the content letters known in each case; e.g. 10 upper and 4 lower known
				// gives a difference of 6 (at least 3) with more than 5 upper, so lower case is
				// chosen.
				var knownLowerCases = 0;
				var knownUpperCases = 0;
				foreach(var c in parsedContent)
				{
					float itemKnowledge = PlayerKnowledge.GetItemKnowledge(c.RichText.ToUpperInvariant());
					if(itemKnowledge >= knownLimit) {
						knownUpperCases++;
					}
					itemKnowledge = PlayerKnowledge.GetItemKnowledge(c.RichText.ToLowerInvariant());
					if(itemKnowledge >= knownLimit) {
						knownLowerCases++;
					}
				}

				// A preset case whose letters are all already known is dropped and chosen again
				// below.
				if(letterCaseSetting == ItemCase.LowerCase && knownLowerCases == parsedContent.Count) {
					letterCaseSetting = ItemCase.Undefined;
				}
				if(letterCaseSetting == ItemCase.UpperCase && knownUpperCases == parsedContent.Count) {
					letterCaseSetting = ItemCase.Undefined;
				}

				// Figure out the right letter case if game fails to do so
				if(letterCaseSetting == ItemCase.Undefined) {

					// If much more upper cases are known, go to lower case
					if(knownUpperCases-knownLowerCases >= 3 && knownUpperCases > 5) {
						letterCaseSetting = ItemCase.LowerCase;
					}
					// If player knows all letters of both cases equally, choose randomly
					else if(knownUpperCases == parsedContent.Count) {
						if(UnityEngine.Random.value < 0.5f) {
							letterCaseSetting = ItemCase.UpperCase;
						}
						else {
							letterCaseSetting = ItemCase.LowerCase;
						}
					}
					else {
						letterCaseSetting = ItemCase.UpperCase;
					}

					// If changed from previous adaption, remind the player about the new instruction sound
					if(previousLetterCaseSetting != default(ItemCase) && previousLetterCaseSetting != letterCaseSetting) {
						if(letterCaseSetting == ItemCase.LowerCase)	overrideInstructionSound = "sound/lowercase_instruction";
						else if(letterCaseSetting == ItemCase.UpperCase) overrideInstructionSound = "sound/uppercase_instruction";
					}

					LearnedLettersScreen.letterCaseSetting = letterCaseSetting;
					previousLetterCaseSetting = letterCaseSetting;
				}

				// Only a custom alert supplies extra training pairs; its id depends on the chosen
				// case.
				var customAlert = player.PlayerHandler.CurrentPlayer.Alerts.GetAlert(letterCaseSetting == ItemCase.LowerCase ? "letterMistakesLower" : "letterMistakes");
				if(customAlert != null && customAlert.IsCustomAlert) {
					extraTrainingPairs = customAlert as player.alerts.LetterMistakesAlert;
				}

				foreach(var o in parsedContent)
				{
					// Letters appearing in the player's name (case-insensitive substring match)
					// are added first, so their lower index wins ties against equally known
					// letters in ItemComparer.
					if(playerName != null && playerName.ToLowerInvariant().Contains(o.RichText.ToLowerInvariant()))
						itemsWithName.Add(o.Clone());
					else
						otherItems.Add(o.Clone());
				}
			}

			AddContent(itemsWithName);
			AddContent(otherItems);

			int initiallyKnown = 0;
			int overallItemCount = 0;
			foreach (var pair in letters)
			{
				pair.Value.initiallyKnown = isKnown(pair.Value);
				if (pair.Value.initiallyKnown) initiallyKnown++;
				overallItemCount++;
			}
			// With no content this is 0/0, i.e. NaN, which fails both the < 1 test in
			// EndAdaptation and the > 0.7 test below.
			initiallyKnownPercent = ((float)initiallyKnown)/((float)overallItemCount);

			if (distractorProbabilityFile != null)
			{
				string text = ResourceList.Instance.GetText(distractorProbabilityFile);
				if (!string.IsNullOrEmpty(text))
				{
					using (System.IO.TextReader tr = new System.IO.StringReader(text))
					{
						string line;
						while ((line = tr.ReadLine()) != null)
						{
							line = line.Trim();
							// Each row is target,mistake,probability with exactly three fields;
							// other rows are skipped, as are rows whose target is not a content
							// letter. The number is parsed with invariant culture, so it uses '.'
							// as the decimal point, and an unparsable number throws.
							string[] parts = line.Split(new char[] { ',' });
							if (parts.Length != 3) continue;
							string target = HandleCase(parts[0], letterCaseSetting);
							string mistake = HandleCase(parts[1], letterCaseSetting);
							float prob = float.Parse(parts[2], CultureInfo.InvariantCulture.NumberFormat);
							LetterAdaptationItem item;
							if (letters.TryGetValue(target, out item))
							{
								LetterAdaptationItemDistractor dist = new LetterAdaptationItemDistractor();
								dist.letter = mistake;
								dist.probability = prob;
								item.distractorQueue.Add(dist);
								RememberPossibleDistractor(mistake);
							}
						}
					}
					// Each queue is sorted by ascending probability, so its end holds the most
					// likely mistakes.
					foreach (var letter in letters)
						letter.Value.distractorQueue.Sort(new DistractorComparer());
				}
				else
				{
					Debug.LogError("Letter adaptation set up to distractor file \"" + distractorProbabilityFile + "\" but it was not found.");
				}
			}

			// The extra distractor letters join the pool only when more than 70 % of the letters
			// were known at the start.
			if (initiallyKnownPercent > 0.7 && !string.IsNullOrEmpty(distractorLetters))
			{
				var parts = distractorLetters.Split(new char[] { ',' });
				foreach (var part in parts)
					this.RememberPossibleDistractor(HandleCase(part.Trim(), letterCaseSetting));
			}
		}

		private void AddContent(List<TrialItem> newLetters)
		{
			foreach (var item in newLetters)
			{
				LetterAdaptationItem lai = new LetterAdaptationItem();
				item.RichText = HandleCase(item.RichText, letterCaseSetting);
				item.name = item.RichText;
				lai.item = item;
				lai.index = letters.Count;
				lai.knowledge = PlayerKnowledge.GetItemKnowledge(item.RichText);
				letters[HandleCase(item.RichText, letterCaseSetting)] = lai;
				RememberPossibleDistractor(item.RichText);
			}
		}

		private void RememberPossibleDistractor(string richText)
		{
			if (!possibleDistractors.Contains(richText)) possibleDistractors.Add(richText);
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return trialsLeft;
		}

		public override bool IsTrialDifficultySupported() {
			return true;
		}

		/// <summary>
		/// Order of choice: repeat the previous trial, then a queued trial, then a super-easy trial
		/// past the predicted count, then an easy or hard trial by difficulty setting. trialCount
		/// grows on every call, repeats included.
		/// </summary>
		public override Trial GetNextTrialInternal()
		{
			givenAnswerToTrial = false;
			if (repeatTrial)
			{
				previousTrial.tryCount++;
				currentTrial = previousTrial.Clone();
			}
			else
			{
				currentTrial = null;
				if (waitingTrials.Count != 0)
					currentTrial = waitingTrials.Dequeue();

				if (currentTrial == null)
				{
					if (trialCount >= predictedTrialCount && predictedTrialCount > 0)
					{
						currentTrial = GiveEasyTrial(true);
					}
					else
					{
						switch (PreferredTrialDifficulty) {
							case TrialDifficulty.DEFAULT:
							default:
								// Fewer than three of the last four recorded results correct on
								// the first try gives an easy trial. With no results yet the
								// percentage is NaN, which fails the test and gives a hard trial.
								currentTrial = (this.GetCorrectPercent(4) < 0.75f) ? this.GiveEasyTrial(false) : this.GiveHardTrial(0);
								break;
							case TrialDifficulty.EASY:
								currentTrial = this.GiveEasyTrial(false);
								break;
							case TrialDifficulty.HARD:
								currentTrial = this.GiveHardTrial(0);
								break;
						}
					}
				}

				// The clone is taken before shuffling; a repeat therefore starts from the
				// unshuffled order and is shuffled again.
				previousTrial = currentTrial.Clone();
			}

			// Reshuffles the item order while the word checker flags the resulting texts, for at
			// most 51 shuffles; after that the last order is kept.
			int shuffleTries = 50;
			do {
				currentTrial.Items.Shuffle ();
			} while (shuffleTries-- > 0 && wordchecker.IsInappropriate (currentTrial.getTexts ()));

			trialCount++;

			return currentTrial;
		}

		/// <summary>
		/// Targets a letter still being learned; with none left, playedThrough is set and an easy
		/// trial is given instead once the selector returns no target.
		/// </summary>
		private Trial GiveHardTrial(int forcedDistractorCount = 0)
		{
			List<LetterAdaptationItem> canBeLearnedNow = this.GetCurrentLearningItems();
			if (canBeLearnedNow.Count <= 0)
				playedThrough = true;

			LetterAdaptationItem target = targetSelector.GetTarget(canBeLearnedNow, rand);
			if (target == null) return this.GiveEasyTrial ();

			// For knowledge below 1 a second trial on the same letter is queued at one knowledge
			// level higher, e.g. 0 distractors now and round(1²) = 1 in the queued trial.
			if (target.knowledge < 1)
				waitingTrials.Enqueue (this.GenerateTrial (target, 1, knowledgeOffset: 1f, forcedDistractorCount: 0));
			return this.GenerateTrial(target, 1, knowledgeOffset: 0, forcedDistractorCount: forcedDistractorCount);
		}

		/// <summary>
		/// Takes unknown letters in ItemComparer order up to two; a letter in extra training raises
		/// the limit, so one such letter allows three.
		/// </summary>
		private List<LetterAdaptationItem> GetCurrentLearningItems()
		{
			var list = new List<LetterAdaptationItem>();
			foreach (var pair in letters)
				list.Add(pair.Value);

			list.Sort(new ItemComparer(extraTrainingPairs));

			var result = new List<LetterAdaptationItem>();
			var count = ConcurrentLearningCount;
			foreach (var item in list)
			{
				if (this.isKnown(item)) continue;
				result.Add(item);
				if (item.isInExtraTraining) count++;
				if (result.Count >= count) break;
			}
			return result;
		}

		/// <summary>
		/// Orders letters by highest recorded mistake value first, then higher knowledge first,
		/// then lower index; comparing also marks letters with a mistake value above 0 as in extra
		/// training.
		/// </summary>
		private class ItemComparer : IComparer<LetterAdaptationItem>
		{
			private player.alerts.LetterMistakesAlert extraTrainingPairs;

			public ItemComparer(player.alerts.LetterMistakesAlert extraTrainingPairs) {
				this.extraTrainingPairs = extraTrainingPairs;
			}

			public int Compare(LetterAdaptationItem item1, LetterAdaptationItem item2)
			{
				if (extraTrainingPairs != null)
				{
					float mistake1 = extraTrainingPairs.GetHighestMistake(item1.item.RichText, 0f);
					float mistake2 = extraTrainingPairs.GetHighestMistake(item2.item.RichText, 0f);
					if (mistake1 > 0) item1.isInExtraTraining = true;
					if (mistake2 > 0) item2.isInExtraTraining = true;
					float diff = mistake1 - mistake2;
					if (diff < 0) return 1;
					if (diff > 0) return -1;
				}

				float k1 = PlayerKnowledge.GetItemKnowledge(item1.item.RichText);
				float k2 = PlayerKnowledge.GetItemKnowledge(item2.item.RichText);
				if (k1 < k2) return 1;
				if (k1 > k2) return -1;
				return item1.index - item2.index;
			}
		}

		/// <summary>
		/// Knowledge level at which a letter can count as known; shared by all instances.
		/// </summary>
		public static float knownLimit = 4f;

		/// <summary>
		/// A letter with knowledge at least 4 and no wrong answers is known. With wrong answers it
		/// also needs floor(wrong × 2.5) + 1 correct answers (2 wrong need 6). It must not be in
		/// extra training, and no other pool letter may have been chosen for it more than twice.
		/// </summary>
		private bool isKnown(LetterAdaptationItem target)
		{
			float knowlageLevel = target.knowledge;

			if(knowlageLevel >= knownLimit)
			{
				var letterPerformance = currentLetterKnowledge.GetPerformance(target.item.RichText);
				if(letterPerformance.wrongCount > 0)
				{
					int requiredCorrectCount = (int)(letterPerformance.wrongCount*2.5f)+1;
					if(letterPerformance.correctCount < requiredCorrectCount)
						return false;

					if (extraTrainingPairs != null && extraTrainingPairs.ContainsLetter(target.item.RichText, 0f))
						return false;

					var mistakeRichTexts = new List<string>();
					mistakeRichTexts.AddRange(possibleDistractors);
					var beforeCount = mistakeRichTexts.Count;
					mistakeRichTexts.Remove(target.item.RichText);
					if (beforeCount == mistakeRichTexts.Count) Debug.LogError("Error");
					foreach (var mistakeRichText in mistakeRichTexts)
					{
						if (letterPerformance.wrongAnswers.TryGetValue(mistakeRichText, out int wrongTimes))
						{
							if (wrongTimes > 2)
								return false;
						}
					}
				}

				return true;
			}
			return false;
		}

		private Trial GenerateTrial(LetterAdaptationItem target, float distractorCountMultiplier, float knowledgeOffset = 0f, int forcedDistractorCount = 0)
		{
			float knowledgeLevel = target.knowledge + knowledgeOffset;

			// Distractors = min(4, round(level² × multiplier)); e.g. level 1.5 on a hard trial
			// gives round(2.25) = 2, and level 2 on an easy trial (×0.5) also gives 2. A forced
			// count replaces this, and maxDistractors caps both.
			int distractorCount = Math.Min (4, Mathf.RoundToInt (knowledgeLevel * knowledgeLevel * distractorCountMultiplier));
			if (forcedDistractorCount > 0) {
				distractorCount = forcedDistractorCount;
			}

			if (this.maxDistractors > 0) {
				distractorCount = Math.Min (this.maxDistractors, distractorCount);
			}

			//We remove target richtext from distractor list so that in case we end up using
			//richtext with diferent appearance but same name we don't have target as a distractor.
			//(Otherwise pool can be exhausted and new distractors would be chosen from the first
			//item appearance which makes target visible twice - as target and as distractor)
			var distractorPool = new List<string>();
			distractorPool.AddRange(possibleDistractors);
			var beforeCount = distractorPool.Count;
			distractorPool.Remove(target.item.RichText);
			if (beforeCount == distractorPool.Count) Debug.LogError("Error");

			distractorPool.Shuffle ();

			var trial = new Trial();
			var itemKnowledge = player.PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target.item.RichText);

			// if we see mistakes, add a hard distractor
			if (distractorCount > 0) {
				AddHardDistractor (trial, itemKnowledge);
			}

			// Additional distractors
			for (int i = trial.Items.Count; i < distractorCount; ++i)
			{
				bool hasAdded = false;

				int increase_i = 0;
				int final_length = target.distractorQueue.Count;
				int movement = 1;
				// From knowledge 3 up the probability queue is walked from its end (most likely
				// mistakes), otherwise from its start (least likely).
				if (knowledgeLevel >= 3f) {
					increase_i = target.distractorQueue.Count - 1;
					final_length = 0;
					movement = -1;
				}

				// Go through distractor queue until we find a distractor that has not been seen in any level of the game
				if (itemKnowledge.distractorData != null && target.distractorQueue.Count > 0) {
					for (int j = increase_i; movement > 0 ? j < final_length : j >= final_length; j += movement) {
						try {
							if(trial.Contains(target.distractorQueue[j].letter)) continue;
						}
						catch(ArgumentOutOfRangeException aor) {
							Debug.LogError("Distractor index " + j + " first " + increase_i + " increase " + movement + " target " + target.item.name);
							Debug.LogException(aor);
						}
						Protobuf.Analysis.ProtoDistractorData distractorData;
						itemKnowledge.distractorData.TryGetValue(target.distractorQueue[j].letter, out distractorData);
						// Takes the first queue letter that is not already in the trial and has
						// never appeared with this target in any trial.
						if (distractorData == null || distractorData.timesAppearedInAllTrials == 0) {
							hasAdded = true;
							var distractor = new TrialItem(target.distractorQueue[j].letter, target.distractorQueue[j].letter);
							trial.AddItem (distractor);
						}

						if (hasAdded) {
							break;
						}
					}
				}

				if (!hasAdded)
				{
					// If everything the player has ever seen has also been shown in a very plausible distractor letter, use random letter
					if (distractorPool.Count == 0) break;
					for (int j = 0; j < distractorPool.Count; ++j)
					{
						bool contained = false;
						for (int k = 0; k < trial.Items.Count; ++k)
						{
							// Pool entries already in the trial (compared ignoring case) are
							// removed and skipped.
							if (trial.Items[k].RichText.EqualsIgnoreCase(distractorPool[j]))
							{
								contained = true;
								distractorPool.RemoveAt(j);
								j--;
								break;
							}
						}
						if (!contained)
						{
							var distractor = new TrialItem(distractorPool[j], distractorPool[j]);
							distractorPool.RemoveAt(j);
							trial.AddItem(distractor);
							break;
						}
					}
				}
			}
				
			// The target is added last; GetNextTrialInternal shuffles the items afterwards.
			var targetItem = target.item.Clone();
			if (!testMode)
				targetItem.InitItemSound ();
			targetItem.isTarget = true;
			trial.AddItem(targetItem);

			return trial;
		}

		/// <summary>
		/// Prefers the letter paired with this one in extra training. Otherwise it picks randomly
		/// among the three highest-scoring past distractors not yet in the trial. Returns false
		/// when neither source gives a letter.
		/// </summary>
		private bool AddHardDistractor(Trial trial, Protobuf.Analysis.ProtoItemDistractorKnowledge idk) {

			if (extraTrainingPairs != null)
			{
				var pair = extraTrainingPairs.FindMistakePair(idk.itemName);
				if (pair != null) {
					var distractorText = HandleCase(pair, letterCaseSetting);
					var distractor = new TrialItem(distractorText, distractorText);
					trial.AddItem (distractor);
					return true;
				}
			}

			if (idk.distractorData != null) {

				var sortedPairs = new List<KeyValuePair<string, Protobuf.Analysis.ProtoDistractorData>>();

				foreach (var pair in idk.distractorData) {

					if (trial.Contains (pair.Key)) {
						continue;
					}

					sortedPairs.Add(pair);
				}
				sortedPairs.Sort (new DistractorDifficultySorter());
				if (sortedPairs.Count == 0) {
					return false;
				}

				// Range with int arguments excludes the upper bound, so choice is 0 to 2 and picks
				// from the end of the ascending list.
				int choice = UnityEngine.Random.Range( 0, Math.Min(3, sortedPairs.Count) );
				var selected = sortedPairs [sortedPairs.Count - choice - 1];
				var distractor = new TrialItem(HandleCase(selected.Key, letterCaseSetting), HandleCase(selected.Key, letterCaseSetting));
				trial.AddItem (distractor);
				return true;
			}

			return false;
		}

		public class DistractorDifficultySorter : IComparer<KeyValuePair<string, Protobuf.Analysis.ProtoDistractorData>>
		{
			public int Compare(KeyValuePair<string, Protobuf.Analysis.ProtoDistractorData> c1, KeyValuePair<string, Protobuf.Analysis.ProtoDistractorData> c2)
			{
				// prioritize mistakes, slightly penalize appearances to get some variety
				int correctness1 = c1.Value.timesWronglySelected * 2 - c1.Value.timesAppearedInAllTrials;
				int correctness2 = c2.Value.timesWronglySelected * 2 - c2.Value.timesAppearedInAllTrials;
				return correctness1.CompareTo (correctness2);
			}
		}

		/// <summary>
		/// Targets an already known letter with half the distractor multiplier; superEasy forces
		/// exactly one distractor. With no known letter it falls back to a hard trial with the same
		/// forced count.
		/// </summary>
		private Trial GiveEasyTrial(bool superEasy = false )
		{
			int forcedDistractorCount = 0;
			if (superEasy)
				forcedDistractorCount = 1;

			List<LetterAdaptationItem> canBeLearnedNow = new List<LetterAdaptationItem>();
			foreach (var pair in letters)
				if (isKnown (pair.Value))
					canBeLearnedNow.Add (pair.Value);

			if (canBeLearnedNow.Count == 0)
				return this.GiveHardTrial (forcedDistractorCount);

			LetterAdaptationItem target = targetSelector.GetTarget(canBeLearnedNow, rand);
			return this.GenerateTrial (target, 0.5f, forcedDistractorCount: forcedDistractorCount);
		}

		/// <summary>
		/// Share of first-try correct answers among the last lastTrialsToAccount results; e.g.
		/// three of four gives 0.75, and no results give NaN.
		/// </summary>
		private float GetCorrectPercent(int lastTrialsToAccount)
		{
			int n = 0, pos = 0;
			for (int i = results.Count-1; i >= System.Math.Max( 0, results.Count - lastTrialsToAccount); i--)
			{
				if (results [i] == TrialResult.CorrectOnFirst)
					pos++;
				n++;
			}
			return (float)pos / (float)n;
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			// A canceled trial is repeated without being recorded or counted.
			if (trialResult == TrialResult.Canceled)
			{
				repeatTrial = true;
				return;
			}

			// Only the first showing of a fresh trial with distractors is recorded, so repeats
			// never change the correct percentage.
			if (!repeatTrial && currentTrial.tryCount == 0 && currentTrial.Items.Count > 1)
				results.Add(trialResult);

			// Any result other than first-try correct makes the next trial a repeat of this one.
			repeatTrial = !(trialResult == TrialResult.CorrectOnFirst);

			if (trialsLeft > 0)
			{
				// When only correct trials end the level, wrong answers do not use up trials.
				if (this.levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
				{
					if (trialResult == TrialResult.CorrectOnFirst)
						trialsLeft--;
				}
				else
					trialsLeft--;
			}
		}

		public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
		{
			// Answers to repeated trials, and any later answers to the same trial, do not change
			// knowledge.
			if (currentTrial.tryCount > 0) {
				return;
			}

			if (givenAnswerToTrial) {
				return;
			}
			givenAnswerToTrial = true;

			// If the player did know something odd about the choices and the correct answer, don't update
			// knowledge too drastically
			reliabilityMultiplier = this.RecordLetterKnowledge (selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);

			// Update adaption item knowledge
			foreach (var pair in letters)
			{
				var item = pair.Value;
				if (item.item.RichText.EqualsIgnoreCase (selectedItem)) {
					item.knowledge = PlayerKnowledge.GetItemKnowledge (selectedItem);
				}
			}

			// Distractor knowledge is recorded only when exactly one correct answer and at least
			// one wrong answer were visible.
			if (correctAnswersVisible.Count == 1 && wrongAnswersVisible.Count > 0) {
				QuateVia.Analysis.LetterKnowledge.addItemKnowledge (correctAnswersVisible [0], selectedItem, wrongAnswersVisible);
			}

			playerSelectedAnswerCalled++;
		}

		public void OnDestroy()
		{
			if (playerSelectedAnswerCalled == 0 && results.Count > 0)
				Debug.LogError("Game module didn't call PlayerSelectedAnswer, but the adaptation expected it.");
		}

		/// <summary>
		/// Sorts distractors by ascending probability.
		/// </summary>
		private class DistractorComparer : IComparer<LetterAdaptationItemDistractor>
		{
			public int Compare(LetterAdaptationItemDistractor item1, LetterAdaptationItemDistractor item2)
			{
				float d1 = item1.probability;
				float d2 = item2.probability;
				if(d1 > d2) return 1;
				if(d1 < d2) return -1;
				return 0;
			}
		}

		/// <summary>
		/// Share of letters currently known; with no letters this is 0/0, i.e. NaN.
		/// </summary>
		public float getPercentKnown()
		{
			int known = 0;
			int nro = 0;
			foreach (var pair in letters)
			{
				nro++;
				if (this.isKnown(pair.Value))
				{
					known++;
				}
			}
			return ((float)known) / ((float)nro);
		}

	}
}
