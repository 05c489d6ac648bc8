/*
 * Runs a word-forming exercise as a queue of item sets, one set per trial, with retries and an
 * optional pass rule. SetContent fills the queue from content lines, appends a model item to any
 * set that lacks one, and shuffles the sets unless the order is fixed. SetupAdaptation must run
 * first, since it creates the result list and reads the settings. After that, GetNextTrialInternal
 * and TrialFinished alternate on the front set. GetNextTrialInternal checks the pass rule and
 * builds the trial. TrialFinished records the outcome, counts the tries and decides when the front
 * set leaves the queue.
 */
using System.Collections.Generic;
using System;

namespace QuateVia.adaptation
{
	using ingame;
	using QuateVia.stringutils;
	using System.Text;

	public class WordFormingAdaptation : AdaptationBase
	{
		public enum AdaptationParams
		{
			[Template(typeof(bool))]
            fixedOrder,			//use the given order always (not random)
			[Template(typeof(bool))]
            fixedOrderItems,	//ordering targets also fixed
			[Template(typeof(bool))]
            playItemSounds,
			[Template(typeof(bool))]
            noCorrectShow,
			[Template(typeof(int))]
			tries,
			[Template(typeof(bool))]
			mathForm,
			[Template(typeof(float))]
			spaceBetweenTargets,
			/// <summary>
			/// Expected in the form "required/size". For example, "3/5" means 3 answers correct on
			/// the first try are needed out of a group of 5.
			/// </summary>
			[Template(typeof(string))]
			requireCorrectAnswerGroupSize,
			[Template(typeof(bool))]
			dontReplayWrongTrials,
			[Template(typeof(bool))]
			useContinuousCorrectAnswerGroupCheck
		}		

		/// <summary>
		/// Index 0 is the current set. It leaves the queue on a first-try correct answer, when the
		/// tries run out, or after any finished trial when wrong trials are not replayed.
		/// </summary>
		private List<List<TrialItem>> groupedSets = new List<List<TrialItem>>();

		private bool fixedOrder = false;
		private int maxTries = 0;
		/// <summary>
		/// triesLeft counts down from maxTries with each wrong answer, while tries counts up from 1
		/// and becomes the trial's tryCount.
		/// </summary>
		private int triesLeft = 0;
		private int tries = 0;
		private bool fixedOrderItems = false;
		private bool dontShowCorrect = false;
		
		private bool requireCorrectAnswerGroup = false;
		private int requireCorrectAnswerGroupSize = 0;
		private int requireCorrectAnswerGroupRequired = 0;
		private int requireCorrectAnswerGroupCounter = 0;
		private int correctAnswersGiven = 0;
		
		private bool dontReplayWrongTrials = false;

		private bool useContinuousCorrectAnswerGroupCheck = false;
		/// <summary>
		/// One entry per finished trial that was neither canceled nor a practice trial, true only
		/// for CorrectOnFirst.
		/// </summary>
		private List<bool> lastAnswerResults = null;

		/// <summary>
		/// Set on each GetNextTrialInternal call and read by IsLevelPassed, so the level fails when
		/// the queue is cut short here.
		/// </summary>
		private bool notEnoughCorrectAnswers = false;



		public override Trial GetNextTrialInternal ()
		{
			if (groupedSets.Count == 0)
			{
				return null;
			}

			if (requireCorrectAnswerGroup)
			{
				notEnoughCorrectAnswers = false;

				// This scans only the newest Size results. With "3/5", wrongMaxCount is 2, so a
				// third wrong answer among the last five stops the level. With fewer than Size
				// results, only those present are scanned.
				if (useContinuousCorrectAnswerGroupCheck && lastAnswerResults.Count > 0)
				{
					int wrongCount = 0;
					int wrongMaxCount = requireCorrectAnswerGroupSize - requireCorrectAnswerGroupRequired;					

					for (int i = lastAnswerResults.Count - 1; i >= Math.Max(0, lastAnswerResults.Count - requireCorrectAnswerGroupSize); i--)
					{
						if( !lastAnswerResults[i])
						{
							wrongCount = wrongCount + 1;
							if (wrongCount > wrongMaxCount)
							{								
								notEnoughCorrectAnswers = true;
								break;
							}
						}
					}					
				}
				else
				{
					// In this mode the counters keep growing, so after Size scored trials every
					// call compares the running total of first-try correct answers with Required.
					if (requireCorrectAnswerGroupCounter >= requireCorrectAnswerGroupSize)
					{
						notEnoughCorrectAnswers = correctAnswersGiven < requireCorrectAnswerGroupRequired;
					}
				}

				if (notEnoughCorrectAnswers)
				{
					return null;
				}
				
				if (useContinuousCorrectAnswerGroupCheck)
				{
					requireCorrectAnswerGroupCounter = 0;
					correctAnswersGiven = 0;
				}
			}

			Trial nextTrial = new Trial ();
			nextTrial.IsMultipleChoice = true;
			IList<TrialItem> set;

			// The tries are used up, so the failed set is dropped. It is then either skipped, or
			// shown once more with the correct answer highlighted as a practice trial.
			if (triesLeft <= 0 && !dontReplayWrongTrials)
			{
				set = groupedSets [0];
				groupedSets.RemoveAt (0);

				if (dontShowCorrect)
				{
					//try next:
					if (groupedSets.Count == 0)
					{
						return null;
					}

					// Skipping the failed set starts the next set with fresh tries, because
					// TrialFinished resets them only after a practice trial.
					triesLeft = maxTries;
					tries = 1;
					set = groupedSets[0];				
				}
				else
				{
					nextTrial.SetHighlightCorrect(true);
					nextTrial.practiceTrial = true;
				}
			}
			else
			{
				set = groupedSets [0];
			}

			if (!fixedOrderItems)
			{				
				set.Shuffle ();
			}

			nextTrial.AddItems (set);
			// When wrong trials are not replayed, every set is seen exactly once, so the try
			// number stays 1.
			nextTrial.tryCount = dontReplayWrongTrials ? 1 : tries;
			return nextTrial;
		}

		public override int GetTrialsLeft (bool includePracticeTrials = true)
		{
			// The includePracticeTrials flag is ignored, and a pending practice replay is not
			// counted because its set has already been removed.
			return groupedSets.Count;
		}

		public override bool IsLevelPassed()
		{
			if (requireCorrectAnswerGroup)
				return !notEnoughCorrectAnswers;

			return true;
		}

		public override void SetContent (IList<String> content)
		{
			groupedSets = ParseGroupedSets (content);

			// For a set with PREVIEW "ta" and SELECTION "lo" and no MODEL item, a model item with
			// text "talo" is added, joined in list order.
			foreach (var ctList in groupedSets)
			{
				bool model_found = false;

				foreach (var set in ctList)
				{
					if (set.itemType == ItemType.MODEL)
					{
						model_found = true;
						break;
					}
				}

				if (!model_found)
				{
					//add "model" rich text as TrialItem to trial set if it's missing transform all "preview" and "target" items to text
					StringBuilder tmpString = new StringBuilder();
					foreach (var set in ctList)
					{
						if (set.itemType == ItemType.PREVIEW || set.itemType == ItemType.SELECTION)
						{
							tmpString.Append(set.PlainText);
						}
					}
					var crossSet = new TrialItem("model", tmpString.ToString(), null);
					crossSet.itemType = ItemType.MODEL;
					crossSet.InitItemSound(true);
					ctList.Add(crossSet);
				}
			}

			if (!fixedOrder)
			{
				groupedSets.Shuffle ();
			}
		}


		public override void SetupAdaptation ()
		{
			lastAnswerResults = new List<bool>();

			//default values:
			fixedOrder = false;
			maxTries = 3;
			requireCorrectAnswerGroup = false;
			dontShowCorrect = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.noCorrectShow, dontShowCorrect);
			dontReplayWrongTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.dontReplayWrongTrials, dontReplayWrongTrials);
			fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam (AdaptationParams.fixedOrder, fixedOrder);

			fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam (AdaptationParams.fixedOrderItems, fixedOrderItems);
			maxTries = levelSettings.adaptationSettings.GetAdaptationParam (AdaptationParams.tries, maxTries);

			string requireCorrectAnswerGroupParams = levelSettings.adaptationSettings.GetAdaptationParam (AdaptationParams.requireCorrectAnswerGroupSize, (string)null);

			requireCorrectAnswerGroup = requireCorrectAnswerGroupParams != null && requireCorrectAnswerGroupParams.Length > 0;

			if (requireCorrectAnswerGroup)
			{
				// Element 0 is the required count and element 1 is the group size.
				string[] requireCorrectAnswerGroupParam = requireCorrectAnswerGroupParams.Split ('/');
				requireCorrectAnswerGroupRequired = StringParser.GetInt (requireCorrectAnswerGroupParam [0]);
				requireCorrectAnswerGroupSize = StringParser.GetInt (requireCorrectAnswerGroupParam [1]);

				useContinuousCorrectAnswerGroupCheck = levelSettings.adaptationSettings.GetAdaptationParam (AdaptationParams.useContinuousCorrectAnswerGroupCheck, useContinuousCorrectAnswerGroupCheck);
			}

			triesLeft = maxTries;
			tries = 1;
		}
		
		public override void TrialFinished (TrialResult trialResult, int answerClickedTimes)
		{
			if (trialResult == TrialResult.Canceled)
			{
				//reset tries straight
				triesLeft = maxTries;
				tries = 1;
			}
			else if (activeTrial.practiceTrial)
			{
				triesLeft = maxTries;
				tries = 1;
			}
			else
			{
				lastAnswerResults.Add (trialResult == TrialResult.CorrectOnFirst);

				if (trialResult == TrialResult.CorrectOnFirst)
				{
					correctAnswersGiven++;
					triesLeft = maxTries;
					tries = 1;
					groupedSets.RemoveAt(0);
				}
				else
				{
					tries++;
					triesLeft--;

					// Without replay, a wrong answer still moves on to the next set, and the
					// decremented tries no longer matter.
					if (dontReplayWrongTrials)
					{
						groupedSets.RemoveAt(0);
					}
				}

				requireCorrectAnswerGroupCounter++;
			}
		}		
	}
}
