/*
 * Runs a sequence of grouped item trials and resumes at the first group whose items the player
 * does not yet know. SetContent parses the groups, keeps only valid ones, names each one after its
 * joined target texts and picks the starting index. GetNextTrialInternal then builds one trial
 * from the group at trialIndex, and TrialFinished moves that index forward. A trial that is
 * canceled, or that finishes while readyForNewTrial is false, is stored in forcedNextTrial and
 * handed out again before any new group. GetTrialsLeft computes the remaining count once from the
 * group count and trialIndex, and TrialFinished lowers it after that.
 */
using System.Collections.Generic;
using System.Text;

namespace QuateVia.adaptation
{
    public class FreestyleFormingAdaptation : AdaptationBase
    {
        /// <summary>
        /// Keys read from the level's adaptation settings; each Template attribute gives the type
        /// of value the key expects.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(IFreestyleItemKnownCheck))]
            itemKnownChecker,

            [Template(typeof(bool))]
            clearKnowledge
        }

        /// <summary>
        /// Parallel to itemSets: entry i is the '|'-joined target text of group i and is the key
        /// passed to the known-item checker.
        /// </summary>
        private List<string> trialNames = null;
        private List<List<TrialItem>> itemSets = null;
        /// <summary>
        /// -1 means not computed yet; GetTrialsLeft fills it on its first call and TrialFinished
        /// lowers it from there.
        /// </summary>
        private int trialsLeft;
        private Trial previousTrial;
        /// <summary>
        /// Handed out by GetNextTrialInternal ahead of any new group, then cleared.
        /// </summary>
        private Trial forcedNextTrial;
        private int trialIndex = 0;
        private bool clearKnowledge;

        /// <summary>
        /// Set from outside; TrialFinished only counts a trial as done when this is true, and
        /// resets it to false.
        /// </summary>
        public bool readyForNewTrial { get; set; }
        public IFreestyleItemKnownCheck itemKnownChecker = null;

        /// <summary>
        /// trialsLeft is reset to -1 so the next GetTrialsLeft call recomputes it.
        /// </summary>
        public override void SetupAdaptation()
        {
            trialsLeft = -1;
            itemKnownChecker = (IFreestyleItemKnownCheck)levelSettings.adaptationSettings.GetAdaptationParam<object>(AdaptationParams.itemKnownChecker, null);
            clearKnowledge = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.clearKnowledge, false);

            // The setting is logged as an error and forced off, so SetContent's clearing branch is
            // not reached through this path.
            if (clearKnowledge)
            {
                UnityEngine.Debug.LogError("FreestyleFormingAdaptation.clearKnowledge should not be enabled for non-editable builds!");
                clearKnowledge = false;
            }
        }
        
        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes)
        {
            // The trial is not finished yet, so the same Trial object is queued to be shown again
            // and trialIndex stays put.
            if (!readyForNewTrial)
            {
                forcedNextTrial = previousTrial;
                return;
            }

            readyForNewTrial = false;
            if (trialResult == ingame.TrialResult.Canceled)
            {
                // A canceled trial is queued again as a clone, and it does not count toward
                // progress.
                forcedNextTrial = previousTrial.Clone();
                return;
            }

            trialIndex++;
            if (trialsLeft > 0)
            {
                trialsLeft--;
            }
        }

        /// <summary>
        /// After the first call the cached trialsLeft is returned as is, so includePracticeTrials
        /// only affects that first computation.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            if (trialsLeft >= 0)
            {
                return trialsLeft;
            }

            // Example: 5 groups, a pending forced trial and trialIndex 2 give 5 + 1 - 2 = 4; the
            // count is clamped at 0 after each subtraction.
            var left = itemSets.Count;
            if (forcedNextTrial != null)
            {
                left++;
            }

            if (!includePracticeTrials)
            {
                var practiceTrials = levelSettings.adaptationSettings.practiceTrialsInBeginning;

                left = UnityEngine.Mathf.Max(0, left - practiceTrials);
            }

            if (trialIndex > 0)
            {
                left = UnityEngine.Mathf.Max(0, left - trialIndex);
            }

            trialsLeft = left;

            return trialsLeft;
        }

        public override Trial GetNextTrialInternal()
        {
            if (forcedNextTrial != null)
            {
                // A repeated practice trial lowers trialsShown, so showing it a second time does
                // not count twice.
                if (forcedNextTrial.practiceTrial)
                {
                    trialsShown--;
                }
                Trial res = forcedNextTrial;
                forcedNextTrial = null;
                return res;
            }

            // trialsLeft of -1 (not yet computed) does not stop trials; only an exact 0 does.
            if (itemSets.Count <= 0 || trialsLeft == 0)
            {
                return null;
            }

            if (trialIndex >= itemSets.Count)
            {
                UnityEngine.Debug.LogError("Invalid trial index: " + trialIndex + " >= " + itemSets.Count);
                return null;
            }

            Trial trial = new Trial();

            List<TrialItem> trialContent = new List<TrialItem>(itemSets[trialIndex]);

            List<TrialItem> targets = new List<TrialItem>();
            List<TrialItem> forms = new List<TrialItem>();
            // The loop's names are the reverse of SetContent's flags: MODEL items were the
            // non-target forms, and they are added first in their original order.
            foreach (var item in trialContent)
            {
                if (item.itemType == ItemType.MODEL)
                {
                    targets.Add(item);
                }
                else
                {
                    forms.Add(item);
                }
            }
            // Only the SELECTION items are shuffled, so their order changes from one trial to the
            // next.
            forms.Shuffle<TrialItem>();

            trial.AddItems(targets);
            trial.AddItems(forms);
            trial.trialName = trialNames[trialIndex];
            trial.ItemCase = GetItemCase();

            List<TrialItem> trTargets = trial.GetTargets(null);
            // IsMultipleChoice is only set when GetTargets returns any items, and it is true for
            // two or more.
            if (trTargets.Count > 0)
            {
                trial.IsMultipleChoice = trTargets.Count > 1;
            }

            previousTrial = trial;
            return trial;
        }

        /// <summary>
        /// Keeps itemSets and trialNames index-aligned, because a name is only added for a group
        /// that passes both checks.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
            itemSets = ParseGroupedSets(content);
            trialNames = new List<string>(itemSets.Count);
            trialIndex = -1;
            int firstUnknownIndex = -1;

            var invalidIndices = new HashSet<int>();
            for (int i = 0; i < itemSets.Count; i++)
            {
                var trContent = itemSets[i];
                // After RemoveAt the later groups move down one place, so i is lowered to look at
                // the same slot again.
                if (trContent.Count == 0)
                {
                    itemSets.RemoveAt(i);
                    invalidIndices.Remove(i);
                    i--;
                    UnityEngine.Debug.LogError("no items in group in level " + level.FullName);
                    continue;
                }

                var preIgnoreLearnedItem = true;

                var numTargets = 0;
                StringBuilder targetBuilder = new StringBuilder();
                for (int j = 0; j < trContent.Count; j++)
                {
                    var item = trContent[j];
                    if (item.isTarget)
                    {
                        numTargets++;
                        // Items flagged isTarget become SELECTION, and their text forms the trial
                        // name, e.g. "a|b|c".
                        item.itemType = ItemType.SELECTION;
                        if (targetBuilder.Length > 0)
                        {
                            targetBuilder.Append('|');
                        }
                        targetBuilder.Append(item.PlainText);
                    }
                }

                // A group needs at least three flagged items; groups with 0 to 2 are dropped.
                if (numTargets <= 2)
                {
                    UnityEngine.Debug.LogError("Not enough target items in group in level " + level.FullName);
                    itemSets.RemoveAt(i);
                    invalidIndices.Remove(i);
                    i--;
                    continue;
                }

                var name = targetBuilder.ToString();
                trialNames.Add(name);

                var logger = new StringBuilder();
                logger.Append("TRIAL NAME:");
                logger.Append(name);
                logger.AppendLine();

                for (int j = 0; j < trContent.Count; j++)
                {
                    var item = trContent[j];
                    if (!item.isTarget)
                    {
                        item.itemType = ItemType.MODEL;
                        logger.Append(" - ");
                        logger.Append(item.PlainText.Replace("[", string.Empty).Replace("]", string.Empty));

                        // Without a checker, preIgnoreLearnedItem stays true, so the group counts
                        // as fully known.
                        if (itemKnownChecker != null && preIgnoreLearnedItem)
                        {
                            var form = item.PlainText.Replace("[", string.Empty).Replace("]", string.Empty);

                            logger.Append(" known: ");
                            // Log only up to the first unknown item.
                            if (!itemKnownChecker.IsKnown(name, form))
                            {
                                preIgnoreLearnedItem = false;
                                logger.AppendLine("no");
                            }
                            else
                            {
                                logger.AppendLine("yes");
                            }
                        }
                        else
                        {
                            logger.AppendLine();
                        }
                    }
                }

                // A fully known group moves the fallback start to the group after it and is
                // recorded in invalidIndices.
                if (preIgnoreLearnedItem)
                {
                    trialIndex = i + 1;
                    invalidIndices.Add(i);
                    logger.AppendLine("<color=lime>All items known in " + name + "</color>");
                }
                else if (firstUnknownIndex < 0)
                {
                    firstUnknownIndex = i;
                    logger.AppendLine("First trial with unknown items: " + name + " @ " + firstUnknownIndex);
                }

                UnityEngine.Debug.Log(logger.ToString());
            }

            if (clearKnowledge)
            {
                UnityEngine.Debug.Log("Freestyle forming: Clearing stored knowledge, starting from beginning.");
                if (itemKnownChecker != null)
                {
                    foreach (var trName in trialNames)
                    {
                        itemKnownChecker.ClearKnowledge(trName);
                    }
                }
                trialIndex = 0;
            }
            else
            {
                // The first group with an unknown item wins. Otherwise the index after the last
                // known group is clamped into range, e.g. 3 groups all known gives 3, clamped to
                // 2.
                if (firstUnknownIndex >= 0)
                {
                    trialIndex = firstUnknownIndex;
                }
                else
                {
                    trialIndex = UnityEngine.Mathf.Clamp(trialIndex, 0, itemSets.Count - 1);
                }

                // Clear the last known item group, it will get learned when selection screen ends and we can't be sure the player
                // didn't (accidentally) select the wrong response as an answer for the last trial.
                if (trialIndex >= (itemSets.Count - 1) && invalidIndices.Contains(trialIndex))
                {
                    if (itemKnownChecker != null)
                    {
                        itemKnownChecker.ClearKnowledge(trialNames[trialIndex]);
                    }
                }
            }
        }
    }
}
