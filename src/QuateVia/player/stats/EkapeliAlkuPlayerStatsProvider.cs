/*
 * Computes and displays letter and reading statistics for a letter identification game. During a
 * processing run, OnPlayerDataProcessBegin counts known letters and resets the per-run
 * accumulators. OnPlayerDataProcessTrial feeds trials whose targets have three or more characters
 * into a reading level sampler, a reading speed sampler and an alert trial counter.
 * OnPlayerDataProcessEnd stores the results in the player's progress overview and sets or clears
 * the low reading level alert. GetBasicStatRows and GetAlertRows later read those stored values
 * and alerts to build player manager rows with localized labels and graphs.
 */
using System.Collections.Generic;
using QuateVia.player.alerts;
using UnityEngine;
using QuateVia.Protobuf.Logging;
using QuateVia.adaptation;
using Localization;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Player statistics provider for the EkapeliAlku game. This
    /// can be used for any letter identification game in a similar
    /// form.
    /// </summary>
    public class EkapeliAlkuPlayerStatsProvider : DefaultPlayerStatsProvider
    {
        public const string KEY_KNOWN_LETTERS = "knownLetters";
        public const string KEY_READING_LEVEL = "readingLevel";
        public const string KEY_READING_SPEED = "readingSpeed";
        private const string ALERT_LOW_READING_LEVEL = "lowReadingLevel";
        private const string PREFAB_LETTER_GRAPH = "LetterLearningGraph";
        /// <summary>
        /// Written to PlayerStatsVersion at the end of processing; raising it makes the base class
        /// reprocess any player whose stored version is lower.
        /// </summary>
        private const int VERSION = 5;

        /// <summary>
        /// Letters counted for the known letters statistic; the array length is the denominator of
        /// that row, so 18 known out of 29 letters shows "18/29".
        /// </summary>
        private string[] letters;

        public EkapeliAlkuPlayerStatsProvider(string[] letters)
        {
            this.letters = letters;
        }

        protected override int CurrentStatsVersion { get { return VERSION; } }

        /// <summary>
        /// These are mutable structs held in fields, so calling Update on them changes the field
        /// itself; they are replaced with fresh values at the start of each processing run.
        /// </summary>
        private ReadingLevelInfo readingLevelInfo;
        private ReadingSpeedInfo readingSpeedInfo;

        /// <summary>
        /// Minimum number of counted trials before the low reading level alert can be raised; it
        /// also gates when trial processing may stop.
        /// </summary>
        private const int LOW_READING_LEVEL_ALERT_NUM_SAMPLES = 700;

        private int lowReadingLevelAlertTrialsProcessed;

        public override void OnPlayerDataProcessBegin(Player player)
        {
            ProgressOverview progress = player.progressOverview;
            // Determine number of known letters based on overal knowledge
            int count = 0;
            foreach(var letter in this.letters)
            {
                // A letter counts as known when either its lowercase or its uppercase form has
                // knowledge of at least 4; for example, 3.5 for the lowercase form and 4.2 for the
                // capital still counts.
                float knowledgeSmall = PlayerKnowledge.GetItemKnowledge(player, letter.ToLowerInvariant());
                float knowledgeCapital = PlayerKnowledge.GetItemKnowledge(player, letter.ToUpperInvariant());
                float maxKnowledge = Mathf.Max(knowledgeSmall, knowledgeCapital);
                if(maxKnowledge >= 4f)
                {
                    count++;
                }
            }
            progress.SetVaryingInt(KEY_KNOWN_LETTERS, count);
            // Resetting here is needed so that samples from an earlier run on this instance do not
            // carry over into this one.
            readingLevelInfo = new ReadingLevelInfo();
            readingSpeedInfo = new ReadingSpeedInfo();
            this.lowReadingLevelAlertTrialsProcessed = 0;
        }

        /// <summary>
        /// Returns false only after both samplers are full and more than
        /// LOW_READING_LEVEL_ALERT_NUM_SAMPLES trials have been counted; until then every trial
        /// returns true, including skipped ones.
        /// </summary>
        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            // Stop only when both have been completed
            if(readingLevelInfo.done && readingSpeedInfo.done && lowReadingLevelAlertTrialsProcessed > LOW_READING_LEVEL_ALERT_NUM_SAMPLES)
            {
                return false;
            }
            // Skip trials without a target of at least three characters
            if(trial.target == null || trial.target.Length < 3)
            {
                // Short or missing targets are not counted by either sampler or by the alert
                // counter.
                return true;
            }
            readingLevelInfo.Update(trial);
            readingSpeedInfo.Update(trial);
            // Counts every qualifying trial, whether correct or not, whereas the reading speed
            // sampler counts only correct ones.
            this.lowReadingLevelAlertTrialsProcessed++;
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            ProgressOverview progress = player.progressOverview;
            // Recording VERSION marks this player's stats as current, so
            // UpdatePlayerStatsIfRequired skips reprocessing next time unless forced.
            progress.PlayerStatsVersion = VERSION;
            // Set reading level results
            float readingLevel = readingLevelInfo.ComputeReadingLevel();
            progress.SetVaryingFloat(KEY_READING_LEVEL, readingLevel);
            // Set reading speed results
            float readingSpeed = readingSpeedInfo.ComputeReadingSpeed();
            progress.SetVaryingFloat(KEY_READING_SPEED, readingSpeed);

            // The old alert is always removed first, so a player whose level has improved, or who
            // has fewer than 700 counted trials, ends up with no low reading level alert.
            player.Alerts.RemoveAlert(ALERT_LOW_READING_LEVEL);
            if(this.lowReadingLevelAlertTrialsProcessed >= LOW_READING_LEVEL_ALERT_NUM_SAMPLES)
            {
                PlayerAlertLevel level = PlayerAlertLevel.NoAlert;
                // Example: a reading level of 0.5 gives HighAlert, 0.6 gives MediumAlert, and 0.7
                // stays NoAlert, so no alert is set.
                if(readingLevel < 0.55f)
                {
                    level = PlayerAlertLevel.HighAlert;
                }
                else if(readingLevel < 0.65f)
                {
                    level = PlayerAlertLevel.MediumAlert;
                }
                if(level != PlayerAlertLevel.NoAlert)
                {
                    DetailedAlert alert = new DetailedAlert();
                    alert.AlertLevel = level;
                    // The reading level is stored as a whole-number percentage string, so 0.6
                    // appears as 60 percent in the current culture's format.
                    alert.AdditionalInfo = string.Format("{0:P0}", readingLevel);
                    player.Alerts.SetAlert(ALERT_LOW_READING_LEVEL, alert);
                }
            }
        }

        public override List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player)
        {
            // A stats version of 0 or less means stats were never processed, so no rows are shown.
            if (player.progressOverview.PlayerStatsVersion <= 0)
            {
                return null;
            }
            var rows = new List<PlayerManagerExpandedElement.BasicStatRow>();
            int knownLetters = player.progressOverview.GetVaryingInt(KEY_KNOWN_LETTERS);
            float readingLevel = player.progressOverview.GetVaryingFloat(KEY_READING_LEVEL);
            float readingSpeed = player.progressOverview.GetVaryingFloat(KEY_READING_SPEED);
            // Reading speed is stored as letters per unit of selectable time, and the row shows it
            // multiplied by 60; a stored value of 2.5 shows as 150.
            float readingSpeedPerMinute = (readingSpeed * 60f);
            // The knowledge heading row has a null value and appears only when at least one of the
            // three stored figures is positive.
            if(knownLetters > 0 || readingLevel > 0f || readingSpeedPerMinute > 0)
            {
                rows.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_knowledge"), null));
            }
            if(knownLetters > 0)
            {
                rows.Add(new PlayerManagerExpandedElement.BasicStatRow(
                    Language.Get("playerManager_knowledgeLetters"),
                    string.Format("{0}/{1}", knownLetters, this.letters.Length)));
            }
            GraphData learningGraphData = LetterLearnedGraph.GetGraphDataFromPlayer(player);
            string currentlyLearning = player.progressOverview.GetString("currLetters");
            if(!string.IsNullOrEmpty(currentlyLearning))
            {
                rows.Add(new PlayerManagerExpandedElement.BasicStatRow(
                    Language.Get("playerManager_learningNow"),
                    currentlyLearning));
            }
            // A graph row needs at least two points, and the z range is fixed to 1 through 600 for
            // every graph added here.
            if(learningGraphData != null && learningGraphData.graphPoints.Count >= 2)
            {
                learningGraphData.zMin = 1f;
                learningGraphData.zMax = 600f;
                learningGraphData.yName = Language.Get("playerManager_lettersLearned");
                rows.Add(new PlayerManagerExpandedElement.GraphRow(PREFAB_LETTER_GRAPH, learningGraphData));
            }
            if(readingLevel > 0f)
            {
                rows.Add(new PlayerManagerExpandedElement.BasicStatRow(
                    Language.Get("playerManager_knowledgeReadingLevel"),
                    string.Format(Language.Get("playerManager_knowledgeReadingLevelUnit"), readingLevel)));
                // The reading level graph appears only alongside a positive reading level and
                // reuses the letter graph prefab.
                GraphData readingGraphData = ReadingLevelGraph.GetReadingGraphDataFromPlayer(player);
                if (readingGraphData != null && readingGraphData.graphPoints.Count >= 2)
                {
                    readingGraphData.zMin = 1f;
                    readingGraphData.zMax = 600f;
                    rows.Add(new PlayerManagerExpandedElement.GraphRow(PREFAB_LETTER_GRAPH, readingGraphData));
                }
            }
            if(readingSpeedPerMinute > 0f)
            {
                rows.Add(new PlayerManagerExpandedElement.BasicStatRow(
                    Language.Get("playerManager_knowledgeReadingSpeed"),
                    string.Format(Language.Get("playerManager_readingSpeedUnit"), readingSpeedPerMinute)));
                GraphData readingGraphData = ReadingLevelGraph.GetSpeedGraphDataFromPlayer(player);
                if (readingGraphData != null && readingGraphData.graphPoints.Count >= 2)
                {
                    readingGraphData.zMin = 1f;
                    readingGraphData.zMax = 600f;
                    readingGraphData.yName = Language.Get("playerManager_readingSpeedUnit");
                    rows.Add(new PlayerManagerExpandedElement.GraphRow(PREFAB_LETTER_GRAPH, readingGraphData));
                }
            }
            return rows;
        }

        public override List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player)
        {
            // Returns null rather than an empty list when the player has no alerts.
            if(!player.Alerts.HasAlerts)
            {
                return null;
            }
            var rows = new List<PlayerManagerExpandedElement.AlertRow>();
            var alertsList = player.Alerts.GetAlertsAsList();
            for(int i = 0; i < alertsList.Count; i++)
            {
                Alert alert = alertsList[i].Value;
                // Custom alerts are skipped here; only the two letter mistake alerts handled below
                // can add custom rows, so other custom alerts are not listed.
                if(alert == null || alert.IsCustomAlert)
                {
                    continue;
                }
                // The alert text is built from the localized string whose key is
                // playerManager_alert_ followed by the alert key.
                string text = alert.GetAlertText(Language.Get("playerManager_alert_" + alertsList[i].Key));
                string tooltip = PlayerAlerts.GetAlertTooltip(alertsList[i].Key, alert);
                rows.Add(new PlayerManagerExpandedElement.AlertRow(text, alert, tooltip));
            }
            HandleLetterMistakesAlert(rows, player.Alerts.GetAlert("letterMistakesLower"), "letterMistakesLower");
            HandleLetterMistakesAlert(rows, player.Alerts.GetAlert("letterMistakes"), "letterMistakes");
            // Sorting after the custom rows are added places them in the same severity order as
            // the standard rows.
            SortAlertRows(rows);
            return rows;
        }

        /// <summary>
        /// Adds a custom row only when the alert exists, is marked custom and is a
        /// LetterMistakesAlert; in every other case it adds nothing.
        /// </summary>
        private static void HandleLetterMistakesAlert(List<PlayerManagerExpandedElement.AlertRow> alertRows, Alert customAlert, string alertID)
        {
            if(customAlert != null)
            {
                if(!customAlert.IsCustomAlert)
                {
                    return;
                }
                LetterMistakesAlert letterMistakesAlert = customAlert as LetterMistakesAlert;
                if(letterMistakesAlert != null)
                {
                    string tooltip = PlayerAlerts.GetAlertTooltip(alertID, customAlert);
                    alertRows.Add(new PlayerManagerExpandedElement.CustomAlertRow(letterMistakesAlert, "LetterMistakesAlert", tooltip));
                }
            }
        }

        /// <summary>
        /// Samples the first 50 qualifying trials, correct or not, and reports the share that were
        /// answered correctly.
        /// </summary>
        private struct ReadingLevelInfo
        {
            private const int NUM_SAMPLES = 50;
            private int correctAnswers;
            private int trialsProcessed;
            public bool done;

            internal void Update(ProtoMiniLogTrial trial)
            {
                if(!done)
                {
                    if(trial.answerWasCorrect)
                    {
                        correctAnswers++;
                    }
                    trialsProcessed++;
                    if(trialsProcessed >= NUM_SAMPLES)
                    {
                        this.done = true;
                    }
                }
            }

            internal float ComputeReadingLevel()
            {
                // Always divides by NUM_SAMPLES rather than by the number of trials processed: 40
                // correct out of 50 gives 0.8, while 20 correct after only 25 trials gives 0.4.
                float readingLevel = UnityEngine.Mathf.Clamp01(((float)correctAnswers / (float)NUM_SAMPLES));
                return readingLevel;
            }
        }

        /// <summary>
        /// Samples the first 100 correctly answered qualifying trials, adding up their target
        /// lengths and selectable times.
        /// </summary>
        private struct ReadingSpeedInfo
        {
            private const int NUM_SAMPLES = 100;
            private float totalTime;
            private int totalLetters;
            private int trialsProcessed;
            public bool done;

            internal void Update(ProtoMiniLogTrial trial)
            {
                if(done)
                {
                    return;
                }
                if(!trial.answerWasCorrect)
                {
                    return;
                }
                totalLetters += trial.target.Length;
                float time = trial.trialSelectableTime;
                totalTime += time;
                trialsProcessed++;
                if(trialsProcessed >= NUM_SAMPLES)
                {
                    this.done = true;
                }
            }

            internal float ComputeReadingSpeed()
            {
                // Ten or fewer correct samples yield 0, which GetBasicStatRows treats as having no
                // speed row. Example: 20 trials with 100 letters over 50 time units give 2.
                if(trialsProcessed <= 10)
                {
                    return 0f;
                }
                float readingSpeed = (float)totalLetters / totalTime;
                return readingSpeed;
            }
        }
    }
}
