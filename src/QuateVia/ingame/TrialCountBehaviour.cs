using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.ingame
{
    public class TrialCountBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Trial count received from Adaptation object (if using CCR)
        /// </summary>
        int initialTrialCount = 0;

        /// <summary>
        /// Number of trials already played out
        /// </summary>
        int trialsPlayed = 0;

        /// <summary>
        /// Calculated / Guessed number of trials based on old logging data (if CCR == null)
        /// </summary>
        int guessedTrialCount = 0;

        /// <summary>
        /// Expected active trial time
        /// </summary>
        float expectedAverageTrialActiveTime = 0f;
        /// <summary>
        /// Trials we will try to get the logs from
        /// </summary>
        const int trialsNeededForCalculation = 40;
        /// <summary>
        /// trial times less than this will be ignored in calculations since they are likely not true answer time
        /// (the player was accidentally tapping...)
        /// </summary>
        const float minimumPossibleTrialTime = 0.4f;
        /// <summary>
        /// Shortest time a trial is assumed to take when limiting the guessed trial count
        /// </summary>
        const float minimumGuessedTrialTime = 2;
        /// <summary>
        /// Toggle for Debug.Log trial related content
        /// </summary>
        bool TrialCountDebug = false;

        const int polynomialDegree = 1;     //3 was too high, and gave too much additional trials

        /// <summary>
        /// Extra trials are given if the student answers incorrectly, or in certain situations the game may need to provide a couple more trials
        /// </summary>
        int extraTrials = 0;

        /// <summary>
        /// Percentage of average wrong answers in the recorded trial logs
        /// </summary>
        float averageWrongAnswerPercentage = 0;
        /// <summary>
        /// Average wrong answer time in the recorded trial logs
        /// </summary>
        float averageWrongAnswerTime = 0;

        public void Initialize()
        {
            // A positive count means the adaptation object drives the trial count and the guessing
            // below is skipped.
            initialTrialCount = baseModule.adaptation.GetTrialsLeft(true);

            if (initialTrialCount <= 0)
            {
                float desiredTime = baseModule.currentLevel.settings.passSettings.desiredContentTime;

                if (desiredTime <= 0)
                    desiredTime = baseModule.currentLevel.settings.passSettings.levelTimeOut;

                if (desiredTime <= 0)
                    desiredTime = 60;   //Safety so the code does not break on some level, even if that level is authored wrong (NO levelTimeOut or desiredTimeOut defined)

                // Needs CalculateAnswersPerSecond to run before the branch below, because it also
                // fills the wrong answer average and time.
                float answersPerSecond = CalculateAnswersPerSecond(baseModule.currentLevel.FullName, 3);

                if (answersPerSecond > 0)
                {
                    expectedAverageTrialActiveTime = 1 / answersPerSecond;
                }

                // if answersPerSecond includes wrong answers, the expected trial count should be higher since we need more trial to reach the wanted time...
                // (if, for example, the student typically answer incorrectly about 10% of the time, the time to reach specific correct answers per second
                // should be calculated with adjusted number of trials so the student is guaranteed to be able to reach that specific active time)
                if (baseModule.currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding &&
                    averageWrongAnswerPercentage > 0)
                {
                    //Calculate correct trial count based on wrong answers taking time
                    int trialCount = (int)(desiredTime * answersPerSecond); //Recalculate correct trial count to better match the desired content time
                    // Example: 60 s at 0.2 answers/s gives 12 trials of 5 s; with 10% wrong at 4 s
                    // each that is 64.8 s, so the multiplier 0.926 gives 11 trials, then 12 after
                    // the increment.
                    float modifiedExpectedAverageTrialActiveTime = trialCount * expectedAverageTrialActiveTime + trialCount * averageWrongAnswerPercentage * averageWrongAnswerTime;
                    float multiplier = desiredTime / modifiedExpectedAverageTrialActiveTime;

                    guessedTrialCount = (int)(trialCount * multiplier);
                }
                else
                {
                    guessedTrialCount = (int)(desiredTime * answersPerSecond);
                }

                guessedTrialCount++; //Compensate perfect sync with the desired time when using re-guessed trial count
                // The lower bound uses the slowest accepted trial time, e.g. 60 s / 10 s needs at
                // least 6 trials.
                guessedTrialCount = Math.Max(Mathf.CeilToInt(desiredTime / maximumGuessedTrialTime(baseModule.currentLevel)), guessedTrialCount); //To guarantee there is at least enough trials to hit the desired time, try to calculate an alreanative worst-case trial count 
                // Applied after the lower bound, so this upper limit of one trial per 2 s wins
                // when the two conflict, e.g. at most 30 trials in 60 s.
                guessedTrialCount = Math.Min(Mathf.FloorToInt(desiredTime / minimumGuessedTrialTime), guessedTrialCount); //To guarantee that a student at least gets time to hear the answer, try to calculate an alternative best case (in relation to the desired time) trial count

                if (baseModule.currentLevel.settings.adaptationSettings.maximumTrialCount > 0)
                {
                    //if we have defined a maximum trial count limitation, use it to limit the calculated trial count
                    guessedTrialCount = Math.Min(guessedTrialCount, baseModule.currentLevel.settings.adaptationSettings.maximumTrialCount);
                }

                if (TrialCountDebug)
                    Debug.Log("Expecting " + answersPerSecond + " answers per second. In " + desiredTime + " seconds that means " + guessedTrialCount + " trials.");
            }
        }

        /// <summary>
        /// Fits a line through the most recent accepted answer times of levels with the same module
        /// and content type, and returns the predicted answers per second. numberOfLevelsToUse is
        /// not read.
        /// </summary>
        float CalculateAnswersPerSecond(string levelName, int numberOfLevelsToUse)
        {
            var levels = GameLevels.Instance;
            var level = levels.GetLevel(levelName, false);
            if (level == null || level.settings == null)
            {
                // Assumes 10 answers per minute when the level or its settings cannot be found.
                return 10 / 60f;
            }

            var miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            List<ProtoMiniLogTrial> trials = new List<ProtoMiniLogTrial>(trialsNeededForCalculation);

            int wrongAnswers = 0;
            float wrongAnswerTotalTime = 0;

            float maxGuessedTime = maximumGuessedTrialTime(baseModule.currentLevel);

            //Get the X latest trial times from recorded logs
            for (int i = miniLogs.Count - 1; i >= 0; --i)
            {
                var pml = miniLogs[i];
                GameLevel pmlLevel = levels.GetLevel(pml.levelName, false);
                if (pmlLevel == null)
                {
                    continue;
                }
                if (pmlLevel.settings.moduleSettings.gameModule == level.settings.moduleSettings.gameModule
                    && pmlLevel.settings.analysisSettings.contentType == level.settings.analysisSettings.contentType)
                {
                    //We are in the correct module and content type. Now compare times

                    for (int a = pml.trials.Count - 1; a >= 0; --a)
                    {
                        var trial = pml.trials[a];
                        // Times at or below 0.4 s are treated as accidental taps, and times at or
                        // above the module's maximum are dropped as outliers.
                        if (trial.trialTime > minimumPossibleTrialTime && trial.trialTime < maxGuessedTime)
                        {
                            if (!trial.answerWasCorrect)
                            {
                                wrongAnswers++;
                                wrongAnswerTotalTime += trial.trialTime;
                            }
                            trials.Add(trial);
                            // Stops after 41 trials, one over the target, because the check runs
                            // after the add.
                            if (trials.Count > trialsNeededForCalculation)
                                break;
                        }
                    }

                    if (trials.Count > trialsNeededForCalculation)
                        break;
                }
            }

            //Fallback if we get no logs
            if (trials.Count == 0)
            {
                // With no usable history, one trial at the module's default exposure time stands
                // in for the player's data.
                var trial = new ProtoMiniLogTrial();
                trial.trialTime = FindDefaultExposureTime(level);
                trials.Add(trial);
            }

            //Copy / duplicate existing trial logs if we have too few
            int copyIndex = trials.Count - 1;
            // Pads to at least three points by repeating the oldest collected trial, so the line
            // fit has enough points.
            while (trials.Count < 3)
            {
                trials.Add(trials[copyIndex]);
            }

            //Calculate a polynomial to guess how long it would take with an idealized situation to complete these trials
            trials.Reverse();
            List<CurveFunctions.PointF> points = new List<CurveFunctions.PointF>();

            float minTrialTime = trials[0].trialTime;
            float maxTrialTime = trials[0].trialTime;

            for (int i = 0; i < trials.Count; ++i)
            {
                var trial = trials[i];
                points.Add(new CurveFunctions.PointF(i, trial.trialTime));

                if (trial.trialTime < minTrialTime)
                {
                    minTrialTime = trial.trialTime;
                }
                if (trial.trialTime > maxTrialTime)
                {
                    maxTrialTime = trial.trialTime;
                }
            }
            var list = CurveFunctions.FindPolynomialLeastSquaresFit(points, polynomialDegree);
            // Evaluating at x = Count extrapolates one step past the newest trial.
            var trialTime = (float)CurveFunctions.F(list, trials.Count);

            if (TrialCountDebug)
            {
                float totalTime = 0;
                for (int i = 0; i < trials.Count; ++i)
                {
                    var trial = trials[i];
                    totalTime += trial.trialTime;
                    Debug.Log("Trial " + i + " time " + trial.trialTime);
                }
                Debug.Log("Average trial time = " + totalTime / trials.Count);
                Debug.Log("Polynomial guess = " + trialTime);
                Debug.Log("Best recorded answer so far = " + minTrialTime + " from " + trials.Count + " trials");
            }

            //Clamp the polynomial guess between a weighted best and the worst recorded trial time
            trialTime = Math.Min(maxTrialTime, Math.Max(minTrialTime * 0.9f, trialTime));

            if (TrialCountDebug)
            {
                Debug.Log("Fixed guess = " + trialTime);
            }

            //Calculate speed
            float guessedAnswersPerSecond = 1f / trialTime;

            if (TrialCountDebug)
                Debug.Log("Guessed exposure time: " + trialTime + " Answers per second: " + guessedAnswersPerSecond);

            averageWrongAnswerPercentage = ((float)wrongAnswers) / trials.Count;
            // With no wrong answers this is 0/0 and gives NaN; it only feeds the formula in
            // Initialize when the wrong answer share is above 0.
            averageWrongAnswerTime = wrongAnswerTotalTime / wrongAnswers;

            return guessedAnswersPerSecond;
        }

        /// <summary>
        /// Seconds assumed for one trial when no logs exist: writing 20, words or sentences 12,
        /// otherwise 6.
        /// </summary>
        float FindDefaultExposureTime(levels.GameLevel currentLevel)
        {
            if (currentLevel.moduleSettings.gameModule == IngameModule.BaseWritingGame)
            {
                return 20;
            }
            else if (currentLevel.analysisSettings.contentType == adaptation.ContentType.Words ||
                currentLevel.analysisSettings.contentType == adaptation.ContentType.Sentences)
            {
                return 12;
            }
            return 6;
        }

        /// <summary>
        /// Upper cutoff for accepted logged trial times, also used to bound the guessed trial count
        /// from below.
        /// </summary>
        float maximumGuessedTrialTime(levels.GameLevel currentLevel)
        {
            if (currentLevel.moduleSettings.gameModule == IngameModule.BaseWritingGame)
            {
                return 30;
            }
            else if (currentLevel.analysisSettings.contentType == adaptation.ContentType.Words ||
                currentLevel.analysisSettings.contentType == adaptation.ContentType.Sentences)
            {
                return 20;
            }
            return 10;
        }

        internal int GetTrialsLeft(bool includePracticeTrials = true)
        {
            int retVal = 0;
            // If the adaptation object supplied the count, it stays the source for trials left.
            if (initialTrialCount > 0)
                retVal = baseModule.adaptation.GetTrialsLeft(includePracticeTrials);
            else
                retVal = guessedTrialCount + extraTrials - trialsPlayed;
            return retVal;
        }

        internal void EndTrial(TrialResult result)
        {
            // When only correct trials count toward ending, every trial that is not correct on the
            // first try adds one more trial.
            if (baseModule.currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding &&
                result != TrialResult.CorrectOnFirst)
            {
                GiveExtraTrial();
            }
            ++trialsPlayed;

            if (TrialCountDebug)
                Debug.Log("Trials left: " + GetTrialsLeft());
        }

        internal float GetExpectedAverageTrialSelectableTime()
        {
            // Zero means not yet calculated, either because Initialize took the adaptation path or
            // because the speed was not positive; the value is then worked out on demand.
            if (expectedAverageTrialActiveTime == 0)
            {
                float answersPerSecond = CalculateAnswersPerSecond(baseModule.currentLevel.FullName, 3);

                if (answersPerSecond > 0)
                {
                    expectedAverageTrialActiveTime = 1 / answersPerSecond;
                }
            }

            return expectedAverageTrialActiveTime;
        }

        internal void GiveExtraTrial(int count = 1)
        {
            extraTrials += count;
        }
    }
}
