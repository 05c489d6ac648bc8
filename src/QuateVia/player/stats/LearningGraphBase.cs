using System;
using System.Collections.Generic;

using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Base of the graphs that gather a player's minilogs by the day they were played on: one
    /// PlayedDate bucket per local date.
    /// </summary>
    public abstract class LearningGraphBase
    {
        protected SortedDictionary<DateTime, PlayedDate> playDates = new SortedDictionary<DateTime, PlayedDate>();

        /// <summary>
        /// The bucket of the local date on which the log started, created on first use.
        /// </summary>
        protected PlayedDate GetPlayDate(ProtoMiniLog log)
        {
            DateTime date = DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(log.startDate).ToLocalTime().Date;
            PlayedDate playDate;
            if (!playDates.TryGetValue(date, out playDate))
            {
                playDate = new PlayedDate();
                playDates[date] = playDate;
            }
            return playDate;
        }

        /// <summary>
        /// What was played on one day. Times are in seconds.
        /// </summary>
        public class PlayedDate
        {
            public float playTime;
            public float playTimeWords;
            public float readingLevel;
            public float readingSpeed;
            public int correctAnswers;
            public int totalAnswers;
            public ReadingLevelInfo readingLevelInfo = new ReadingLevelInfo();

            /// <summary>
            /// For example "12/15".
            /// </summary>
            public string GetCorrectAnswersString()
            {
                return correctAnswers + "/" + totalAnswers;
            }
        }

        /// <summary>
        /// Counts the answers of the trials given to Update.
        /// </summary>
        public class ReadingLevelInfo
        {
            public int correctAnswers;
            public int totalCount;
            private float correctSelectableTime;

            public void Update(ProtoMiniLogTrial trial)
            {
                totalCount++;
                if (trial.answerWasCorrect)
                {
                    correctAnswers++;
                    correctSelectableTime += trial.trialSelectableTime;
                }
            }

            /// <summary>
            /// The share of correct answers, 0 to 1: 12 right out of 15 gives 0.8.
            /// </summary>
            public float ComputeReadingLevel()
            {
                return totalCount > 0 ? (float)correctAnswers / totalCount : 0f;
            }

            /// <summary>
            /// Correctly read words per second of selectable time, 0 without any: 12 right answers
            /// in 24 seconds give 0.5.
            /// </summary>
            public float ComputeReadingSpeed()
            {
                return correctSelectableTime > 0f ? correctAnswers / correctSelectableTime : 0f;
            }
        }
    }
}
