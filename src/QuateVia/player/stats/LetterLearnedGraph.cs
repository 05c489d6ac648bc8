using System;
using System.Collections.Generic;

using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Graph of how many of the game's letters the player had learned by each day played: y is
    /// the count of letters whose learned date (in the player's item knowledge) is on or before
    /// the day, z the seconds played that day.
    /// </summary>
    public class LetterLearnedGraph : LearningGraphBase, IProcessPlayerData
    {
        /// <summary>
        /// Names the stored graph; the writer and GetGraphDataFromPlayer use the same key.
        /// </summary>
        static string lettersGraphName = "lettersgraph";

        private readonly string[] letters;

        public LetterLearnedGraph(string[] letters)
        {
            this.letters = letters ?? new string[0];
        }

        public void OnPlayerDataProcessBegin(Player player)
        {
            playDates = new SortedDictionary<DateTime, PlayedDate>();
        }

        public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            return true;
        }

        public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            GetPlayDate(log).playTime += log.GetLevelTime();
            return true;
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            // The learned dates, as local days; letters never learned are left out.
            var learnedDays = new List<DateTime>();
            if (player.analysisData != null)
            {
                foreach (string letter in letters)
                {
                    long ticks = player.analysisData.GetItemKnowledge(letter).learnedTimeStamp;
                    if (ticks > 0)
                    {
                        learnedDays.Add(new DateTime(ticks).Date);
                    }
                }
            }

            GraphData graph = new GraphData();
            graph.yMax = Math.Max(1, letters.Length);
            foreach (KeyValuePair<DateTime, PlayedDate> kv in playDates)
            {
                graph.feedDate(kv.Key);
                int learned = 0;
                foreach (DateTime day in learnedDays)
                {
                    if (day <= kv.Key)
                    {
                        learned++;
                    }
                }
                GraphData.GraphPoint point = new GraphData.GraphPoint();
                point.date = kv.Key;
                point.y = learned;
                point.z = kv.Value.playTime;
                graph.graphPoints.Add(point);
            }
            player.progressOverview.SetVaryingData(lettersGraphName, graph.Serialize());
        }

        /// <summary>
        /// The graph stored for the player, or null when it was never made.
        /// </summary>
        public static GraphData GetGraphDataFromPlayer(Player player)
        {
            byte[] data = player.progressOverview.GetVaryingData(lettersGraphName);
            if (data != null)
            {
                return GraphData.Deserialize(data);
            }
            return null;
        }
    }
}
