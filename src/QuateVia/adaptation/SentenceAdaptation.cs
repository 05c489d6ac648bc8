/*
 * Presents sentences one at a time from the front of a list and retries a sentence on wrong
 * answers when replay is enabled. SetupAdaptation reads fixedOrder and the try count. SetContent
 * then builds the list and shuffles it unless fixedOrder is set, so SetupAdaptation must run first
 * for fixedOrder to apply. TrialFinished removes the front sentence after a first-try correct
 * answer, or after any counted answer when replayWrongTrials is false. tries and triesLeft track
 * attempts on the current sentence.
 */
using System.Collections.Generic;
using QuateVia.ingame;

using UnityEngine;

namespace QuateVia.adaptation
{
    public class SentenceAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            fixedOrder,
            [Template(typeof(bool))]
            playItemSounds,
            [Template(typeof(int))]
            tries
        }

        private bool fixedOrder;

        private int maxTries;
        /// <summary>
        /// triesLeft counts down from maxTries on wrong answers while tries counts up from 1; every
        /// reset restores both together.
        /// </summary>
        private int triesLeft;
        private int tries;

        private int correctAnswersGiven;

        private bool replayWrongTrials;
        private bool showCorrect = true;

        private List<TrialItem> sentences = new List<TrialItem>();

        public SentenceAdaptation()
        {

        }

        public override Trial GetNextTrialInternal()
        {
            if (sentences.Count == 0)
            {
                return null;
            }

            Trial trial = new Trial();
            trial.IsMultipleChoice = true;

            TrialItem item = null;
            // Always the front sentence; it is only removed in TrialFinished.
            item = sentences[0];

            // Display a trial where the correct answer is shown before player clicks
            if (triesLeft <= 0 && replayWrongTrials)
            {
                if (showCorrect)
                {
                    trial.SetHighlightCorrect(true);
                    trial.practiceTrial = true;
                }
                else
                {
                    if (sentences.Count == 0)
                    {
                        return null;
                    }
                    triesLeft = maxTries;
                    tries = 1;
                }
            }

            trial.AddItem(item);
            // Without replay every trial reports a single try.
            trial.tryCount = replayWrongTrials ? tries : 1;

            return trial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return sentences.Count;
        }

        public override void SetContent(IList<string> content)
        {
            sentences = new List<TrialItem>(content.Count);
            foreach (string name in content)
            {
                // The string is used for both of the first two constructor arguments.
                TrialItem item = new TrialItem(name, name, null);

                sentences.Add(item);
            }

            if (!fixedOrder)
            {
                sentences.Shuffle();
            }
        }

        public override void SetupAdaptation()
        {
            fixedOrder = false;

            // Default of 3 tries when the level gives no tries parameter.
            maxTries = 3;

            fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, fixedOrder);

            maxTries = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.tries, maxTries);

            triesLeft = maxTries;
            tries = 1;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
            {
                // Restart the sequence if user canceled
                triesLeft = maxTries;
                tries = 1;
                return;
            }
            // Practice trials never change the score or remove a sentence; they only reset the try
            // counters.
            if (activeTrial.practiceTrial)
            {
                triesLeft = maxTries;
                tries = 1;
                return;
            }
            // Any result other than CorrectOnFirst and Canceled counts as a wrong attempt.
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                correctAnswersGiven++;
                triesLeft = maxTries;
                tries = 1;
                sentences.RemoveAt(0);
            }
            else
            {
                triesLeft--;
                tries++;
                if (!replayWrongTrials)
                {
                    sentences.RemoveAt(0);
                }
            }
        }
    }
}
