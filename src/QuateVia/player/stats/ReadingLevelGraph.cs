using System;
using System.Collections.Generic;

using QuateVia.Protobuf.Logging;

using UnityEngine;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Computes the reading level, reading speed and play time variables that are shown on graphs.
    /// </summary>
    public class ReadingLevelGraph : LearningGraphBase, IProcessPlayerData
    {
        /// <summary>
        /// These keys name the stored blobs; the writer and the static readers below must use the
        /// same strings.
        /// </summary>
        static string readingGraphName = "wordgraph";
        static string speedGraphName = "speedgraph";
        static string timesGraphName = "timesgraph";

        /// <summary>
        /// Gets ready to start processing player stats
        /// </summary>
        /// <param name="player">Player</param>
        public void OnPlayerDataProcessBegin(Player player)
        {
            ProgressOverview prog = player.progressOverview;
            // Resets the per-date buckets so data from a previously processed player does not leak
            // into this one.
            playDates = new SortedDictionary<DateTime, PlayedDate>();
        }

        /// <summary>
        /// Pre-processes the data of a single play session
        /// </summary>
        /// <param name="player">Player</param>
        /// <param name="log">Log</param>
        /// <returns>True if pre-checks for this session pass</returns>
        public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            // Returning false here does not stop trial processing in this class; trials and the
            // end step still update the buckets.
            return false;
        }

        /// <summary>
        /// Finishes processing logging data
        /// </summary>
        /// <param name="player">Player</param>
        /// <param name="log">Log</param>
        public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            try
            {
                // Sessions on the same date share one bucket, so times add up and the level is
                // recomputed from all trials so far.
                PlayedDate playDate = GetPlayDate(log);

                playDate.playTime += log.GetLevelTime();
                playDate.readingLevel = playDate.readingLevelInfo.ComputeReadingLevel();
                playDate.readingSpeed = playDate.readingLevelInfo.ComputeReadingSpeed();
                playDate.correctAnswers = playDate.readingLevelInfo.correctAnswers;
                playDate.totalAnswers = playDate.readingLevelInfo.totalCount;
            }
            catch (Exception e)
            {
                // A failure in one session is logged and skipped so the remaining sessions still
                // get processed.
                Debug.LogException(e);
            }
            return true;
        }

        /// <summary>
        /// Processes a single trial for reading stats
        /// </summary>
        /// <param name="player">Player</param>
        /// <param name="trial">Trial</param>
        public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            // Trials with a null target or one shorter than three characters are ignored for
            // reading stats but still count as handled.
            if (trial.target == null || trial.target.Length < 3)
            {
                return true;
            }

            PlayedDate playDate = GetPlayDate(log);

            playDate.readingLevelInfo.Update(trial);

            // playTimeWords adds up time spent only on trials that pass the length check, unlike
            // playTime, which uses the whole session.
            playDate.playTimeWords += trial.trialTime;

            return true;
        }

        /// <summary>
        /// Ends processing player stats
        /// </summary>
        /// <param name="player">Player</param>
        public void OnPlayerDataProcessEnd(Player player)
        {
            // Build graph data for reading level

            GraphData readingGraphData = new GraphData();
            // The reading level is a fraction scaled to percent, so the axis is fixed at 100; 0.42
            // is plotted as 42.
            readingGraphData.yMax = 100;
            foreach (KeyValuePair<DateTime, PlayedDate> kv in playDates)
            {
                // Every date is fed, even dates with no answers, so the date range covers all play
                // days while points are only added where answers exist.
                readingGraphData.feedDate(kv.Key);
                if (kv.Value.totalAnswers > 0)
                {
                    GraphData.GraphPoint point = new GraphData.GraphPoint();
                    point.date = kv.Key;
                    point.y = kv.Value.readingLevel * 100;
                    point.z = kv.Value.playTimeWords;
                    point.extraInfo = kv.Value.GetCorrectAnswersString();
                    readingGraphData.graphPoints.Add(point);
                }
            }

            byte[] data = readingGraphData.Serialize();
            player.progressOverview.SetVaryingData(readingGraphName, data);

            // Build graph data for play times

            GraphData timesGraphData = new GraphData();
            // Minutes axis starts at 20 and grows to fit the longest day; 1500 seconds gives 25
            // minutes and yMax 25.
            timesGraphData.yMax = 20;
            foreach (KeyValuePair<DateTime, PlayedDate> kv in playDates)
            {
                timesGraphData.feedDate(kv.Key);
                // Every play date gets a time point, including days with no counted answers.
                GraphData.GraphPoint point = new GraphData.GraphPoint();
                point.date = kv.Key;
                point.y = kv.Value.playTime / 60f;
                if (point.y > timesGraphData.yMax)
                {
                    timesGraphData.yMax = point.y;
                }
                timesGraphData.graphPoints.Add(point);
            }

            data = timesGraphData.Serialize();
            player.progressOverview.SetVaryingData(timesGraphName, data);

            // Build speed data

            GraphData speedGraphData = new GraphData();
            // Speed axis starts at 20 words per minute and grows to the fastest day; 0.5 words per
            // second becomes 30.
            speedGraphData.yMax = 20;
            foreach (KeyValuePair<DateTime, PlayedDate> kv in playDates)
            {
                speedGraphData.feedDate(kv.Key);
                // Days with zero speed are left out so they do not plot as drops to zero.
                if (kv.Value.totalAnswers > 0 && kv.Value.readingSpeed > 0)
                {
                    GraphData.GraphPoint point = new GraphData.GraphPoint();
                    point.date = kv.Key;
                    point.y = kv.Value.readingSpeed * 60; // words per minute is more human understable than words per second
                    point.z = kv.Value.playTimeWords;
                    if (point.y > speedGraphData.yMax)
                    {
                        speedGraphData.yMax = point.y;
                    }
                    speedGraphData.graphPoints.Add(point);
                }
            }

            data = speedGraphData.Serialize();
            player.progressOverview.SetVaryingData(speedGraphName, data);
        }

        /// <summary>
        /// Quickly extracts graph data for reading level for a given player
        /// </summary>
        /// <param name="player">Player</param>
        /// <returns>Reading level graph data for player or null if data is not available</returns>
        public static GraphData GetReadingGraphDataFromPlayer(Player player)
        {
            // Returns null when the graph was never stored for this player; callers must handle
            // that.
            byte[] data = player.progressOverview.GetVaryingData(readingGraphName);
            if (data != null)
            {
                return GraphData.Deserialize(data);
            }
            return null;
        }

        /// <summary>
        /// Quickly extracts graph data for playing times for a given player
        /// </summary>
        /// <param name="player">Player</param>
        /// <returns>Playing time graph data for player or null if data is not available</returns>
        public static GraphData GetTimesGraphDataFromPlayer(Player player)
        {
            byte[] data = player.progressOverview.GetVaryingData(timesGraphName);
            if (data != null)
            {
                return GraphData.Deserialize(data);
            }
            return null;
        }

        /// <summary>
        /// Quickly extracts graph data for speed for a given player
        /// </summary>
        /// <param name="player">Player</param>
        /// <returns>Speed graph data for player or null if data is not available</returns>
        public static GraphData GetSpeedGraphDataFromPlayer(Player player)
        {
            byte[] data = player.progressOverview.GetVaryingData(speedGraphName);
            if (data != null)
            {
                return GraphData.Deserialize(data);
            }
            return null;
        }
    }
}
