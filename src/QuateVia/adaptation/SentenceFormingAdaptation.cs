/*
 * Serves sentence-forming trials from a queue of item groups parsed from level content, and every
 * trial is built from the group at the front of that list. SetContent builds the groups, adds a
 * generated model item to any group that lacks one, and shuffles the group order unless fixedOrder
 * is set. SetupAdaptation reads the level parameters and resets the try counters that
 * GetNextTrialInternal and TrialFinished share. TrialFinished moves the queue forward: a first-try
 * correct answer removes the front group, and a wrong answer keeps it only when replayWrongTrials
 * is set. The number of trials left is the number of groups still queued.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using QuateVia;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    public class SentenceFormingAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            fixedOrder,
            [Template(typeof(bool))]
            fixedOrderItems,
            [Template(typeof(bool))]
            showCorrect,
            [Template(typeof(int))]
            tries,
            [Template(typeof(bool))]
            replayWrongTrials
        }

        /// <summary>
        /// Queue of item groups, one per trial; index 0 is the current trial, and groups are
        /// removed only in TrialFinished.
        /// </summary>
        private List<List<TrialItem>> groupedSets = new List<List<TrialItem>>();
        private bool showCorrect = true;
        private bool fixedOrder = false;
        /// <summary>
        /// triesLeft counts down from maxTries on each wrong answer; tries counts up from 1 and
        /// becomes the trial's tryCount when replaying.
        /// </summary>
        private int maxTries;
        private int triesLeft;
        private int tries;
        private bool fixedOrderItems;
        private int correctAnswersGiven = 0;
        private bool replayWrongTrials;

        public override Trial GetNextTrialInternal()
        {
            // Returns null once every group has been removed.
            if (groupedSets.Count == 0)
            {
                return null;
            }

            Trial trial = new Trial();

            trial.IsMultipleChoice = true;
            IList<TrialItem> itemSet;

            // When the tries are used up and replay is on, showCorrect brings the same group back
            // as a practice trial with the answer highlighted. TrialFinished then resets the
            // counters without removing the group, so it comes back again with full tries. For
            // example, with maxTries 3, three wrong answers bring triesLeft to 0, and the fourth
            // trial is the practice one. Without showCorrect, the counters are reset here and the
            // group is offered again straight away.
            if (triesLeft <= 0 && replayWrongTrials)
            {
                itemSet = groupedSets[0];

                if (showCorrect)
                {
                    trial.SetHighlightCorrect(true);
                    trial.practiceTrial = true;
                }
                else
                {
                    if (groupedSets.Count == 0)
                    {
                        return null;
                    }

                    triesLeft = maxTries;
                    tries = 1;
                    itemSet = groupedSets[0];
                }
            }
            else
            {
                itemSet = groupedSets[0];
            }

            // The shuffle changes the stored group in place, so a replayed group can show its
            // items in a new order.
            if (!fixedOrderItems)
            {
                itemSet.Shuffle();
            }
            trial.AddItems(itemSet);

            // After one wrong answer with replay on, tries is 2 and the trial reports tryCount 2;
            // without replay it is always 1.
            trial.tryCount = replayWrongTrials ? tries : 1;

            return trial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // Ignores includePracticeTrials, and a group that is being replayed still counts as
            // one.
            return groupedSets.Count;
        }

        public override void SetContent(IList<string> content)
        {
            groupedSets = ParseGroupedSets(content);

            foreach (var set in groupedSets)
            {
                bool hasModel = false;
                foreach(var item in set)
                {
                    if (item.itemType == ItemType.MODEL)
                    {
                        hasModel = true;
                        break;
                    }
                }

                // Builds the model text by joining the SELECTION and PREVIEW texts with '|' in
                // parse order, leaving out distractors; for example, "I", "am", "here" gives
                // "I|am|here".
                if (!hasModel)
                {
                    var modelStrBuilder = new StringBuilder();
                    foreach (var item in set)
                    {
                        if (item.itemType == ItemType.SELECTION || item.itemType == ItemType.PREVIEW)
                        {
                            if (modelStrBuilder.Length > 0)
                            {
                                modelStrBuilder.Append("|");
                            }
                            modelStrBuilder.Append(item.PlainText);
                        }
                    }

                    var modelItem = CreateModelItem(modelStrBuilder.ToString());
                    set.Add(modelItem);
                }
            }

            // Runs after the model items are added, so a model stays with its own group.
            if (!fixedOrder)
            {
                groupedSets.Shuffle();
            }
        }

        /// <summary>
        /// Looks up the model's sound under two names: first with underscores between the words,
        /// then with the spaces removed entirely. For example, "I|am|here" tries "I_am_here" and
        /// then "Iamhere", and logs a warning in debug builds if neither is found.
        /// </summary>
        private TrialItem CreateModelItem(string modelStr)
        {
            var modelItem = new TrialItem("model", modelStr, null);
            modelItem.itemType = ItemType.MODEL;
            modelItem.SoundFolder = levelSettings.trialSettings.soundFolder;
            var cleanName = modelStr.Replace('|', ' ');
            var soundName = GetNormalizedSoundName(cleanName, "_", true);
            modelItem.presetSoundName = soundName;
            var hasSound = modelItem.InitItemSound(false);

            if (!hasSound)
            {
                modelItem.presetSoundName = GetNormalizedSoundName(cleanName, String.Empty, true);
                modelItem.SoundFolder = levelSettings.trialSettings.soundFolder;
                hasSound = modelItem.InitItemSound(false);
            }

            if (!hasSound && Game.IsDebugBuild)
            {
                Debug.LogWarning(String.Format("Missing sound {0} in folder {1}, level {2}",
                    modelItem.presetSoundName, modelItem.SoundFolder, level.FullName));
            }
            return modelItem;
        }

        /// <summary>
        /// Question marks are removed and the string is trimmed before spaces are replaced, so
        /// spaces at either end never become separators. For example, "Yes, we can? " with "_" and
        /// removeCommas gives "Yes_we_can".
        /// </summary>
        public static string GetNormalizedSoundName(string soundName, string spaceReplacement, bool removeCommas)
        {
            var processed = soundName.Replace("?", String.Empty).Trim();
            processed = processed.Replace(" ", spaceReplacement);
            if (removeCommas)
            {
                processed = processed.Replace(",", String.Empty);
            }
            return processed;
        }

        /// <summary>
        /// Each parameter falls back to the field's current value when the level does not set it,
        /// which makes maxTries default to 3. SetContent reads fixedOrder, so the configured value
        /// only applies if this method runs first.
        /// </summary>
        public override void SetupAdaptation()
        {
            fixedOrder = false;
            maxTries = 3;
            showCorrect = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.showCorrect, showCorrect);
            replayWrongTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.replayWrongTrials, replayWrongTrials);
            fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, fixedOrder);
            fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrderItems, fixedOrderItems);
            maxTries = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.tries, maxTries);
            
            triesLeft = maxTries;
            tries = 1;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // A canceled trial or a practice trial resets the counters and keeps the group at the
            // front.
            if (trialResult == TrialResult.Canceled)
            {
                triesLeft = maxTries;
                tries = 1;
                return;
            }

            if (activeTrial.practiceTrial)
            {
                triesLeft = maxTries;
                tries = 1;
                return;
            }

            // Any result other than CorrectOnFirst counts as a failed attempt.
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                correctAnswersGiven++;
                triesLeft = maxTries;
                tries = 1;
                groupedSets.RemoveAt(0);
            }
            else
            {
                triesLeft--;
                tries++;
                // Without replay, a group is dropped after a single failed attempt.
                if (!replayWrongTrials)
                {
                    groupedSets.RemoveAt(0);
                }
            }
        }
    }
}
