/*
 * Computes a recent success rate from the player's mini logs, then delegates the level choice to
 * the default chooser and returns a deep copy of what it picks.
 */
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.Protobuf.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Level chooser that checks the recent performance before choosing the next level
    /// </summary>
    public class OptimalLevelChooser : DefaultLevelChooser
    {
        public OptimalLevelChooser() : base() { }

        /// <summary>
        /// Gets the next play level
        /// </summary>
        /// <param name="levels">Available levels</param>
        /// <returns>Next level</returns>
        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            GameLevel level = null;
            List<ProtoMiniLog> logs = player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            float performance = CalculatePerformance(logs, 10, 15);
            // A score of 80 or more tries the default choice first; whatever the score, a null
            // result falls through to the normal selection below.
            if (performance >= 80)
            {
                level = base.GetNextPlayLevel(levels);
                if (level != null) { return level; }
            }

            // Return to normal selection
            level = base.GetNextPlayLevel(levels);

            if (level != null)
            {
                return level.DeepCopy();
            }

            return null;
        }

        /// <summary>
        /// Averages the percentage of correct trials over the newest logs. It walks back at most
        /// maxLevels entries and stops at the first gap longer than maxBreakMinutes. For example,
        /// logs started 5 and 12 minutes ago with 8/10 and 6/10 correct, followed by one started 40
        /// minutes ago, end the walk at the 28-minute gap and give 70. With no qualifying log the
        /// result is 100.
        /// </summary>
        private float CalculatePerformance(List<ProtoMiniLog> miniLogs, int maxLevels, float maxBreakMinutes)
        {
            float total = 0;
            int count = 0;

            long nowTime = System.DateTimeExtensions.UnixTimeStampMilliSeconds(System.DateTime.UtcNow);
            
            for(int i = miniLogs.Count-1; i >= miniLogs.Count-maxLevels && i >= 0; i--)
            {
                ProtoMiniLog miniLog = miniLogs[i];

                TimeSpan ts = new TimeSpan((nowTime - miniLog.startDate) * TimeSpan.TicksPerMillisecond);

                if (ts.TotalMinutes > maxBreakMinutes) { break; }
                // Moving nowTime to this log's start makes the next break check measure the gap
                // between consecutive logs; only the first gap is measured from now.
                nowTime = miniLog.startDate;
                float logPerformance = (100f*miniLog.GetCorrectTrialCount()) / miniLog.trials.Count;
                total += logPerformance;
                count++;
            }
            if (count > 0) { total /= count; }
            else { total = 100; }

            return total;
        }
    }
}
