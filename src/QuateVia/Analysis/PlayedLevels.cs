using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.Analysis {

    /// <summary>
    /// A data object containing the history and the related results about a level which has been played by the player.
    ///
    /// This should contain only the minimum amount of data about the player. For instance, the results for played game
    /// should not be saved as clear text, except for levels which can be locked by the player.
    /// </summary>
    public class PlayedLevel {
        private ProtoPlayedLevel protoData;

        /// <summary>
        /// Constructs a new encapsulated protobuf object to store the played level data with.
        /// </summary>
        /// <param name="name">The complete name of the level as keyed in the node tree.</param>
        public PlayedLevel(string name) {
            protoData = new ProtoPlayedLevel();
            protoData.levelName = name;
        }

        /// <summary>
        /// Constructs a new object to store the played level data with an existing source data.
        /// </summary>
        /// <param name="level">The protobuf object containing all the level history and result data.</param>
        public PlayedLevel(ProtoPlayedLevel level) {
            protoData = level;
        }

        /// <summary>
        /// A read-only protobuf data object about the data that was played.
        /// </summary>
        public ProtoPlayedLevel ProtoData {
            get { return protoData; }
        }

        /// <summary>
        /// Complete name of the level as keyed in the node tree.
        /// </summary>
        public string levelName {
            get { return protoData.levelName; }
        }

        /// <summary>
        /// The total amount of times the level was played. This can include more than one completion round
        /// if the level was re-done several times.
        /// </summary>
        public short timesTried {
            get { return protoData.timesTried; }
            set { protoData.timesTried = value; }
        }

        /// <summary>
        /// The amount of times the level was either passed or skipped. The level is then considered "passed"
        /// """once""" the level has been played enough times to pass it, meaning that this number is
        /// greater than zero.
        /// </summary>
        public short timesPassedOrSkipped {
            get { return protoData.timesPassedOrSkipped; }
            set { protoData.timesPassedOrSkipped = value; }
        }

        /// <summary>
        /// The results of the latest played rounds of this level. The size of this list can decrease during the game,
        /// when the size of this list grows too big.
        /// </summary>
        public List<ProtoPlayedLevelResult> LevelResults {
            get { return protoData.levelResults; }
        }

        /// <summary>
        /// Called when a level has been finished by a player, to store the results for that game.
        /// </summary>
        /// <param name="correct"></param>
        /// <param name="wrong"></param>
        /// <param name="levelTimeStamp"></param>
        public void LevelPlayed(short correct, short wrong, long levelTimeStamp) {
            // The list stays null until the first finished round, so callers of LevelResults and
            // GetLevelResults may get null for a level that exists.
            if (protoData.levelResults == null) {
                // don't create the results by default - levels are more or less passed without playing, and the results
                // increase the size of the level history.
                protoData.levelResults = new List<ProtoPlayedLevelResult>();
            }
            protoData.levelResults.Add(new ProtoPlayedLevelResult(correct, wrong, levelTimeStamp));
        }

        /// <summary>
        /// Get the result with the highest percentage result for a played level.
        /// </summary>
        /// <param name="includeZeroPercentage">If true, include even results with 0 % and no correct answers.  Otherwise, 
        /// just the level results with higher than 0 % answers.</param>
        /// <returns></returns>
        public ProtoPlayedLevelResult GetBestResult(bool includeZeroPercentage = false) {
            ProtoPlayedLevelResult best = null;
            // Starting at -1 lets a 0 % result win when includeZeroPercentage is set; starting at
            // 0 needs a strictly higher percentage. With no results, or only 0 % results by
            // default, null is returned.
            float bestPercent = includeZeroPercentage ? -1 : 0;
            if (protoData.levelResults != null && protoData.levelResults.Count > 0) {
                for (int i = 0; i < protoData.levelResults.Count; i++) {
                    ProtoPlayedLevelResult thisResult = protoData.levelResults[i];
                    float percent = thisResult.Percentage;
                    // Strict comparison keeps the earliest of several equal results.
                    if (percent > bestPercent) {
                        bestPercent = percent;
                        best = thisResult;
                    }
                }
            }
            return best;
        }
    }

    /// <summary>
    /// The state of stars in a level.
    /// </summary>
    public struct LevelStars {

        /// <summary>
        /// The amount of stars earned.
        /// </summary>
        public int stars;

        /// <summary>
        /// How many stars were available.
        /// </summary>
        public int maxStars;

        /// <summary>
        /// If true, the player has all stars available on this level.
        /// </summary>
        public bool HasAllStars {
            get {
                // Checking maxStars > 0 keeps a level with no stars available from counting as
                // fully starred.
                return maxStars > 0 && stars >= maxStars;
            }
        }
    }

    /// <summary>
    /// A data object containing all played levels by a player.
    ///
    /// This should contain only the minimum amount of data about the player. For instance, the results for played game
    /// should not be saved as clear text, except for levels which can be locked by the player.
    /// </summary>
    public class PlayedLevels {
        private long playerID;
        private Dictionary<string, PlayedLevel> levels = new Dictionary<string, PlayedLevel>();

        public PlayedLevels() { }

        public PlayedLevels(long id) {
            this.playerID = id;
        }

        public long PlayerID {
            get {
                return playerID;
            }
            set {
                this.playerID = value;
            }
        }

        public event DefaultDelegate changedListener;

        /// <summary>
        /// Creates and stores an entry on first access, so any lookup through this method adds the
        /// name to the saved history.
        /// </summary>
        private PlayedLevel GetPlayedLevel(string name) {
            if (!levels.ContainsKey(name)) {
                levels[name] = new PlayedLevel(name);
            }
            return levels[name];
        }

        /// <summary>
        /// Called when a level has been played and finished (one or more times).
        /// </summary>
        /// <param name="name">The complete path of the player played.</param>
        /// <param name="timesfinished">How many times the level was finished.</param>
        /// <param name="timespassed">How many times the level was passed.</param>
        public void AddTimes(string name, int timesfinished, int timespassed) {
            // The listener is raised after every call, including calls that AddTimesInternal
            // rejected with a warning.
            AddTimesInternal(name, timesfinished, timespassed);
            if (this.changedListener != null) {
                this.changedListener();
            }
        }

        private void AddTimesInternal(string name, int timesfinished, int timespassed) {
            if (string.IsNullOrEmpty(name)) {
                // Rejected input leaves the dictionary untouched, so no empty entry is created for
                // a blank name.
                Debug.LogWarning("Empty name");
                return;
            }
            // A call only returns early when both counts are zero or negative, so a negative count
            // can still be applied as long as the other one is positive.
            if (timesfinished <= 0 && timespassed <= 0) {
                Debug.LogWarning("Nothing to add");
                return;
            }
            PlayedLevel level = GetPlayedLevel(name);
            // Both counters are stored as short, so the sums are cast back down after adding.
            level.timesTried = (short)(level.timesTried + timesfinished);
            level.timesPassedOrSkipped = (short)(level.timesPassedOrSkipped + timespassed);
            Debug.Log("Level " + name + " finished, passed " + level.timesPassedOrSkipped + " / " + level.timesTried + " times");
        }

        /// <summary>
        /// The total amount of times all the levels have ever been played, skipping levels whose name contains the filter.
        /// </summary>
        /// <returns></returns>
        public virtual int GetTimesTriedAllLevels(string nameFilter = null) {
            int count = 0;
            if (nameFilter != null) {
                // simple filter, compare the names in lower case
                nameFilter = nameFilter.ToLowerInvariant();
            }
            foreach (PlayedLevel level in levels.Values) {
                // The filter is a case-insensitive substring match. Levels with an empty name are
                // always counted.
                if (nameFilter != null && !string.IsNullOrEmpty(level.levelName) && level.levelName.ToLowerInvariant().Contains(nameFilter)) {
                    continue;
                }
                count += level.timesTried;
            }
            return count;
        }

        /// <summary>
        /// The total amount of times the given level has ever been played.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual int GetTimesTried(string name) {
            // Read-only lookups do not create entries, unlike GetPlayedLevel.
            if (levels.ContainsKey(name)) {
                return levels[name].timesTried;
            }
            return 0;
        }

        /// <summary>
        /// The total amount all levels have been ever passed.
        /// </summary>
        /// <returns></returns>
        public virtual int GetTimesPassed() {
            int count = 0;
            foreach (PlayedLevel level in levels.Values) {
                count += level.timesPassedOrSkipped;
            }
            return count;
        }

        /// <summary>
        /// The total amount the level passed, or 0 if the level name is invalid / hasn't been played.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual int GetTimesPassed(string name) {
            if (levels.ContainsKey(name)) {
                return levels[name].timesPassedOrSkipped;
            }
            return 0;
        }

        /// <summary>
        /// The amount of times the given level has been passed.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public int GetTimesPassed(GameLevel level) {
            if (level == null || string.IsNullOrEmpty(level.FullName)) {
                return 0;
            }
            // NeverPass levels report zero passes here even when passes were recorded, matching
            // IsPassed.
            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass) {
                return 0;
            }
            return GetTimesPassed(level.FullName);
        }

        /// <summary>
        /// Called when the player has finished a level.
        /// 
        /// Note: Not to be confused with "played", i.e. tried but maybe not done.
        /// </summary>
        /// <param name="levelName"></param>
        /// <param name="correctAnswersInLevel"></param>
        /// <param name="wrongAnswersInLevel"></param>
        /// <param name="levelTimeStamp"></param>
        public void LevelPlayed(string levelName, short correctAnswersInLevel, short wrongAnswersInLevel,
                                long levelTimeStamp) {
            ErrorLog.LogWithoutConsole($"Level {levelName}, result {correctAnswersInLevel} / {correctAnswersInLevel + wrongAnswersInLevel}, timestamp {levelTimeStamp}");
            // Goes through GetPlayedLevel, so finishing a level that was never added through
            // AddTimes creates its entry, with zero tries and passes.
            GetPlayedLevel(levelName).LevelPlayed(correctAnswersInLevel, wrongAnswersInLevel, levelTimeStamp);
        }

        /// <summary>
        /// True if the object doesn't contain any played level data.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty() {
            return levels == null || levels.Count <= 0;
        }

        /// <summary>
        /// If true, the given level has been passed.
        /// </summary>
        /// <param name="levelName"></param>
        /// <returns></returns>
        public bool IsPassed(string levelName) {
            // Null or empty names count as not passed, without a dictionary lookup.
            if (string.IsNullOrEmpty(levelName)) {
                return false;
            }

            return GetTimesPassed(levelName) > 0;
        }

        /// <summary>
        /// If true, the given stream is fully passed.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool IsStreamPassed(GameLevelStream stream) {
            // An empty stream counts as passed.
            for (int i = 0; i < stream.streamLevels.Count; i++) {
                GameLevel level = stream.streamLevels[i];
                if (!IsPassed(level)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// If true, the given level has been passed.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public bool IsPassed(GameLevel level) {
            if (level == null || level.settings == null || string.IsNullOrEmpty(level.FullName)) {
                return false;
            }

            // NeverPass is checked first, so such a level reports not passed however many passes
            // were recorded.
            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass) {
                // NEVER PASS levels are never passed
                return false;
            }

            // An Always level counts as passed once it has been tried, even if
            // timesPassedOrSkipped is still zero.
            if ((level.settings.passSettings.levelPassType == LevelPassType.Always) && GetTimesTried(level.FullName) > 0) {
                // ALWAYS PASS, and has been tried
                return true;
            }

            return GetTimesPassed(level.FullName) > 0;
        }

        public Player GetPlayer() {
            // The player is resolved from the current user by the stored ID each time.
            return user.UserHandler.Instance.CurrentUser.GetPlayer(this.playerID);
        }

        /// <summary>
        /// Get all the results of a played level, or null if the level's results are missing.
        /// </summary>
        /// <param name="levelName"></param>
        /// <returns></returns>
        public List<ProtoPlayedLevelResult> GetLevelResults(string levelName) {
            if (levels.ContainsKey(levelName)) {
                return levels[levelName].LevelResults;
            }
            return null;
        }

        /// <summary>
        /// Get the result with the highest percentage result for a played level.
        /// </summary>
        /// <param name="levelName"></param>
        /// <param name="includeZeroPercentage">If true, include even results with 0 % and no correct answers.  Otherwise, 
        /// just the level results with higher than 0 % answers.</param>
        /// <returns></returns>
        public ProtoPlayedLevelResult GetBestResult(string levelName, bool includeZeroPercentage = false) {
            if (levels.ContainsKey(levelName)) {
                return levels[levelName].GetBestResult(includeZeroPercentage);
            }
            return null;
        }

        /// <summary>
        /// Serializagable proto object in-memory encapsulation of this.
        /// </summary>
        /// <returns></returns>
        public ProtoPlayedLevels Serialize() {
            ProtoPlayedLevels protoPlayedLevels = new ProtoPlayedLevels();
            // store played levels
            protoPlayedLevels.levels = new Dictionary<string, ProtoPlayedLevel>();
            foreach (var value in levels.Values) {
                // The stored proto objects are placed in the result directly, so changes to a
                // PlayedLevel after serializing also show in the returned object.
                protoPlayedLevels.levels[value.levelName] = value.ProtoData;
            }

            return protoPlayedLevels;
        }

        public void Deserialize(ProtoPlayedLevels protoData) {
            if (levels == null) {
                // init levels if it was deleted
                levels = new Dictionary<string, PlayedLevel>();
            }

            // store played levels from the protobuf, replacing existing ones
            if (protoData != null && protoData.levels != null) {
                foreach (var value in protoData.levels.Values) {
                    // Entries from the protobuf replace those with the same name. Levels already
                    // held but absent from the protobuf are kept.
                    levels[value.levelName] = new PlayedLevel(value);
                }
            }
        }

        /// <summary>
        /// Processes all the levels to find out which level would be the next "unplayed" one.
        /// </summary>
        /// <param name="stream">Ordered list of levels.</param>
        public int NextLevelIndex(GameLevelStream stream) {
            // Returns the first level in stream order that is not passed, even if later levels are
            // passed.
            for (int i = 0; i < stream.streamLevels.Count; i++) {
                GameLevel level = stream.streamLevels[i];
                if (!IsPassed(level)) {
                    return i;
                }
            }
            // everything has been passed: return the index after the last level
            return stream.streamLevels.Count;
        }

        public LevelStars GetLevelStars(GameLevel level, ProtoPlayedLevelResult bestResult = null) {
            bool passed = IsPassed(level);
            return GetLevelStars(level, passed, bestResult);
        }

        public LevelStars GetLevelStars(GameLevel level, bool passed, ProtoPlayedLevelResult bestResult = null) {
            LevelStars state = new LevelStars();

            if (level.settings.analysisSettings.levelIntention == LevelIntention.LEVEL) {
                // games have all the three stars
                state.maxStars = 3;
            } else if (level.settings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL) {
                // assessment levels only have 1 star - reward it always when finishing the whole test
                state.maxStars = 1;
            }
            // AfterTries and NeverPass levels get one star even when not passed. For intentions
            // other than game or assessment, maxStars stays 0, so stars can be 1 while HasAllStars
            // is still false.
            if (passed || level.settings.passSettings.levelPassType == LevelPassType.AfterTries ||
                level.settings.passSettings.levelPassType == LevelPassType.NeverPass) {
                // by default, the passing levels always achieve 1 star, if the level counts as "passed" -
                // for instance it is set to always pass, or the player has finished it.
                // This is because only the special tasks (and other non-completing content) can have 0 stars
                state.stars = 1;

                if (state.maxStars == 3) {
                    // try to give some more stars depending on the results
                    if (bestResult == null) {
                        // Looks the result up by name only when the caller passed none.
                        // Zero-percentage rounds are left out, so a level whose rounds all had no
                        // correct answers keeps a single star.
                        bestResult = GetBestResult(level.FullName);
                    }
                    if (bestResult != null && bestResult.correct > 0) {
                        // React to the answers
                        if (bestResult.wrong <= 0) {
                            // golden star for completing a level without mistakes
                            state.stars = 3;
                        } else {
                            // silver star for completing a level quite without mistakes
                            int wholeLevelCount = bestResult.correct + bestResult.wrong;
                            // The threshold is 85 % of the round's answers, rounded. Example: 20
                            // answers give 17, so 17 correct with 3 wrong earns two stars, while
                            // 16 correct does not.
                            int twoStarMinCorrect = Mathf.RoundToInt((float)wholeLevelCount * 0.85f);
                            // The rounded threshold only reaches the whole count for rounds of 1
                            // to 3 answers, e.g. 3 * 0.85 = 2.55 rounds to 3. In that case one
                            // mistake is allowed instead.
                            if (twoStarMinCorrect >= wholeLevelCount) {
                                // For short levels, allow at max 1 mistake
                                if (bestResult.wrong <= 1) {
                                    state.stars = 2;
                                }
                            } else {
                                // Example: 5 answers give round(4.25) = 4, so at most one wrong
                                // answer earns two stars.
                                if (bestResult.correct >= twoStarMinCorrect) {
                                    state.stars = 2;
                                }
                            }
                        }
                    }
                }
            }
            return state;
        }

        public float GetPassedPercentage(GameLevels levels) {
            List<GameLevel> list = new List<GameLevel>();
            levels.GetLevelList(list);
            int count = 0;
            int passed = 0;
            for (int i = 0; i < list.Count; i++) {
                GameLevel level = list[i];
                // Levels without settings or marked inactive are left out of both the count and
                // the passed total.
                if (level.settings == null || level.settings.inactive) {
                    // don't count inactive levels
                    continue;
                }
                count++;
                if (IsPassed(level)) {
                    passed++;
                }
            }
            // The result is the ratio from 0 to 1, not a percentage. Example: 3 passed out of 4
            // active levels gives 0.75.
            return ((float)passed) / ((float)count);
        }
    }
}
