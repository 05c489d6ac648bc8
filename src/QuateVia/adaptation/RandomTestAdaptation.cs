/*
 * Builds trials from a random target plus randomly drawn distractors. SetContent parses the
 * content into items, puts every item in the distractor pool and also puts each non-DISTRACTOR
 * item in the target pool, and caps the items per trial at maxItems. GetNextTrialInternal picks a
 * target, adds itemMultiplier copies of it, then adds up to trialItemCount - 1 distinct
 * distractors, each with the same number of copies, and shuffles. TrialFinished only advances the
 * counter that GetTrialsLeft measures against the totals read in SetupAdaptation.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using QuateVia.ingame;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Random Test Adaptation.
    /// </summary>
    public class RandomTestAdaptation : AdaptationBase
    {
        private IList<TrialItem> targets = new List<TrialItem>();
        /// <summary>
        /// Also holds the target items; the current target is removed per trial by name comparison.
        /// </summary>
        private IList<TrialItem> distractors = new List<TrialItem>();

        private int currentTrial;
        private int totalTrialCount;
        private int practiceTrialCount;

        private int trialItemCount;

        public RandomTestAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            totalTrialCount = levelSettings.adaptationSettings.trialCount;
            practiceTrialCount = levelSettings.adaptationSettings.practiceTrialsInBeginning;
        }

        public override void SetContent(IList<string> content)
        {
            distractors.Clear();
            targets.Clear();
            trialItemCount = 0;
            if (content != null && content.Count > 0)
            {
                // Fails loudly when there are fewer items than minItems, listing the content
                // comma-separated in the message.
                if (levelSettings.adaptationSettings.minItems > content.Count)
                {
                    string contentString = string.Empty;
                    for (int i = 0; i < content.Count; i++)
                    {
                        contentString += content[i];
                        if (i < content.Count - 1)
                        {
                            contentString += ",";
                        }
                    }
                    throw new InvalidOperationException(string.Format("Unable to create a trial with ({0} to {1} items) with content: {2}", levelSettings.adaptationSettings.minItems, levelSettings.adaptationSettings.maxItems, contentString));
                }
                // For example 7 content strings with maxItems 4 give 4 items per trial, target
                // included.
                trialItemCount = Mathf.Min(content.Count, levelSettings.adaptationSettings.maxItems);
                IList<TrialItem> trialItems = ParseItemList(content);
                foreach (var trialItem in trialItems)
                {
                    trialItem.InitItemSound(true);
                    distractors.Add(trialItem);
                    if (trialItem.itemType != ItemType.DISTRACTOR)
                    {
                        targets.Add(trialItem);
                    }
                }
            }
        }

        /// <summary>
        /// Without practice trials, with total 10, practice 2 and currentTrial 0, cur is -1 and
        /// clamps to 0, giving 8. At currentTrial 3, cur is 2, giving 6; the default path gives 10
        /// - 3 = 7.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            if (!includePracticeTrials)
            {
                int total = totalTrialCount - this.practiceTrialCount;
                int cur = this.currentTrial + 1 - practiceTrialCount;
                total -= Mathf.Max(0, cur);
                return total;
            }
            return totalTrialCount - currentTrial;
        }

        public override Trial GetNextTrialInternal()
        {
            if (targets.Count == 0)
            {
                return null;
            }
            Trial trial = new Trial();
            trial.IsMultipleChoice = itemMultiplier > 1;
                
            // add the main target word
            TrialItem item = targets[RandRange.RandInt(0, targets.Count)];
            // Flags are set on the shared instance in targets, not on a clone, so that item keeps
            // them across trials.
            item.isTarget = true;
            item.canClick = true;

            trial.AddItem(item);
            trial.AddSoundInstruction(item.ItemSounds);

            // add item multiplies of the main item if enabled
            for (int i = 1; i < itemMultiplier; i++)
            {
                trial.AddItem(item.Clone());
            }

            // add other items as well to the trial
            var currentDistractors = new List<TrialItem>(distractors.Count);
            foreach (var dt in distractors)
            {
                // Name comparison also skips any other item that has the target's name, so the
                // target word never appears as a distractor.
                if (dt.name.Equals(item.name))
                {
                    continue;
                }
                currentDistractors.Add(dt.Clone());
            }
            // One slot is taken by the target. The loop ends early when the pool runs dry, so a
            // trial can have fewer items than trialItemCount.
            for (int i = 0; i < trialItemCount - 1; i++)
            {
                if (currentDistractors.Count == 0)
                {
                    break;
                }
                int itemIndex = UnityEngine.Random.Range(0, currentDistractors.Count);
                TrialItem distractor = currentDistractors[itemIndex];
                distractor.isTarget = false;
                distractor.canClick = true;
                trial.AddItem(distractor.Clone());
                if (itemMultiplier > 1)
                {
                    for (int ie=1; ie<itemMultiplier; ie++)
                    {
                        trial.AddItem(distractor.Clone());
                    }
                }
                // Removing the drawn entry keeps distractors from repeating within a trial.
                currentDistractors.RemoveAt(itemIndex);
            }

            // Randomizes the target's position among the added items.
            trial.Items.Shuffle();

            return trial;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // The result is ignored; this counter only drives GetTrialsLeft.
            currentTrial++;
        }
    }
}
