/*
 * Declares a score bar contract: Initialize takes the meter type, trial count and progress type,
 * while click and trial methods receive results, with before and after values for each click.
 */
using QuateVia.adaptation;

namespace QuateVia.ingame.scorebar
{
	public interface ScoreBarSystem
	{
		void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType);
		void EndTrial(TrialResult result, bool isMultipleChoiseTrial, TrialCorrectFeedback correctFeedback, TrialWrongFeedback wrongFeedback, int trialsLeft);
		void Remove();

		int GetScore(); 

		void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);

		void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);

		void UndeterminedTrial();

		void LevelFinished();

		bool scoreBarActsAsReplayButton { get; }

		void PlayVictorySequence();
	}
}
