/*
 * Records one game event: its type, a timestamp taken from the UTC clock when the object is built,
 * and an optional parameter list that can keep growing. Every constructor stamps the time, and the
 * two add methods create the list lazily.
 */
using System;
using System.Collections.Generic;

namespace QuateVia.game.Logging
{
    /// <summary>
    /// GameLogEvent
    /// 
    /// A data structure to gather and store information about game play
    /// </summary>
    public class GameLogEvent
    {
        public GameLogEventType eventType;
        public long timeStamp;
        /// <summary>
        /// Stays null until a parameter is actually added, so readers must check for null; passing
        /// a null or empty list leaves it null.
        /// </summary>
        public List<LogEventParameter> parameters;

        public GameLogEvent(GameLogEventType eventType, IList<LogEventParameter> logEventParams)
        {
            this.eventType = eventType;
            timeStamp = System.DateTime.UtcNow.UnixTimeStampMilliSeconds();
            AddParameters(logEventParams);
        }

        public GameLogEvent(GameLogEventType eventType, LogEventParameter logEventParam)
        {
            this.eventType = eventType;
            timeStamp = System.DateTime.UtcNow.UnixTimeStampMilliSeconds();
            AddParameter(logEventParam);
        }

        /// <summary>
        /// Leaves parameters null.
        /// </summary>
        public GameLogEvent(GameLogEventType eventType)
        {
            this.eventType = eventType;
            timeStamp = System.DateTime.UtcNow.UnixTimeStampMilliSeconds();
        }

        public void AddParameter(LogEventParameter logEventParam)
        {
            // Creates the list on first use; a null argument is still added as an entry.
            if (parameters == null)
                parameters = new List<LogEventParameter>();
            parameters.Add(logEventParam);
        }

        public void AddParameters(IList<LogEventParameter> logEventParams)
        {
            // Skips null or empty input so no empty list is allocated.
            if (logEventParams != null && logEventParams.Count > 0)
            {
                if (parameters == null)
                    parameters = new List<LogEventParameter>();
                parameters.AddRange(logEventParams);
            }
        }
    }
}
