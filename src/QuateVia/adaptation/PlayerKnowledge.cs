/*
 * Reads and updates per-item learning records stored in a player's analysis data under the item's
 * text: knowledge score, shown count, distractor count and learned time. Overloads without a
 * Player act on PlayerHandler.CurrentPlayer. Every mutator follows the same cycle: fetch the
 * record with GetItemKnowledge, change one field, and hand it back with SetItemKnowledge.
 */
using QuateVia.Protobuf.Analysis;
using QuateVia.player;
using System;

namespace QuateVia.adaptation
{
    public class PlayerKnowledge
    {
        public PlayerKnowledge()
        {
        }

        // Always goes through the current player
        private static ProtoItemKnowledge Get(string content)
        {
            return PlayerHandler.CurrentPlayer.analysisData.GetItemKnowledge(content);
        }

        // Get to an another profile/player
        private static ProtoItemKnowledge Get(Player player, string content)
        {
            return player.analysisData.GetItemKnowledge(content);
        }

        /// <summary>
        /// Each mutator below calls this after changing a field, so the fetched record is written
        /// back to the player's analysis data.
        /// </summary>
        private static void Set(string content, ProtoItemKnowledge k)
        {
            PlayerHandler.CurrentPlayer.analysisData.SetItemKnowledge(content, k);
        }

        // Set to an another profile/player
        private static void Set(Player player, string content, ProtoItemKnowledge k)
        {
            player.analysisData.SetItemKnowledge(content, k);
        }

        /// <summary>
        /// Adds without clamping, so a negative change can leave the score below zero;
        /// ChangeKnowledge is the variant that clamps at zero.
        /// </summary>
        public static void IncreaseItemKnowledge(string content, float knowledgeChange)
        {
            ProtoItemKnowledge k = Get(content);
            k.itemKnowledge += knowledgeChange;
            Set(content, k);
        }

        public static void ResetItemKnowledge(string content)
        {
            ProtoItemKnowledge k = Get(content);
            k.itemKnowledge = 0;
            Set(content, k);
        }

        public static float GetItemKnowledge(string content)
        {
            ProtoItemKnowledge k = Get(content);
            return k.itemKnowledge;
        }

        public static float GetItemKnowledge(Player player, string content)
        {
            ProtoItemKnowledge k = Get(player, content);
            return k.itemKnowledge;
        }

        /// <summary>
        /// Stores the date as DateTime.Ticks. GetLearnedDate rebuilds it with new DateTime(ticks),
        /// which comes back with DateTimeKind.Unspecified, and a timestamp of 0 reads back as
        /// DateTime.MinValue.
        /// </summary>
        public static void SetLearnedDate(Player player, string content, DateTime date)
        {
            var k = Get(player, content);
            k.learnedTimeStamp = date.Ticks;
            Set(player, content, k);
        }

        public static DateTime GetLearnedDate(Player player, string content)
        {
            var k = Get(player, content);
            return new DateTime(k.learnedTimeStamp);
        }

        public static void IncreaseShownCount(string content, int count)
        {
            ProtoItemKnowledge k = Get(content);
            k.shownCount += count;
            Set(content, k);
        }

        public static int GetShownCount(string content)
        {
            ProtoItemKnowledge k = Get(content);
            return k.shownCount;
        }

        public static void ResetShownCount(string content)
        {
            ProtoItemKnowledge k = Get(content);
            k.shownCount = 0;
            Set(content, k);
        }

        /// <summary>
        /// Overwrites the count, unlike IncreaseDistractorsCount, which adds to it.
        /// </summary>
        public static void SetDistractorsCount(string content, int count)
        {
            ProtoItemKnowledge k = Get(content);
            k.distractorsCount = count;
            Set(content, k);
        }

        /// <summary>
        /// Also called with -1 to decrement; no lower bound is applied here, so callers keep the
        /// count in range.
        /// </summary>
        public static void IncreaseDistractorsCount(string content, int count)
        {
            ProtoItemKnowledge k = Get(content);
            k.distractorsCount += count;
            Set(content, k);
        }

        public static int GetDistractorsCount(string content)
        {
            ProtoItemKnowledge k = Get(content);
            return k.distractorsCount;
        }

        /// <summary>
        /// Changes knowledge by a given amount
        /// </summary>
        public static void ChangeKnowledge(string content, float knowledgeChange)
        {
            // For example, a score of 0.5 with a change of -2 gives -1.5, which is clamped to 0.
            // Positive changes have no upper cap.
            ProtoItemKnowledge k = Get(content);
            k.itemKnowledge += knowledgeChange;
            // Clamp to prevent negative knowledge
            if (k.itemKnowledge < 0)
                k.itemKnowledge = 0;
            Set(content, k);
        }
    }
}
