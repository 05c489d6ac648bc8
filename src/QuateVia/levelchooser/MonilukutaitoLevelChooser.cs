/*
 * Selects the first level that is either unpassed, or passed but not replayed recently, with Reset
 * marking the moment from which recent plays count. GetNextPlayLevel compares each stored result's
 * timestamp with both the reset mark and a six-hour window, so calling Reset makes every earlier
 * play irrelevant.
 */
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Content react for L1 for Monilukutaito project
    /// </summary>
    public class MonilukutaitoLevelChooser : DefaultLevelChooser
    {
        /// <summary>
        /// Unix milliseconds of the last Reset. It stays zero until Reset is called, so until then
        /// every stored result counts as after it.
        /// </summary>
        private long resetTime;

        public MonilukutaitoLevelChooser() { }

        public void Reset()
        {
            resetTime = System.DateTimeExtensions.UnixTimeStampMilliSeconds(System.DateTime.UtcNow);
        }

        /// <summary>
        /// Gets the next play level
        /// </summary>
        /// <param name="levels">Available levels</param>
        /// <returns>Next level</returns>
        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            // Six hours in milliseconds, 21,600,000.
            long replayThreshold = 6 * 60 * 60 * 1000;
            GameLevel firstApplicableLevel = levels.GetFirstApplicableLevel((GameLevel unit) =>
            {
                PlayedLevels playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;

                bool isPassed = playedLevels.IsPassed(unit);

                if (isPassed)
                {
                    List<ProtoPlayedLevelResult> levelStats = playedLevels.GetLevelResults(unit.FullName);

                    long nowTime = System.DateTimeExtensions.UnixTimeStampMilliSeconds(System.DateTime.UtcNow);

                    foreach (ProtoPlayedLevelResult result in levelStats)
                    {
                        long playedAgo = nowTime - result.timeStamp;

                        // A passed level is blocked by any result played after the last Reset and
                        // less than six hours ago. A pass 2 hours old blocks it, while one 7 hours
                        // old, or one from before Reset, does not.
                        if (resetTime < result.timeStamp && playedAgo < replayThreshold)
                        {
                            return false;
                        }
                    }
                    return true;
                }

                // Unpassed levels are always applicable; this override does no inactive or allowed
                // checks.
                return true;

            });

            if (firstApplicableLevel != null)
            {
                return firstApplicableLevel.DeepCopy();
            }
            return null;
        }
    }
}
