/*
 * Runs a two-choice listening drill. Each trial plays a target word and shows it beside one
 * generated distractor, and the player picks the spoken one. A pool of at least four words is
 * refilled from the configured list, preferring words whose stored knowledge is below the limit. A
 * word leaves the pool once first-try answers raise its knowledge to that limit. Knowledge is
 * cached per word, and a rolling right/wrong history is loaded from and saved to player progress,
 * shared with the writing variant. SetupAdaptation must run before SetContent, because it creates
 * the word list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.sound;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using QuateVia.player;

namespace QuateVia.adaptation
{
	/// <summary>
	/// The player hears a word and selects the appropriate spoken word from two words that the game shows.
	/// </summary>
	public class AuditoryDurationAdaptation : AdaptationBase
	{
		/// <summary>
		/// Knowledge at or above this value marks a word as learned; each first-try answer adds 1,
		/// so a word at 3 needs two more.
		/// </summary>
		private const float WORD_KNOWLEDGE_LIMIT = 5f;
		private const int TRAIN_N_WORDS_CONCURRENTLY = 4;

		public const int ANSWER_HISTORY_SIZE = 20;
		private List<bool> answerHistory;
		
		private List<string> words;
		/// <summary>
		/// Scan start for FindWordsToTrain; it only moves forward, so earlier words return only
		/// through the random fallback.
		/// </summary>
		private int minimumWordIndex;
		private List<string> potentialWords = new List<string>();

		private string currentWord;
		private string previousWord;
		private Dictionary<string, float> knowledge = new Dictionary<string, float>();

		/// <summary>
		/// Stays -1 until SetupAdaptation copies the configured count; TrialFinished decrements it
		/// only while it is above zero.
		/// </summary>
		private int trialsLeft = -1;

		private ItemCase letterCaseSetting;
		
		public override Trial GetNextTrialInternal()
		{
			FindWordsToTrain();
			
			// A repeat of the previous word is redrawn once, and the second draw is used even if
			// it repeats again.
			currentWord = potentialWords[Random.Range(0, potentialWords.Count)];					
			if (previousWord != null && currentWord.Equals(previousWord))
			{
				currentWord = potentialWords[Random.Range(0, potentialWords.Count)];
			}
			previousWord = currentWord;

			string modelItem = HandleCase(currentWord, letterCaseSetting);
			// Hyphens mark syllables; with marks off they are stripped, otherwise they stay in the
			// item and display as middle dots.
			if (!PlayerHandler.CurrentPlayer.progress.SyllableMarksOn()) {
				modelItem = modelItem.Replace ("-", string.Empty);
			}
			Trial trial = new Trial();
			TrialItem model = new TrialItem(modelItem, modelItem.Replace("-", "·"), null);
			model.isTarget = true;
			model.InitItemSound(true);
			trial.AddItem(model);
			
			
			// The distractor is derived from the already cased and possibly unhyphenated text.
			string[] distractors = FinnishWordDistractorGenerator.GetRandomDistractors(modelItem, 1 , 1 , null);
			string newWord = HandleCase(distractors[0], letterCaseSetting);
			TrialItem distractor = new TrialItem(newWord, newWord.Replace("-","·"), null);
			trial.AddItem(distractor);
			
			// Randomises whether the target appears first or second.
			trial.Items.Shuffle();
			
			return trial;
		}

		/// <summary>
		/// Adds words until the pool holds four. Each pass takes the first word from
		/// minimumWordIndex onward that is under the limit and not yet pooled, then moves the index
		/// past it. If none qualifies, a random word from the whole list is added, even one that is
		/// pooled or learned. Example: list a, b, c with a at 5 and b at 2 adds b and sets the
		/// index to 2.
		/// </summary>
		private void FindWordsToTrain() {
			while (potentialWords.Count < TRAIN_N_WORDS_CONCURRENTLY)
			{
				bool foundNew = false;
				
				for (int i = minimumWordIndex; i < words.Count; i++)
				{
					string word = words[i];
						
					if (!knowledge.TryGetValue(word, out float itemKnowledge))
					{
						itemKnowledge = PlayerKnowledge.GetItemKnowledge(word);
						knowledge[word] = itemKnowledge;
					}
					
					if (itemKnowledge < WORD_KNOWLEDGE_LIMIT && !potentialWords.Contains(word))
					{
						foundNew = true;
						potentialWords.Add(word);
						minimumWordIndex = i + 1;
						break;
					}
				}
				if (!foundNew)
				{
					potentialWords.Add(words[Random.Range(0, words.Count)]);
				}
			}
		}

		public override int GetTrialsLeft (bool includePracticeTrials = true)
		{
			return trialsLeft;
		}

		public override void SetupAdaptation ()
		{
			trialsLeft = this.levelSettings.adaptationSettings.trialCount;
			words = new List<string> ();
			letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase ();
			answerHistory = GetAnswerHistory();
		}

		/// <summary>
		/// Loads the saved history, or an empty list, and drops the oldest entries until at most
		/// twenty remain.
		/// </summary>
		public static List<bool> GetAnswerHistory()
		{
			List<bool> answerHistory = PlayerHandler.CurrentPlayer.progress.GetSetting<List<bool>>(
				ProgressID.AuditoryDurationAnswerHistory, 
				new List<bool>());
			while (answerHistory.Count > ANSWER_HISTORY_SIZE)
			{
				answerHistory.RemoveAt(0);
			}
			return answerHistory;
		}
		
		/// <summary>
		/// Returns a fraction from 0 to 1: 15 true out of 20 gives 0.75, and an empty list gives 0.
		/// </summary>
		public static float GetHistoricCorrectPercentage(List<bool> history) {
			int correctAnswers = 0;
			if (history.Count > 0)
			{
				for (var i = 0; i < history.Count; i++)
				{
					if (history[i])
					{
						correctAnswers++;
					}
				}
				return (float)correctAnswers / history.Count;
			}
			return 0;
		}

		/// <summary>
		/// Adds latest answer to the history of answers and saves the new list.
		/// </summary>
		public static void UpdateAnswerHistory(bool correctAnswer, List<bool> answerHistory)
		{
			// Trimming runs before the add, so the saved list can hold twenty-one entries.
			while (answerHistory.Count > ANSWER_HISTORY_SIZE)
			{
				answerHistory.RemoveAt(0);
			}
			answerHistory.Add(correctAnswer);
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AuditoryDurationAnswerHistory, answerHistory, DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		/// <summary>
		/// Parses the content of the level settings specific to the Auditory Duration adaptation.
		/// Content is stored as a list of words separated by newlines.
		/// </summary>
		/// <param name="content">Words from configuration file.</param>
		public override void SetContent (IList<string> content)
		{
			for (int i = 0; i < content.Count; i++) {
				words.Add (content [i]);
			}
		}

		/// <summary>
		/// Canceled trials change nothing. Only CorrectOnFirst raises knowledge; the refreshed
		/// value updates the cache and, at the limit, frees a pool slot for the next fill. Other
		/// results besides Wrong leave the history alone but still count down unless only correct
		/// trials count.
		/// </summary>
		public override void TrialFinished (TrialResult trialResult, int answerClickedTimes)
		{			
			if (trialResult == TrialResult.Canceled) {
				return;
			}

			if (trialResult == TrialResult.CorrectOnFirst)
			{
				UpdateAnswerHistory(true, answerHistory);
				PlayerKnowledge.IncreaseItemKnowledge (currentWord, 1);
				
				float lastWordKnowledge = PlayerKnowledge.GetItemKnowledge(currentWord);
				knowledge[currentWord] = lastWordKnowledge;
				if (lastWordKnowledge >= WORD_KNOWLEDGE_LIMIT)
				{
					potentialWords.Remove(currentWord);
				}
			}
			else if (trialResult == TrialResult.Wrong)
			{
				UpdateAnswerHistory(false, answerHistory);
			}
			
			if (trialsLeft > 0) {
				if (this.levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
					if (trialResult == TrialResult.CorrectOnFirst) {
						trialsLeft--;
					}
				} else {
					trialsLeft--;	
				}
			}
		}
	}
}
