using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.ingame;
using QuateVia.Protobuf.Analysis;
using Math = System.Math;

namespace QuateVia.adaptation.dimension
{
    /// <summary>
    /// Picks wrong-answer letters for a target, either from a fixed instance list or by
    /// distance-weighted random choice over the content dimension, where neighbours of the target
    /// are the likeliest picks.
    /// </summary>
    public class LetterDistractorGenerator : DistractorGenerator
    {
        private int distractorsCount = 5;

        /// <summary>
        /// A positive forceDistractors overrides maxDistractors; zero or negative leaves
        /// maxDistractors as the count.
        /// </summary>
        public LetterDistractorGenerator(int maxDistractors, int forceDistractors)
        {
            distractorsCount = maxDistractors;
            if (forceDistractors > 0)
            {
                distractorsCount = forceDistractors;
            }
        }

        /// <summary>
        /// Returns at most distractorsCount items and may return fewer when there are not enough
        /// candidates, including none for an empty dimension.
        /// </summary>
        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
        {
            List<TrialItem> result = new List<TrialItem>();
            
            // If we don't have knowledge about distractors, ensure we have a starting point
            if (PlayerKnowledge.GetDistractorsCount(content.content) < distractorsCount)
            {
                // The stored count is only ever raised to distractorsCount here, never lowered.
                PlayerKnowledge.SetDistractorsCount(content.content, distractorsCount);
            }

            if (content.instances.Count > 0)  // The distractors are laid out, no need to generate more
            {
                foreach (string instanceText in content.instances)
                {
                    // The target is skipped by case-insensitive text, so an instance differing
                    // only in case from the target is never offered.
                    if(instanceText.EqualsIgnoreCase(target.RichText))
                        continue;
                    
                    TrialItem instance = new TrialItem(instanceText, instanceText, string.Empty);
                    result.Add(instance);

                    if (result.Count >= distractorsCount)
                    {
                        return result;
                    }
                }
            }
            else  // Need to generate distractors
            {
                // Distractors depend on how well we know them. If we know them well -> prefer less points (closer to distractor)
                // If we don't know them perfectly, use more distance -> less similar
                
                // First, define the location of the target index
                int targetIndex = 0;
                // If the target is not found, targetIndex stays 0, so distances are measured from
                // the first entry.
                for (int i = 0; i < adjustedContentDimension.Count; i++)
                {
                    if (adjustedContentDimension[i].content.EqualsIgnoreCase(target.RichText))
                    {
                        targetIndex = i;
                        break;
                    }
                }
                
                // Then, build list of distances
                List<int> points = new List<int>();
                for (int i = 0; i < adjustedContentDimension.Count; i++)
                {
                    // Skip those that have instances and thus be non-distractors
                    if (adjustedContentDimension[i].instances.Count > 0)
                    {
                        continue;
                    }

                    // Weights by distance: 1 gives 4 tickets, 2 gives 2, anything further gives 1.
                    // For example, with the target at index 5, index 4 is four times as likely per
                    // draw as index 9.
                    int distance = Math.Abs(i - targetIndex);
                    int points_for_index = 0;
                    
                    // Distance 0 is the target itself (thus not a distractor) 
                    if (distance == 0)
                    {
                        continue;
                    }

                    if (distance == 1)
                    {
                        points_for_index += 4;
                    }
                    else if (distance == 2)
                    {
                        points_for_index += 2;
                    }
                    else
                    {
                         points_for_index += 1;
                    }

                    // Save the index to position as many times as there are points at the particular position
                    for (int j = 0; j < points_for_index; j++)
                    {
                        points.Add(i);
                    }
                }

                // Get total needed distractors 
                for (int i = 0; i < distractorsCount && points.Count > 0; i++)
                {
                    // RandInt's upper bound is used as exclusive here, since points.Count itself
                    // would be out of range.
                    int points_i = points[RandRange.RandInt(0, points.Count)];
                    string content_i = adjustedContentDimension[points_i].content;
                    TrialItem d = new TrialItem(content_i, content_i, string.Empty);
                    result.Add(d);

                    // Remove distractors already chosen
                    for (var j = 0; j < points.Count; j++)
                    {
                        // Every ticket of the chosen index is removed, so the same item cannot be
                        // picked twice. Stepping j back keeps the entry that shifted into the
                        // removed slot from being skipped.
                        if (points[j] == points_i)
                        {
                            points.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }

            return result;
        }

        public void TrialFinished(string target, TrialResult trialResult)
        {
        }

        /// <summary>
        /// Prefers the letter's hard distractors filtered by how well the target is known, then
        /// tops up with distance-weighted random picks until distractorsCount is reached.
        /// </summary>
        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
        {
            List<TrialItem> result = new List<TrialItem>();
            List<int> points = new List<int>();

            // If we don't have knowledge about distractors, ensure we have a starting point
            if (PlayerKnowledge.GetDistractorsCount(content.content) < distractorsCount)
            {
                PlayerKnowledge.SetDistractorsCount(content.content, distractorsCount);
            }

            // We know the letter quite well and want basic hard distractors
            // Boundary 0.75 chosen arbitrarily
            if (percentage >= 0.75f)
            {
                // Get hard distractors for letter
                List<ProtoKnowledgeData> listOfDistractors = LetterKnowledge.getHardDistractors(target.RichText, distractorsCount);
                
                // Loop over all the distractors
                foreach (var distractor in listOfDistractors)
                {
                    // Means that we've mostly learned it already -> skip it 
                    if (distractor.knowledgePercent <= 0)
                        continue;
                    
                    // Skip known problematic letters from being distractors 
                    if (content.forbiddenDistractors != null && content.forbiddenDistractors.Contains(distractor.itemName.ToLower()))
                    {
                        if(Game.IsDebugBuild)
                            UnityEngine.Debug.Log($"Skipped {distractor.itemName} as distractor for {content.content}");
                        continue;
                    }
                    
                    // Find the corresponding ContentData for the distractor in adjustedContentDimension
                    for (int i = 0; i < adjustedContentDimension.Count; i++)
                    {
                        // The points.Contains check stops a hard distractor that appears twice in
                        // the list from being added twice. Only names present in
                        // adjustedContentDimension are used.
                        if (adjustedContentDimension[i].content.EqualsIgnoreCase(distractor.itemName) && !points.Contains(i))
                        {
                            // Add a new TrialItem for the distractor
                            result.Add(new TrialItem(distractor.itemName, distractor.itemName, string.Empty));
                            // From here on points holds indices already chosen, which the distance
                            // pass below skips.
                            points.Add(i);
                            break;
                        }
                    }
                }
            }
            // We are still learning the letter -> need to assist
            else
            {
                // Get hard distractors for letter
                List<ProtoKnowledgeData> listOfDistractors = LetterKnowledge.getHardDistractors(target.RichText, distractorsCount);
                
                // Loop over all the distractors
                foreach (var distractor in listOfDistractors)
                {
                    // Means that we've mostly learned it already -> skip it 
                    if (distractor.knowledgePercent >= 1)
                        continue;
                    
                    // Skip known problematic letters from being distractors 
                    if (content.forbiddenDistractors != null && content.forbiddenDistractors.Contains(distractor.itemName.ToLower()))
                    {
                        if(Game.IsDebugBuild)
                            UnityEngine.Debug.Log($"Skipped {distractor.itemName} as distractor for {content.content}");
                        continue;
                    }
                    
                    // Find the corresponding ContentData for the distractor in adjustedContentDimension
                    for (int i = 0; i < adjustedContentDimension.Count; i++)
                    {
                        if (adjustedContentDimension[i].content.EqualsIgnoreCase(distractor.itemName) && !points.Contains(i))
                        {
                            // Add a new TrialItem for the distractor
                            result.Add(new TrialItem(distractor.itemName, distractor.itemName, string.Empty));
                            points.Add(i);
                            break;
                        }
                    }
                }
            }
            
            // When there are enough hard distractors, surplus ones are dropped at random so the
            // result is exactly distractorsCount and the weighted pass is not run.
            if (result.Count >= distractorsCount)
            {
                // If we have more than required, drop random ones
                while (result.Count > distractorsCount)
                {
                    result.RemoveAt(RandRange.RandInt(0, result.Count));
                }
                
                return result;
            }

            // First, define the location of the target index
            int targetIndex = 0;
            for (int i = 0; i < adjustedContentDimension.Count; i++)
            {
                if (adjustedContentDimension[i].content.EqualsIgnoreCase(target.RichText))
                {
                    targetIndex = i;
                    break;
                }
            }
            
            // Then, build list of distances
            for (int i = 0; i < adjustedContentDimension.Count; i++)
            {
                // Skip those that have instances and thus be non-distractors
                if (points.Contains(i))
                {
                    continue;
                }
                
                // Items that have their own instances are never used as generated distractors.
                if (adjustedContentDimension[i].instances.Count > 0)
                {
                    continue;
                }

                int distance = Math.Abs(i - targetIndex);
                int points_for_index = 0;
                
                // Distance 0 is the target itself (thus not a distractor) 
                if (distance == 0)
                    continue;
                
                // Forbidden-distractor entries are compared after ToLower, so the list is expected
                // to be stored in lowercase.
                if (content.forbiddenDistractors != null && content.forbiddenDistractors.Contains(adjustedContentDimension[i].content.ToLower()))
                {
                    if(Game.IsDebugBuild)
                        UnityEngine.Debug.Log($"Skipped {adjustedContentDimension[i].content} as distractor for {content.content}");
                    continue;
                }

                if (distance == 1)
                {
                    points_for_index += 4;
                }
                else if (distance == 2)
                {
                    points_for_index += 2;
                }
                else
                {
                    points_for_index += 1;
                }

                // Save the index to position as many times as there are points at the particular position
                for (int j = 0; j < points_for_index; j++)
                {
                    points.Add(i);
                }
            }

            // Get total needed distractors 
            points.RemoveRange(0, result.Count);
            for (int i = 0; i < distractorsCount && result.Count < distractorsCount && points.Count > 0; i++)
            {
                // The loop also stops on result.Count, because the hard-distractor pass may
                // already have filled part of the quota.
                int points_i = points[RandRange.RandInt(0, points.Count)];
                string content_i = adjustedContentDimension[points_i].content;
                TrialItem d = new TrialItem(content_i, content_i, string.Empty);
                result.Add(d);

                // Remove distractors already chosen
                for (var j = 0; j < points.Count; j++)
                {
                    // Stepping j back after RemoveAt keeps the next element from being skipped.
                    if (points[j] == points_i)
                    {
                        points.RemoveAt(j);
                        j--;
                    }
                }
            }
            
            return result;
        }

        public int GetMaxDistractors()
        {
            return distractorsCount;
        }
    }
}
