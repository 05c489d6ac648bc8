/*
 * Turns each parsed item group into one trial. SetContent parses the groups and gives each group a
 * target if none is marked. It then repeats the whole list itemOccurs times and shuffles it unless
 * fixedOrder is set. GetNextTrialInternal takes groups from the front, but first replays any trial
 * that TrialFinished put into forcedNextTrial after a cancel or a failed answer it should repeat.
 * TrialFinished also records non-practice results. Before each new group, those results are
 * checked against a consecutive-wrong limit and an optional "required/total" correct-answer rule;
 * failing either returns null and makes IsLevelPassed false. SetContent uses the seeded generator
 * and noItemSounds, so SetupAdaptation has to run before it.
 */
using System;
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;
using Random = System.Random;

namespace QuateVia.adaptation
{
    /// <summary>
    /// This adaptation takes a list of item sets and creates a new trial per each set.
    /// </summary>
    public class GroupedSetsAdaptation : AdaptationBase
    {
        /// <summary>
        /// Keys read in SetupAdaptation, except itemOccurs and fixedOrder, which SetContent reads.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))] fixedOrder,           // false || fixed_order
            [Template(typeof(bool))] fixedOrderItems,      // false || fixed_order_items
            [Template(typeof(bool))] repeatFailedPracticeTrials, // false || @repeat_failed_practice_trials
            [Template(typeof(bool))] repeatFailedTrials,   // false || @repeat_failed_trials
            [Template(typeof(int))] itemOccurs,           // 1 || @itemOccurs, @repeat_each_item, target_count, item_sound_count, ?card_occur, item_count
            [Template(typeof(string))] requireCorrectAnswerGroupSize, // "" || Format @requirednum/totalnum
            [Template(typeof(string))] randomSeed, // 0 || @game_mode_options
            [Template(typeof(bool))] useContinuousCorrectAnswerGroupCheck,
            [Template(typeof(bool))] noItemSounds, // @no_item_sounds
            [Template(typeof(int))] maxWrongAnswersInRow, // @end_slowly, end_on_five_wrong, wrong_answers
        }
        
        /// <summary>
        /// List of item sets. All items in a single set will be used in one trial. If each item set contains more
        /// than one target item, a multiple choice trial is created.
        /// </summary>
        private List<List<TrialItem>> groupedSets;
        
        /// <summary>
        /// -1 means no fixed count, so the count is derived from groupedSets. Any value of zero or
        /// more is returned by GetTrialsLeft as is, and GetNextTrialInternal stops when it reaches
        /// zero.
        /// </summary>
        private int trialsLeft;

        private bool fixedOrderItems;

        private bool requireCorrectAnswerGroup; // mode ends unsuccessfully if fewer than x out of last y answered correctly
        /// <summary>
        /// Parsed from a value such as "4/5" into a required count of 4 and a size of 5; the
        /// counter below counts non-practice trials since the last block check.
        /// </summary>
        private int requireCorrectAnswerGroupSize;
        private int requireCorrectAnswerGroupRequired;
        private int requireCorrectAnswerGroupCounter;
        /// <summary>
        /// When set, the rule is checked on a sliding window of recent results before every new
        /// group, instead of once per finished block.
        /// </summary>
        private bool useContinuousCorrectAnswerGroupCheck;

        /// <summary>
        /// First-try correct answers in the current block; cleared together with
        /// requireCorrectAnswerGroupCounter.
        /// </summary>
        private int correctAnswersGiven = 0;
        private bool notEnoughCorrectAnswers = false;
        /// <summary>
        /// One entry per finished non-practice trial, true for CorrectOnFirst; read by the
        /// continuous check.
        /// </summary>
        private List<bool> lastAnswerResults; 

        private bool repeatFailedPracticeTrials;

        private bool repeatFailedTrials;
        /// <summary>
        /// The last trial handed out by GetNextTrialInternal; TrialFinished clones it into
        /// forcedNextTrial to replay it.
        /// </summary>
        private Trial previousTrial;
        private Trial forcedNextTrial;

        /// <summary>
        /// Stays null unless a nonzero randomSeed is configured; when set, it picks missing targets
        /// and is passed to both shuffles.
        /// </summary>
        private Random random;

        private bool noItemSounds = false;

        /// <summary>
        /// Zero or less disables the consecutive-wrong-answers limit.
        /// </summary>
        private int maxWrongAnswersInRow = 0;
        private int wrongAnswersGivenInRow = 0;

        public override void SetupAdaptation()
        {
            lastAnswerResults = new List<bool>();
            requireCorrectAnswerGroupCounter = 0;
            correctAnswersGiven = 0;
            // Starts with no fixed trial count, so GetTrialsLeft counts the remaining groups.
            trialsLeft = -1;


            fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.fixedOrderItems, false);
            repeatFailedPracticeTrials = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.repeatFailedPracticeTrials, false);
            repeatFailedTrials = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.repeatFailedTrials, false);

            noItemSounds = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.noItemSounds, noItemSounds);

            maxWrongAnswersInRow = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.maxWrongAnswersInRow, maxWrongAnswersInRow);
            wrongAnswersGivenInRow = 0;

            string requireCorrectAnswerGroupSizeParam =
                levelSettings.adaptationSettings.GetAdaptationParam<string>(
                    AdaptationParams.requireCorrectAnswerGroupSize, string.Empty).Trim();
            // The literal two-character string of double quotes counts as empty, the same as no
            // value.
            if (!string.IsNullOrEmpty(requireCorrectAnswerGroupSizeParam) &&
                !requireCorrectAnswerGroupSizeParam.Equals("\"\""))
            {
                // A missing '/' or a non-numeric part throws, and the catch only logs a warning,
                // so requireCorrectAnswerGroup keeps its earlier value.
                try
                {
                    string[] parts = requireCorrectAnswerGroupSizeParam.Split('/');
                    requireCorrectAnswerGroupRequired = int.Parse(parts[0]);
                    requireCorrectAnswerGroupSize = int.Parse(parts[1]);
                    useContinuousCorrectAnswerGroupCheck = levelSettings.adaptationSettings.GetAdaptationParam<bool>(
                        AdaptationParams.useContinuousCorrectAnswerGroupCheck, useContinuousCorrectAnswerGroupCheck);
                    requireCorrectAnswerGroup = true;
                }
                catch (Exception)
                {
                    Debug.LogWarning("Invalid correct answer group size parameter: '" + requireCorrectAnswerGroupSizeParam + "'");
                }
            }
            else
            {
                requireCorrectAnswerGroup = false;
            }

            // Zero means no seed: random keeps its current value, and SetContent uses RandRange
            // for target picking while it is null.
            int randomSeed = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.randomSeed, 0);
            if (randomSeed != 0)
            {
                random = new Random(randomSeed);
            }
        }

        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes)
        {
            // A canceled trial is replayed and the method returns before any counter moves, so the
            // cancel neither counts as an answer nor shortens a fixed trial count.
            if (trialResult == ingame.TrialResult.Canceled)
            {
                forcedNextTrial = previousTrial.Clone();
                return;
            }
            else if (trialResult != ingame.TrialResult.CorrectOnFirst &&
                     (repeatFailedTrials || (repeatFailedPracticeTrials && activeTrial.practiceTrial)))
            {
                forcedNextTrial = previousTrial.Clone();
                if (trialsLeft >= 0) trialsLeft++;
            }

            // Practice trials never feed the correct-answer rule or the wrong-in-a-row limit.
            if (!activeTrial.practiceTrial)
            {
                lastAnswerResults.Add(trialResult == ingame.TrialResult.CorrectOnFirst);
                if (trialResult == ingame.TrialResult.CorrectOnFirst)
                {
                    correctAnswersGiven++;
                    wrongAnswersGivenInRow = 0;
                }
                else
                {
                    wrongAnswersGivenInRow++;
                }
                requireCorrectAnswerGroupCounter++;
            }
            
            if (trialsLeft > 0)
            {
                trialsLeft--;
            }
        }
        
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // number of trials is set by somewhere else (rn special case in MaxTrialsConstraint.RunConstraint)
            if (trialsLeft >= 0)
            {
                return trialsLeft;
            }
            
            // Should find a neater solution but works now
            int trialCount = groupedSets.Count;
            if (forcedNextTrial != null) trialCount++;
            if (includePracticeTrials)
            {
                return trialCount;
            }
            int practiceTrialCount = levelSettings.adaptationSettings.practiceTrialsInBeginning;
            
            return Mathf.Max(0, trialCount - practiceTrialCount);
        }

        public override Trial GetNextTrialInternal()
        {
            // A queued replay is returned before every end check, so it is shown even when the
            // level would otherwise stop now.
            if (forcedNextTrial != null)
            {
                // A replayed practice trial lowers the base trialsShown counter by one.
                if (forcedNextTrial.practiceTrial) trialsShown--;
                Trial next = forcedNextTrial;
                forcedNextTrial = null;
                return next;
            }

            // Null tells the caller there is no further trial; a trialsLeft of zero ends the level
            // even while groups remain.
            if (groupedSets.Count <= 0 || trialsLeft == 0)
            {
                return null;
            }

            if (TooManyWrongAnswersInRow())
            {
                Debug.Log("Too many wrong answers in a row: " + wrongAnswersGivenInRow + " >= " +
                          maxWrongAnswersInRow);
                return null;
            }

            if (requireCorrectAnswerGroup)
            {
                notEnoughCorrectAnswers = false;
                // Counts wrong answers among the last requireCorrectAnswerGroupSize results. With
                // "4/5" at most one may be wrong, so results T,F,T,F,T stop the level at the
                // second F. A history shorter than the window is checked the same way.
                if (useContinuousCorrectAnswerGroupCheck && lastAnswerResults.Count > 0)
                {
                    int incorrectCount = 0;
                    int maxIncorrect = requireCorrectAnswerGroupSize - requireCorrectAnswerGroupRequired;
                    for (int i = Mathf.Max(0, lastAnswerResults.Count - requireCorrectAnswerGroupSize);
                         i < lastAnswerResults.Count;
                         i++)
                    {
                        if (!lastAnswerResults[i])
                        {
                            if (++incorrectCount > maxIncorrect)
                            {
                                notEnoughCorrectAnswers = true;
                                break;
                            }
                        }
                    }
                }
                else if (requireCorrectAnswerGroupCounter >= requireCorrectAnswerGroupSize)
                {
                    notEnoughCorrectAnswers = correctAnswersGiven < requireCorrectAnswerGroupRequired;
                    requireCorrectAnswerGroupCounter = 0;
                    correctAnswersGiven = 0;
                }

                if (notEnoughCorrectAnswers)
                {
                    return null;
                }

                // In continuous mode the block counters are cleared on each check, so they never
                // build up to a full block.
                if (useContinuousCorrectAnswerGroupCheck)
                {
                    requireCorrectAnswerGroupCounter = 0;
                    correctAnswersGiven = 0;
                }
            }

            Trial t = new Trial();
            // Groups are consumed from the front; SetContent has already put them in random or
            // fixed order.
            var nextSet = groupedSets[0];
            groupedSets.RemoveAt(0);
            
            // The shuffle works on the stored list, which repeated copies of this group share, so
            // later repeats start from this shuffled order.
            if (!fixedOrderItems)
            {
                nextSet.Shuffle(random);
            }
            
            t.AddItems(nextSet);
            t.ItemCase = GetItemCase();

            var targets = t.GetTargets();
            if (targets.Count > 0)
            {
                // Two or more targets make the trial multiple choice; only the first target
                // supplies the sound instruction.
                t.IsMultipleChoice = targets.Count > 1;
                if (targets[0].HasItemSound)
                {
                    t.AddSoundInstruction(targets[0].ItemSounds);
                }
            }
            
            previousTrial = t;
            return t;
        }
        
        public override void SetContent(IList<string> content)
        {            
            groupedSets = ParseGroupedSets(content);
            
            for (int i = 0; i < groupedSets.Count; i++)
            {
                var group = groupedSets[i];

                // An empty group is logged but stays in the list and still becomes a trial later.
                if (group.Count == 0)
                {
                    Debug.LogError("no items in group for level " + level.FullName);
                    continue;
                }

                bool foundTarget = false;
                for (var j = 0; j < group.Count; j++)
                {
                    TrialItem it = group[j];

                    if (it.isTarget)
                    {
                        foundTarget = true;
                        // Item sounds are prepared for marked targets unless noItemSounds is set.
                        if (!noItemSounds)
                        {
                            it.InitItemSound(true);
                        }
                    }
                }

                // A group without a marked target gets one random item as its target, drawn from
                // the seeded generator when one exists.
                if (!foundTarget)
                {
                    if (random != null)
                    {
                        group[random.Next(group.Count)].isTarget = true;
                    }
                    else
                    {
                        group[RandRange.RandInt(0, group.Count)].isTarget = true;   
                    }
                }
            }

            int itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.itemOccurs, 1);
            // Repeats the whole list: 3 groups with itemOccurs 3 give 9 entries, and the copies
            // are the same inner lists and items, not clones.
            if (itemOccurs > 1)
            {
                List<List<TrialItem>> temp = new List<List<TrialItem>>(groupedSets);
                for (int i = 1; i < itemOccurs; i++)
                {
                    groupedSets.AddRange(temp);
                }
            }

            bool fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.fixedOrder, false);
            // Shuffling after repetition spreads the copies through the list; with fixedOrder,
            // file order is kept and each full pass of repeats follows the previous one.
            if (!fixedOrder)
            {
                groupedSets.Shuffle(random);
            }
        }

        /// <summary>
        /// With a limit of 5, five non-practice trials in a row that are not CorrectOnFirst make
        /// GetNextTrialInternal return null.
        /// </summary>
        private bool TooManyWrongAnswersInRow()
        {
            return maxWrongAnswersInRow > 0 && wrongAnswersGivenInRow >= maxWrongAnswersInRow;
        }

        /// <summary>
        /// Fails when the wrong-in-a-row limit was reached or the latest correct-answer check
        /// failed; that check is recomputed on each new-trial request while the rule is active.
        /// </summary>
        public override bool IsLevelPassed()
        {
            if (TooManyWrongAnswersInRow()) return false;
            return !notEnoughCorrectAnswers;
        }
    }
}
