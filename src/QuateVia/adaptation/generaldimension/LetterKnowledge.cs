/*
 * Keeps per-player statistics on how letters fare as targets and as distractors, and turns them
 * into knowledge scores. addItemKnowledge records one answered trial in the current player's
 * analysis data, updating the target's record and each distractor's own record. The read methods
 * score from those same records. getItemsKnowledge maps items to scores, and the two ordering
 * methods sort ascending so the least known come first. getHardDistractors and getEasyDistractors
 * cut that distractor order from either end. All state lives on PlayerHandler.CurrentPlayer, so
 * results follow whichever player is current.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;

namespace QuateVia.adaptation.generaldimension
{
    public class LetterKnowledge
    {
        /// <summary>
        /// Static helper only; the private constructor throws, so even reflection cannot create an
        /// instance.
        /// </summary>
        private LetterKnowledge()
        {
            throw new InvalidOperationException("Cannot instantiate LetterKnowledge");
        }
        
        public static void addItemKnowledge(string target, string selected, List<string> distractors)
        {
            ProtoItemDistractorKnowledge itemKnowledgeData =
                PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target);

            // Every call counts as one appearance as target; correctness is a case-insensitive
            // match against the selection.
            itemKnowledgeData.timesAppearedAsTarget++;
            bool correct = false;
            if (target.EqualsIgnoreCase(selected))
            {
                correct = true;
                itemKnowledgeData.timesCorrectAsTarget++;
            }

            for (int i = 0; i < distractors.Count; i++)
            {
                string distractor = distractors[i];
                // The first time this distractor is seen beside this target, its pair record is
                // created.
                if (!itemKnowledgeData.distractorData.ContainsKey(distractor))
                {
                    itemKnowledgeData.distractorData[distractor] = new ProtoDistractorData();
                }

                ProtoDistractorData distractorKnowledgeData = itemKnowledgeData.distractorData[distractor];


                distractorKnowledgeData.timesAppearedInAllTrials++;
                
                // Besides the pair record under the target, each distractor's own item record is
                // updated, and that is what getItemKnowledge later reads for that letter.
                var distractorItemData =
                    PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(distractor);
                distractorItemData.timesAppearedAsDistractorInAllTrials++;

                // A wrong pick counts against the chosen distractor only. The other distractors
                // gain a correct-trial count only when the target was picked, so when another
                // distractor was chosen they get neither increment.
                if (selected.Equals(distractor))
                {
                    distractorKnowledgeData.timesWronglySelected++;

                    distractorItemData.timesWronglySelectedAsDistractor++;
                }
                else if (correct)
                {
                    distractorKnowledgeData.timesAppearedInCorrectTrial++;

                    distractorItemData.timesAppearedAsDistractorInCorrectTrial++;
                }
                
                // Each distractor record is written back inside the loop; the target record is
                // written once, after it.
                PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(distractorItemData);
            }
            
            PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(itemKnowledgeData);
        }

        public static Dictionary<string, ProtoKnowledgeData> getItemsKnowledge(string[] items)
        {
            Dictionary<string, ProtoKnowledgeData> result = new Dictionary<string, ProtoKnowledgeData>();
            
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i];
                var knowledge = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);

                
                // Items with no recorded data are left out of the result rather than scored as 0;
                // a repeated item just overwrites its entry.
                if (!knowledge.HasData())
                {
                    continue;
                }
                
                float itemKnowledge = getItemKnowledge(knowledge);

                ProtoKnowledgeData itemWisdomData = new ProtoKnowledgeData
                {
                    itemName = item,
                    knowledgePercent = itemKnowledge
                };

                result[item] = itemWisdomData;
            }

            return result;
        }


        public static List<ProtoKnowledgeData> getKnowledgeOrderedItems(string[] items)
        {
            List<ProtoKnowledgeData> orderedItems = new List<ProtoKnowledgeData>();
            for (int i = 0; i < items.Length; i++)
            {
                bool added = false;
                string item = items[i];
                var knowledge = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);
                
                if (!knowledge.HasData())
                {
                    continue;
                }
                
                float itemKnowledge = getItemKnowledge(knowledge);

                ProtoKnowledgeData itemKnowledgeData = new ProtoKnowledgeData
                {
                    itemName = item,
                    knowledgePercent = itemKnowledge
                };
                // Insertion sort, ascending: an item goes before the first entry with a strictly
                // higher score, so ties keep input order. For example, scores 0.5, 0.2, 0.5 end up
                // as 0.2, then the first 0.5, then the second.
                int index = 0;
                while (index < orderedItems.Count)
                {
                    if (itemKnowledge < orderedItems[index].knowledgePercent)
                    {
                        orderedItems.Insert(index, itemKnowledgeData);
                        added = true;

                        break;
                    }

                    index++;
                }

                if (!added)
                {
                    orderedItems.Add(itemKnowledgeData);
                }
            }

            return orderedItems;
            
        }
        
        private static float getItemKnowledge(ProtoItemDistractorKnowledge itemData)
        {
            // Weighted mean with target accuracy weighted k and distractor resistance weighted 1.
            // For example, 8 of 10 correct as target gives 0.8*3 = 2.4; 20 distractor appearances
            // with 5 wrong picks add 0.75; (2.4 + 0.75) / 4 = 0.7875. A side with no appearances
            // adds 0, but the divisor stays k + 1.
            int k = 3; //This will be the balance between inspecting data as a target vs as a distractor. numerically `k`:1 will be the ratio in favour of target.
            
            float percentT = 0.0f;
            
            if (itemData.timesAppearedAsTarget > 0)
            {
                percentT = (float) itemData.timesCorrectAsTarget / itemData.timesAppearedAsTarget;
                percentT *= k;
            }
            
            if (itemData.timesAppearedAsDistractorInAllTrials > 0)
            {
                percentT += ((float)(itemData.timesAppearedAsDistractorInAllTrials - itemData.timesWronglySelectedAsDistractor) / itemData.timesAppearedAsDistractorInAllTrials);
            }
            
            percentT /= (k + 1);

            return percentT;
        }


        public static List<ProtoKnowledgeData> getKnowledgeOrderedDistractors(string item)
        {
            List<ProtoKnowledgeData> orderedDistractors = new List<ProtoKnowledgeData>();

            var itemData = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);

            // Only distractors that have appeared with this item are listed; an item with no pair
            // records gives an empty list.
            foreach (var kvp in itemData.distractorData)
            {
                bool added = false;

                string distractor = kvp.Key;
                ProtoDistractorData distractorData = kvp.Value;

                ProtoKnowledgeData distractorKnowledgeData = new ProtoKnowledgeData
                {
                    itemName = distractor,
                    knowledgePercent = getDistractorKnowledge(distractorData)
                };

                // Same ascending insertion as getKnowledgeOrderedItems, so the most often wrongly
                // chosen distractors come first.
                for (int i = 0; i < orderedDistractors.Count; i++)
                {
                    if (distractorKnowledgeData.knowledgePercent < orderedDistractors[i].knowledgePercent)
                    {
                        orderedDistractors.Insert(i, distractorKnowledgeData);
                        added = true;

                        break;
                    }
                }

                if (!added)
                    orderedDistractors.Add(distractorKnowledgeData);
            }

            return orderedDistractors;
        }

        private static float getDistractorKnowledge(ProtoDistractorData distractorData)
        {
            // A distractor never seen scores 0 and so sorts as the hardest.
            if (distractorData.timesAppearedInAllTrials <= 0)
                return 0;
            
            // For example, chosen wrongly 3 times in 10 appearances gives 1 - 0.3 = 0.7.
            return 1 - (float) distractorData.timesWronglySelected / distractorData.timesAppearedInAllTrials;
        }
        
        public static List<ProtoKnowledgeData> getHardDistractors(string item, int numberOfDistractors)
        {
            // Keeps the lowest-scoring, most confusing distractors; asking for more than exist
            // returns them all.
            List<ProtoKnowledgeData> orderedDistractors = getKnowledgeOrderedDistractors(item);

            while (orderedDistractors.Count > numberOfDistractors)
                orderedDistractors.RemoveAt(orderedDistractors.Count - 1);

            return orderedDistractors;
        }

        public static List<ProtoKnowledgeData>
            getEasyDistractors(string item, int numberOfDistractors)
        {
            List<ProtoKnowledgeData> orderedDistractors = getKnowledgeOrderedDistractors(item);
            // Reversed so the best-known distractors come first before trimming; ties come out in
            // reverse input order.
            orderedDistractors.Reverse();
            
            while (orderedDistractors.Count > numberOfDistractors)
                orderedDistractors.RemoveAt(orderedDistractors.Count - 1);

            return orderedDistractors;
        }
    }
}
