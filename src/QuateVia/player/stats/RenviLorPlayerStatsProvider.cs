using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player.alerts;
using QuateVia.Protobuf.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Localization;

namespace QuateVia.player.stats {

    /// <summary>
    /// A more LearnApp specific implementation that adds information like how many levels have been played, what are the most common item patterns that cause mistakes
    /// and some separate tracking for WordForming game specific mistakes, since they require different data, i.e. letter focus.
    /// 
    /// Currently "right/wrong count in a row" mistake filtering is set to affect all the collectors, so WordForming might filter more aggressively than base game.
    /// </summary>
	public class RenviLorPlayerStatsProvider : DefaultPlayerStatsProvider {

        public const string KEY_LEVELS_PROGRESS = "levelsProgress";
        public const string KEY_LEVELS_PLAYED = "levelsPlayed";
        public const string KEY_WORDFORMING_MISTAKES = "wordFormMistakes";
        public const string kEY_OTHER_MISTAKES = "otherMistakes";
        private const int NUM_TRIALS_WORDFORMING = 50;
        private const int NUM_TRIALS = 100;
        private const string PREFAB_ITEM_MISTAKE = "ItemMistakeRow";

        private const int VERSION = 4;

        private int totalTrials = 0;
        private int correctTrials = 0;

        private bool collectItemMistakes = false;
        private bool includeAssessments = false;
        private MistakeCollector wordFormingMistakes;
        private MistakeCollector otherMistakes;
        private IngameModule currentLevelModule;
        private const int MISTAKE_BIN_VERSION = 1;
        static StringBuilder buf = new StringBuilder();

        /// <summary>
        /// Create a new LearnApp specific enhanced stats provider. Outside of constructor, however, all access to this object outside the stats module should happen
        /// through the PlayerStatsProviderBase interface.
        /// </summary>
        /// <param name="collectItemMistakes">Enables more intensive logged trial/target/answer parsing for words/letters that are likely to cause issues. Useful for learning diagnostics.</param>
        /// <param name="includeAssessments">Enables parsing also assessment levels instead of just specially marked exercise levels.</param>
        public RenviLorPlayerStatsProvider(bool collectItemMistakes = false, bool includeAssessments = false) {
            this.collectItemMistakes = collectItemMistakes;
            this.includeAssessments = includeAssessments;
        }

        protected override int CurrentStatsVersion {
            get {
                return VERSION;
            }
        }

        public override void OnPlayerDataProcessBegin(Player player) {
            totalTrials = 0;
            correctTrials = 0;

            if (player.Alerts != null) {
                player.Alerts.Clear();
            }

            ProgressOverview progress = player.progressOverview;

            // Collectors are created anew on each run so no counts carry over from the last
            // processing pass.
            if (collectItemMistakes) {

                wordFormingMistakes = new MistakeCollector(NUM_TRIALS_WORDFORMING);
                otherMistakes = new MistakeCollector(NUM_TRIALS);
            }

        }

        /// <summary>
        /// Check what kind of data we can expect to encounter. If everything already is covered, we can just stop process here immediately.
        /// </summary>
        /// <param name="player"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log) {
            if (collectItemMistakes) {

                // nothing to collect if no target/answer specific data can be expected in this log
                GameLevel level = GameLevels.Instance.GetLevel(log.levelName);
                if (level != null) {
                    if (level.analysisSettings.levelIntention == LevelIntention.LEVEL || 
                        (level.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL && includeAssessments)) {
                        // Only exercise levels, and assessment levels when enabled, keep their
                        // real module; every other level maps to JoinDemo so its trials add no
                        // mistakes.
                        currentLevelModule = level.moduleSettings.gameModule;
                    } else {
                        // handle any other kind of level the same
                        currentLevelModule = IngameModule.JoinDemo;
                    }
                } else {
                    // same as the above, ignore trials
                    currentLevelModule = IngameModule.JoinDemo;
                }

                // Returning false once both collectors are full lets the caller skip this log's
                // trials; totals are still counted for every log processed before that.
                bool allDone = wordFormingMistakes.done && otherMistakes.done;

                return !allDone;
            } else
                return false;
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log) {

            if (trial.answerWasCorrect) {
                correctTrials++;
            }
            totalTrials++;

            if (collectItemMistakes) {

                // This check applies only to mistake collection; totalTrials and correctTrials
                // above are counted for every trial passed in.
                bool allDone = wordFormingMistakes.done && otherMistakes.done;

                if (!allDone) {

                    switch (currentLevelModule) {

                    case IngameModule.BaseWritingGame:
                    case IngameModule.WordFormingGame:
                        wordFormingMistakes.Update(trial, isWordForming: true);
                        break;

                    case IngameModule.SectionPicking:
                    case IngameModule.SegmentationTask:
                    case IngameModule.SentenceForming:
                        break;

                    case IngameModule.JoinDemo:
                        // don't collect for demo, it's always correct data
                        break;

                    default:
                        otherMistakes.Update(trial, isWordForming: false);
                        break;
                    }

                }
            }

            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player) {
            ProgressOverview progress = player.progressOverview;
            progress.PlayerStatsVersion = VERSION;

            progress.SetVaryingInt("totalTrials", totalTrials);
            progress.SetVaryingInt("correctTrials", correctTrials);

            // this is possible to happen if player progress is being loaded without proper initialization
            if (player.playedLevels == null) {
                Debug.Log("Loading local player progress to access played levels");
                player.LoadLocalPlayerProgress();
            }

            progress.SetVaryingInt(KEY_LEVELS_PLAYED, player.playedLevels.GetTimesTriedAllLevels());
            progress.SetVaryingFloat(KEY_LEVELS_PROGRESS, player.playedLevels.GetPassedPercentage(GameLevels.Instance));

            if (collectItemMistakes) {
                HandleItemMistakes(KEY_WORDFORMING_MISTAKES, wordFormingMistakes, progress);
                HandleItemMistakes(kEY_OTHER_MISTAKES, otherMistakes, progress);
            }

        }

        private void HandleItemMistakes(string key, MistakeCollector collector, ProgressOverview progress) {

            // The predicate returns true for items to drop: no wrong answers, fewer than 3
            // attempts, under 20% wrong, or a recorded success streak. Example: 2 correct and 1
            // wrong is 33% wrong and is kept unless the streak flag is true.
            List<ItemInfo> mistakesList = collector.GetFilteredItemsList(item => item.wrongCount == 0 || item.correctCount + item.wrongCount < 3 || item.WrongPercentage < 0.2f || item.wasSuccessfulInRow == true);
            if (mistakesList != null) {
                // Iterates backwards so RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = mistakesList.Count - 1; i >= 0; i--) {
                    // this can happen if filtering resulted all items being removed
                    if (mistakesList[i].mistakes == null)
                        mistakesList.RemoveAt(i);
                }

            }
            if (mistakesList == null || mistakesList.Count < 1) {
                // Storing null clears any list left from an earlier run, so the overview does not
                // show stale mistakes.
                progress.SetVaryingData(key, null);
                return;
            }

            // Lowest correct share comes first; near-equal shares (within 0.0001) are ordered by
            // more wrong answers first. Example: 1/4 and 2/8 both give 0.25, so the item with 6
            // wrong comes before the one with 3.
            mistakesList.Sort((a, b) => {
                float wrpA = a.CorrectPercentage;
                float wrpB = b.CorrectPercentage;
                if (Mathf.Abs(wrpA - wrpB) < 0.0001f) {
                    return b.wrongCount - a.wrongCount;
                } else {
                    return wrpA.CompareTo(wrpB);
                }
            });

            // only save up to X items, the rest are likely not interesting
            while (mistakesList.Count > 10) { mistakesList.RemoveAt(mistakesList.Count - 1); }

            // Serialize writes only mistakesSorted, so each item must be sorted here or its
            // mistake pairs are saved as empty.
            foreach (ItemInfo info in mistakesList) {
                info.SortMistakes();
            }

            byte[] serialized = SerializeMistakes(mistakesList);
            progress.SetVaryingData(key, serialized);
        }

        public override List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player) {
            // current version data and the previous versions (but still litekely to be valid for at least another version) are displayed
            if (player.progressOverview.PlayerStatsVersion <= 0) {
                return null;
            }

            var stats = new List<PlayerManagerExpandedElement.BasicStatRow>();
            stats.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_progress"), null, null));

            stats.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_totalCorrect"), String.Format("{0:0.0}%", player.progressOverview.totalCorrectPercentage * 100f), null));
            stats.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_levelsPlayed"), player.progressOverview.GetVaryingInt(KEY_LEVELS_PLAYED).ToString(), null));

            // if we have mistake data, add those as statrow structures
            if (collectItemMistakes) {

                AddItemMistakeRows(player, kEY_OTHER_MISTAKES, Language.Get("playerManager_commonMistakesTitle"), Language.Get("playerManager_commonMistakesTooltip"), ref stats);
                AddItemMistakeRows(player, KEY_WORDFORMING_MISTAKES, Language.Get("playerManager_commonMistakesWordFormingTitle"), Language.Get("playerManager_commonMistakesWordFormingTooltip"), ref stats);

            }

            return stats;
        }

        private static void AddItemMistakeRows(Player player, string key, string header, string tooltip, ref List<PlayerManagerExpandedElement.BasicStatRow> stats) {
            byte[] mistakes = player.progressOverview.GetVaryingData(key);

            if (mistakes != null && mistakes.Length > 0) {
                List<ItemInfo> deserializedMistakeList = DeserializeMistakes(mistakes);

                if (deserializedMistakeList != null) {
                    stats.Add(new PlayerManagerExpandedElement.BasicStatRow(header, null, tooltip));
                    foreach (ItemInfo info in deserializedMistakeList) {
                        var customRow = new PlayerManagerExpandedElement.CustomStatRow(PREFAB_ITEM_MISTAKE);
                        customRow.AddCustomParam("item", info);
                        stats.Add(customRow);
                    }
                }
            }
        }

        public override List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player) {
            // Alerts is dereferenced without a null check here, unlike in
            // OnPlayerDataProcessBegin.
            if (!player.Alerts.HasAlerts)
                return null;

            var rows = new List<PlayerManagerExpandedElement.AlertRow>();

            // add our own custom possible alerts here in addition to game generics
            List<KeyValuePair<string, Alert>> activeAlerts = player.Alerts.GetAlertsAsList();
            for (int i = 0; i < activeAlerts.Count; i++) {
                Alert alert = activeAlerts[i].Value;

                // we don't want to show any unserialized custom alerts, as their textual content or what they mean is not included
                if (alert == null || alert.IsCustomAlert) {
                    continue;
                }

                string alertMessage = alert.GetAlertText(Language.Get("playerManager_alert_" + activeAlerts[i].Key));
                string alertTooltip = PlayerAlerts.GetAlertTooltip(activeAlerts[i].Key, alert);

                rows.Add(new PlayerManagerExpandedElement.AlertRow(alertMessage, alert, alertTooltip));
            }

            SortAlertRows(rows);
            return rows;
        }

        public override bool SupportsPlayerMainProgress() {
            return true;
        }

        public override float GetPlayerMainProgress(Player player) {
            return player.progressOverview.GetVaryingFloat(KEY_LEVELS_PROGRESS, 0);
        }

        public override string GetPlayerMainProgressText(Player player) {
            float progress = player.progressOverview.GetVaryingFloat(KEY_LEVELS_PROGRESS, 0);
            return string.Format("{0} {1:0.0}%", Language.Get("playerManager_levelProgress"), progress * 100f);
        }

        static byte[] SerializeMistakes(List<ItemInfo> mistakes) {
            using (var m = new MemoryStream()) {
                using (var writer = new BinaryWriter(m)) {
                    writer.Write((byte)MISTAKE_BIN_VERSION);
                    // The count is stored as one byte, so a list is written with at most 255
                    // items; HandleItemMistakes trims to 10 before this.
                    writer.Write((byte)mistakes.Count);

                    if (mistakes.Count > 0) {

                        for (int i = 0; i < mistakes.Count; i++) {
                            mistakes[i].Serialize(writer);
                        }

                    }
                }
                return m.ToArray();
            }
        }

        static List<ItemInfo> DeserializeMistakes(byte[] data) {
            List<ItemInfo> list = new List<ItemInfo>();
            using (var m = new MemoryStream(data)) {
                using (var reader = new BinaryReader(m)) {
                    // The version byte is read and passed on, and every item is read with the same
                    // field layout.
                    int version = reader.ReadByte();
                    int itemCount = reader.ReadByte();

                    for (int i = 0; i < itemCount; i++) {
                        ItemInfo info = new ItemInfo();
                        info.Deserialize(reader, version);
                        list.Add(info);
                    }
                }
            }
            return list;
        }

        internal class ItemInfo {

            public string target;
            public int correctCount = 0;
            public int wrongCount = 0;
            public bool? wasSuccessfulInRow;
            public Dictionary<string, int> mistakes;
            public List<Tuple<string, int>> mistakesSorted;

            public ItemInfo() {
            }

            public float CorrectPercentage {
                get {
                    // Returns 0 with no attempts, so WrongPercentage is then 1.
                    int total = wrongCount + correctCount;
                    if (total > 0) {
                        return (float)correctCount / (float)total;
                    } else {
                        return 0;
                    }
                }
            }

            public float WrongPercentage {
                get {
                    return 1f - CorrectPercentage;
                }
            }

            public override string ToString() {
                // Uses the shared static buffer, so ToString is not safe to call from more than
                // one thread at once.
                buf.Length = 0;
                if (mistakes != null) {
                    foreach (KeyValuePair<string, int> kvp in mistakes) {
                        buf.Append(kvp.Key);
                        buf.Append('=');
                        buf.Append(kvp.Value);
                        buf.Append(',');
                    }
                }

                // With no attempts the percentage divides zero by zero and shows NaN rather than
                // throwing.
                return string.Format("[{0}, correct:{1}/{2} ({4:0}%), mistakes: {3} ]", target, correctCount, correctCount + wrongCount, buf.ToString(), (float)correctCount / (float)(correctCount + wrongCount) * (float)100);
            }

            /// <summary>
            /// Note: potentially slow. should use together with shallow copying to transform a list of ItemInfo objects into sorted lists, passed into class
            /// that doesn't need to be version specific and only needs the list data.
            /// 
            /// Sorting is applied on secondary level, first the most incorrect/common mistakes are displayed, and then as secondary sorting, the item
            /// that was most often chosen as a mistake b this pattern is displayed.
            /// </summary>
            internal void SortMistakes() {
                if (mistakes == null) {
                    mistakesSorted = null;
                } else {
                    mistakesSorted = new List<Tuple<string, int>>(mistakes.Count);

                    int mistakeCheckSum = 0;
                    foreach (KeyValuePair<string, int> mistake in mistakes) {
                        mistakesSorted.Add(new Tuple<string, int>(mistake.Key, mistake.Value));
                        mistakeCheckSum += mistake.Value;
                    }

                    // Each distinct wrong part adds one to its own count, so one wrong answer with
                    // several parts can push the sum above wrongCount.
                    if (mistakeCheckSum != wrongCount) {
                        Debug.LogWarning("Mistake count " + mistakeCheckSum + " doesn't match wrong answers " + wrongCount + "?");
                    }

                    // sort it by both mistake count and item name so that the list is alphabetically sorted
                    mistakesSorted.Sort((a, b) => { 
                        // Higher counts come first; ties are ordered by the key through
                        // string.CompareTo.
                        if (a.Second == b.Second) {
                            return a.First.CompareTo(b.First);
                        }
                        return b.Second - a.Second; 
                    });
                }

            }

            internal void Serialize(BinaryWriter writer) {
                // Field order here must match Deserialize exactly: target, correct, wrong, pair
                // count, then key/count pairs.
                writer.Write(target);
                // Counts are written as ushort, so values above 65535 wrap; the reader gets them
                // back with ReadUInt16 in the same order.
                writer.Write((ushort)correctCount);
                writer.Write((ushort)wrongCount);

                if (mistakesSorted != null) {

                    writer.Write((ushort)mistakesSorted.Count);

                    if (mistakesSorted.Count > 0) {
                        foreach (Tuple<string, int> info in mistakesSorted) {
                            writer.Write(info.First);
                            writer.Write((ushort)info.Second);
                        }
                    }
                } else {
                    // A null sorted list is written as zero pairs, so the reader always finds a
                    // pair count; Deserialize gives back an empty list, not null.
                    writer.Write((ushort)0);
                }

                // skip saving successful in row flag, this data is no longer actively used
            }

            internal void Deserialize(BinaryReader reader, int version) {

                this.target = reader.ReadString();
                this.correctCount = reader.ReadUInt16();
                this.wrongCount = reader.ReadUInt16();
                // Only mistakesSorted is restored; mistakes stays null and wasSuccessfulInRow is
                // left unset, because Serialize does not write them.
                this.mistakes = null;
                this.mistakesSorted = new List<Tuple<string, int>>();

                int miscategoUnique = reader.ReadUInt16();
                for (int m = 0; m < miscategoUnique; m++) {
                    string key = reader.ReadString();
                    int value = reader.ReadUInt16();

                    mistakesSorted.Add(new Tuple<string, int>(key, value));
                }
            }
        }

        private class MistakeCollector {

            public Dictionary<string, ItemInfo> items;
            public int trialsProcessed = 0;
            public bool done = false;

            private static readonly string[] SEPARATOR = { GameLevel.AnswerParts.AlternativeAnswersSeparator };
            private const int SUCCESS_COUNT_IN_ROW = 5;  // if there's only X consecutive successes, count considered successful streak
            private int numTrials;

            public MistakeCollector(int numTrials) {
                this.numTrials = numTrials;
            }

            internal void Update(ProtoMiniLogTrial trial, bool isWordForming) {
                // done is set only by wrong answers, so the limit counts wrong trials, not all
                // trials.
                if (done || trial == null || trial.answer == null)
                    return;

                if (items == null)
                    items = new Dictionary<string, ItemInfo>();

                string lowerCaseTarget = trial.target.ToLowerInvariant();
                // sanity check in case targets have alternative versions, skip actually celebrating successes since tracking what is actually correct becomes
                // too much of a mess...we'll just associate the targets with the mistakes in question
                if (lowerCaseTarget.Contains(SEPARATOR[0])) {
                    string[] alternatives = lowerCaseTarget.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string part in alternatives) {
                        if (!alternatives[0].Equals(part))
                            return;
                    }

                    // use just the first candidate to avoid too much numbers resulting from trackables that can appear multiple (orthographies?)
                    lowerCaseTarget = alternatives[0];
                }

                ItemInfo info           = null;
                this.items.TryGetValue(lowerCaseTarget, out info);

                if (info == null) {
                    info = new ItemInfo();
                    info.target = lowerCaseTarget;
                    items[lowerCaseTarget] = info;
                }

                if (trial.answerWasCorrect) {
                    info.correctCount++;
                    // The streak flag is set true only by a first answer that is correct; later
                    // correct answers never set it back to true.
                    if (info.wasSuccessfulInRow == null) {
                        info.wasSuccessfulInRow = true;
                    }

                } else {
                    info.wrongCount++;
                    // A wrong answer clears the streak only while the item has fewer than 5
                    // correct answers, so an item with 5 or more keeps its flag.
                    if (info.correctCount < SUCCESS_COUNT_IN_ROW) {
                        info.wasSuccessfulInRow = false;
                    }

                    string lowerCaseAnswer = trial.answer.ToLowerInvariant();
                    if (isWordForming) {

                        // WordForming answers always contain list of possible words separated by |. This means if case "target" is ka, answer could be "ina|kana|yam|ap", for example.
                        lowerCaseAnswer = lowerCaseAnswer.Replace(GameLevel.AnswerParts.AlternativeAnswersSeparator, string.Empty);
                    }

                    string[] answerParts  = lowerCaseAnswer.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);

                    // uniqueParts is a reused field, so it must be cleared for each trial; the set
                    // counts a part repeated in one answer only once.
                    uniqueParts.Clear();

                    for (int i = 0; i < answerParts.Length; i++) {
                        uniqueParts.Add(answerParts[i]);
                    }

                    foreach (string part in uniqueParts) {
                        // Parts equal to the target are not counted as mistakes.
                        if (part.Equals(lowerCaseTarget)) {
                            continue;
                        }

                        int mistakeCount = 0;
                        if (info.mistakes == null) {
                            info.mistakes = new Dictionary<string, int>();
                        } else {
                            info.mistakes.TryGetValue(part, out mistakeCount);
                        }

                        // TryGetValue leaves mistakeCount at 0 for a new key, so the first entry
                        // stores 1.
                        info.mistakes[part] = mistakeCount+1;
                    }

                    // when the trial count has been reached, this log parser shouldn't pass full log data to us anymore, even if it has other types of unrelated trials
                    trialsProcessed++;
                    if (trialsProcessed >= numTrials) {
                        done = true;                        
                    }

                }
            }

            internal List<ItemInfo> GetFilteredItemsList(Predicate<ItemInfo> filterRule) {
                List<ItemInfo> mistakesList = null;
                if (items != null && items.Count > 0) {
                    mistakesList = new List<ItemInfo>(items.Count);

                    foreach (KeyValuePair<string, ItemInfo> item in items) {
                        ItemInfo info = item.Value;
                        if (filterRule(info)) {
                            continue;
                        }

                        mistakesList.Add(info);
                    }
                }

                return mistakesList;
            }

            private HashSet<string> uniqueParts = new HashSet<string>();
        }
    }
}
