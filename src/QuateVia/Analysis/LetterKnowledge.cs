/*
 * Estimates how well the current player knows each item, using counts kept in the player's
 * AnalysisData distractor records. addItemKnowledge records one answered trial: it updates the
 * target's record and the record of every distractor shown with it, then writes them all back.
 * getKnowledgeOrderedItems and getKnowledgeOrderedDistractors turn those counts into knowledge
 * scores and use ShouldInsert to build lists ordered from lowest to highest. getHardDistractors
 * and getEasyDistractors cut those lists from either end. Every method reads
 * PlayerHandler.CurrentPlayer, so it works on whichever player is current at the call.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.player;

namespace QuateVia.Analysis
{
    /// <summary>
    /// Class providing knowledge estimates of the player.
    /// Some functions also update analysis data, so later code can request
    /// calculation of knowledge based on updated data
    /// </summary>
    public class LetterKnowledge
    {

        /// <summary>
        /// All members are static, and the constructor throws so no instance is ever made.
        /// </summary>
        private LetterKnowledge()
        {
            throw new NotImplementedException("Cannot instantiate LetterKnowledge");
        }

        /// <summary>
        /// Returns the raw record, which may be new and not yet stored, rather than a score.
        /// </summary>
        public static ProtoItemDistractorKnowledge GetItemKnowledge(string target)
        {
            return PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target);
        }

        public static void addItemKnowledge(string target, string selected, List<string> distractors)
        {
            // Fetched once before the loop and stored again at the end, because an item with no
            // stored record comes back as a new object that only SetItemDistractorKnowledge keeps.
            ProtoItemDistractorKnowledge tData = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target);

            // Example: target "a", selected "a", distractors "b" and "c". The target gains one
            // appearance and one correct answer. "b" and "c" each gain one appearance and one
            // appearance in a correct trial, both in the target's per-distractor entries and in
            // their own records.
            tData.timesAppearedAsTarget++;
            bool correct = false;
            if (target.EqualsIgnoreCase(selected))
            { // correct answer
                correct = true;
                tData.timesCorrectAsTarget++;
            }

            // A distractor listed more than once is counted once per occurrence.
            foreach(string distractor in distractors)
            {
                if (!tData.distractorData.ContainsKey(distractor))
                {
                    tData.distractorData[distractor] = new ProtoDistractorData();
                }
                ProtoDistractorData dData = tData.distractorData[distractor];
                dData.timesAppearedInAllTrials++;

                ProtoItemDistractorKnowledge distractorItemData = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(distractor);
                distractorItemData.timesAppearedAsDistractorInAllTrials++;

                // A wrong pick counts against that distractor only. Distractors not picked in a
                // wrong trial get no correct-trial count.
                if (selected.EqualsIgnoreCase(distractor)) // this distractor was wrongly selected
                {
                    dData.timesWronglySelected++;
                    distractorItemData.timesWronglySelectedAsDistractor++;
                } else
                {
                    if (correct)
                    { // distractor wasn't selected, but the selected was also correct
                        dData.timesAppearedInCorrectTrial++;
                        distractorItemData.timesAppearedAsDistractorInCorrectTrial++;
                    }
                }
                // Stored on every pass so that a newly created distractor record is kept.
                PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(distractorItemData);
            }

            PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(tData);

        }
        /// <summary>
        /// Items without data are skipped, so the result can be shorter than the input. The rest
        /// are ordered by ascending knowledge, weakest first.
        /// </summary>
        public static List<ProtoKnowledgeData> getKnowledgeOrderedItems(string[] items)
        {
            List<ProtoKnowledgeData> difficultyKnowledges = new List<ProtoKnowledgeData>();
            foreach (string item in items)
            {
                ProtoItemDistractorKnowledge target = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);
                if (!target.HasData())
                {
                    continue;
                }
                float knowledge = GetItemKnowledge(target);

                ProtoKnowledgeData letterKnowledge = new ProtoKnowledgeData();
                letterKnowledge.itemName = item;
                letterKnowledge.knowledgePercent = knowledge;

                if (ShouldInsert(letterKnowledge, difficultyKnowledges))
                {
                    // Letter was inserted
                    continue;
                }
                difficultyKnowledges.Add(letterKnowledge);
            }
            return difficultyKnowledges;
        }

        /// <summary>
        /// Inserts before the first entry with a strictly higher score and returns true; otherwise
        /// it returns false and the caller appends. Example: for [0.2, 0.5], a 0.3 goes to index 1,
        /// while a new 0.5 returns false and is appended after the existing 0.5, so equal scores
        /// keep their input order.
        /// </summary>
        private static bool ShouldInsert(ProtoKnowledgeData knowledge, List<ProtoKnowledgeData> orderedItems)
        {
            for (int i = 0; i < orderedItems.Count; i++)
            {
                if (knowledge.knowledgePercent < orderedItems[i].knowledgePercent)
                {
                    orderedItems.Insert(i, knowledge);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Correctness as a target is weighted three times as much as success as a distractor, and
        /// the sum is divided by four. Example: 2 correct out of 4 as target gives 0.5 × 3 = 1.5.
        /// Being picked wrongly 1 time out of 5 as distractor gives 4/5 = 0.8. The score is (1.5 +
        /// 0.8) / 4 = 0.575. With no distractor appearances the highest possible score is 0.75.
        /// </summary>
        private static float GetItemKnowledge(ProtoItemDistractorKnowledge itemData)
        {
            // the multiplier of timesAppeared is just a value to where the mid-small distractor are kept reasonable
            // seems correct seems to have the biggest impact in that case
            int scalarConstantInCorrectness = 3;

            float avgCorrectRatio = 0;
            if (itemData.timesAppearedAsTarget > 0) {
                avgCorrectRatio = (float)itemData.timesCorrectAsTarget / (float)itemData.timesAppearedAsTarget;
                avgCorrectRatio *= scalarConstantInCorrectness;
            }

            if (itemData.timesAppearedAsDistractorInAllTrials > 0)
            {
                avgCorrectRatio +=
                    (float)(itemData.timesAppearedAsDistractorInAllTrials - itemData.timesWronglySelectedAsDistractor) /
                    (float)itemData.timesAppearedAsDistractorInAllTrials;
            }

            avgCorrectRatio /= scalarConstantInCorrectness + 1;

            return avgCorrectRatio;
        }


        public static List<ProtoKnowledgeData> getKnowledgeOrderedDistractors(string item)
        {
            List<ProtoKnowledgeData> distractorDifficulty = new List<ProtoKnowledgeData>();
            ProtoItemDistractorKnowledge target = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);
            // Every distractor ever shown with this item is scored, ordered weakest first through
            // ShouldInsert.
            foreach (KeyValuePair<string, ProtoDistractorData> kvp in target.distractorData)
            {
                string distractor = kvp.Key;
                ProtoDistractorData distData = kvp.Value;

                ProtoKnowledgeData difficulty = new ProtoKnowledgeData();
                difficulty.itemName = distractor;
                difficulty.knowledgePercent =  getDistractorKnowledge(distData);

                if (ShouldInsert(difficulty, distractorDifficulty))
                    continue;


                distractorDifficulty.Add(difficulty);
            }
            return distractorDifficulty;
        }

        /// <summary>
        /// Returns the share of trials in which this distractor was not picked. Shown 4 times and
        /// picked wrongly once gives 1 − 1/4 = 0.75. A record with no appearances scores 0, the
        /// same as one that is always picked.
        /// </summary>
        private static float getDistractorKnowledge(ProtoDistractorData distractorData)
        {
            if (distractorData.timesAppearedInAllTrials <= 0)
                return 0;

            return 1 - (float)distractorData.timesWronglySelected / distractorData.timesAppearedInAllTrials;
        }


        public static List<ProtoKnowledgeData> getHardDistractors(string item, int numberOfDistractors)
        {
            List<ProtoKnowledgeData> distractorDifficulty = getKnowledgeOrderedDistractors(item);
            // The list is ascending, so trimming from the end keeps the lowest scores, which are
            // the distractors most often picked wrongly.
            while (distractorDifficulty.Count > numberOfDistractors)
            {
                distractorDifficulty.RemoveAt(distractorDifficulty.Count - 1);
            }
            return distractorDifficulty;
        }

        public static List<ProtoKnowledgeData> getEasyDistractors(string item, int numberOfDistractors)
        {
            List<ProtoKnowledgeData> distractorDifficulty = getKnowledgeOrderedDistractors(item);
            // Reversed to descending order first, so the trim keeps the distractors least often
            // picked.
            distractorDifficulty.Reverse();
            while (distractorDifficulty.Count > numberOfDistractors)
            {
                distractorDifficulty.RemoveAt(distractorDifficulty.Count - 1);
            }
            return distractorDifficulty;
        }
    }
}
