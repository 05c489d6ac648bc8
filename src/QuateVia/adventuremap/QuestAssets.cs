/*
 * Holds the set of all quest definitions and hands them out either copied into a list or looked up
 * one at a time by ID.
 */
using System;
using System.Collections.Generic;
using QuateVia.adventuremap;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [CreateAssetMenu(fileName = "QuestAssets", menuName = "Adventure Map/Quest assets map")]
    public class QuestAssets : ScriptableObject
    {
        [SerializeField]
        private QuestAsset[] questAssets;

        /// <summary>
        /// Clears and refills a list the caller supplies, so repeated calls can reuse it; a null
        /// list is replaced through ref with a new one.
        /// </summary>
        public void GetQuestAssetsAsList(ref List<QuestAsset> list)
        {
            if (list == null)
                list = new List<QuestAsset>(questAssets);
            else
            {
                list.Clear();
                list.AddRange(questAssets);
            }
        }

        /// <summary>
        /// A null or empty ID throws; an empty array or no exact questId match returns null, and
        /// the first match wins.
        /// </summary>
        public QuestAsset GetQuestAsset(string questID)
        {
            if(string.IsNullOrEmpty(questID))
                throw new ArgumentNullException("questID", "Cannot be empty/null!");

            if (questAssets == null || questAssets.Length <= 0)
                return null;

            foreach (var questAsset in questAssets)
                if (questAsset.questId == questID)
                    return questAsset;
            return null;
        }
    }
}
