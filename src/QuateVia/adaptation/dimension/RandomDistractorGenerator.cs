/*
 * Picks distractor texts at random from a content item's own instance and distractor lists, and
 * sizes each trial from a per-item distractor count kept in PlayerKnowledge. TrialFinished raises
 * that count by one after a first-try correct answer and lowers it by one otherwise, within 1 and
 * maxDistractors. The next GetDistractors call for the same item therefore shows more or fewer
 * options. A positive forceDistractors fixes the count instead.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
    public class RandomDistractorGenerator : DistractorGenerator
    {
        private static readonly bool PREFER_SIMILAR_DISTRACTORS = false;

        /// <summary>
        /// Static, so it is shared by every instance. Each constructor resets it to 4, or to
        /// forceDistractors when that is positive, so the most recently constructed generator sets
        /// the cap that all of them use.
        /// </summary>
        private static int maxDistractors = 4;
        private readonly int forceDistractors;

        public RandomDistractorGenerator(int forceDistractors)
        {
            maxDistractors = 4;
            this.forceDistractors = forceDistractors;
            if (forceDistractors > 0)
            {
                maxDistractors = forceDistractors;
            }
        }

        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
        {
            // Get distractor count
            int maxDistractorLocal = PlayerKnowledge.GetDistractorsCount(content.content);
            // Caps the stored per-item count: with cap 4, a stored 3 gives 3 and a stored 6 gives
            // 4. A forced count then overrides this, and a result below 1 becomes 1 and is written
            // back.
            maxDistractorLocal = Mathf.Min(maxDistractors, maxDistractorLocal);

            if (forceDistractors > 0)
            {
                maxDistractorLocal = forceDistractors;
            }

            if (maxDistractorLocal < 1)
            {
                maxDistractorLocal = 1;
                PlayerKnowledge.SetDistractorsCount(content.content, 1);
            }

            // Generate weighted list of numbers
            List<string> list = new List<string>();
            // Candidates come from instances first, then distractors. The target is skipped
            // ignoring case, and an exact repeat is added only once.
            for (int i = 0; i < content.instances.Count; i++)
            {
                string instance = content.instances[i];

                if (instance.EqualsIgnoreCase(target.RichText))
                {
                    continue;
                }

                if (!list.Contains(instance))
                {
                    list.Add(instance);

                    // Give priority to a visually similar content
                    if (PREFER_SIMILAR_DISTRACTORS && target.RichText.StartsWith(instance.Substring(0, 1)))
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            list.Add(instance);
                        }
                    }
                }
            }

            // Details are different from instances that can be used for audio training
            if (content.distractors != null)
            {
                for (int i = 0; i < content.distractors.Count; i++)
                {
                    string instance = content.distractors[i];

                    if (instance.EqualsIgnoreCase(target.RichText))
                    {
                        continue;
                    }

                    if (!list.Contains(instance))
                    {
                        list.Add(instance);

                        // Give priority to a visually similar content
                        if (PREFER_SIMILAR_DISTRACTORS && target.RichText.StartsWith(instance.Substring(0, 1)))
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                list.Add(instance);
                            }
                        }
                    }
                }
            }
            
            // Get distractors
            List<TrialItem> result = new List<TrialItem>();
            // Stops early when the pool runs out, so fewer than maxDistractorLocal items can come
            // back. After each pick, every match ignoring case is removed from the pool, so the
            // results differ from one another ignoring case.
            for (int i = 0; i < maxDistractorLocal && list.Count > 0; i++)
            {
                int index = RandRange.RandInt(0, list.Count);
                string instance = list[index];

                // Result does not allow for duplicates
                list.RemoveAt(index);
                for (int j = list.Count - 1; j >= 0; j--)
                {
                    string other = list[j];
                    if (other.EqualsIgnoreCase(instance))
                    {
                        list.RemoveAt(j);
                    }
                }

                result.Add(new TrialItem(instance, instance, string.Empty));
            }

            return result;
        }

        /// <summary>
        /// Delegates to the three-argument overload, so percentage does not change the result.
        /// </summary>
        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
        {
            return GetDistractors(adjustedContentDimension, target, content);
        }

        public int GetMaxDistractors()
        {
            return maxDistractors;
        }

        /// <summary>
        /// Adjusts the stored count for the target text, with a stored value below 1 read as 1.
        /// With cap 4: a stored 2 and a correct answer become 3, a stored 4 and a correct answer
        /// stay 4, and a stored 1 or 0 and a wrong answer stay unchanged.
        /// </summary>
        public void TrialFinished(string target, TrialResult trialResult)
        {
            int maxLocalDistractorCount = PlayerKnowledge.GetDistractorsCount(target);

            if (maxLocalDistractorCount < 1)
            {
                maxLocalDistractorCount = 1;
            }

            if (trialResult == TrialResult.CorrectOnFirst)
            {
                // Add distractors
                if (maxLocalDistractorCount < maxDistractors)
                {
                    PlayerKnowledge.IncreaseDistractorsCount(target, 1);
                }
            }
            else
            {
                // Remove distractors
                if (maxLocalDistractorCount > 1)
                {
                    PlayerKnowledge.IncreaseDistractorsCount(target, -1); // remove distractors
                }
            }
        }
    }
}
