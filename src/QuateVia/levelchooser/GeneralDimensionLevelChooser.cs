/*
 * Picks the next levels for the current player by combining configured streams, periodic
 * assessment repeats and per-player progress. FindNextPlayLevels first checks whether enough tries
 * have passed since the last assessment and, if so, queues the assessment stream and returns the
 * first queued level. Otherwise it takes the first unpassed level of the pre-assessment stream, or
 * random levels from the configured level stream. When no level stream is configured, or those
 * steps give nothing, GetNextPlayLevel scans all levels for the first active, allowed, unpassed
 * one; IsLevelAllowed applies the player's disallow prefixes and dimension limits. Generic-module
 * levels are expanded or handed to the supplied module chooser before return.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.Protobuf.Analysis;
using QuateVia.stringutils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Level chooser that utilizes dimensions to choose content and level
    /// </summary>
    public class GeneralDimensionLevelChooser : LevelChooser
    {
        public GeneralDimensionLevelChooser() : base() { }

        /// <summary>
        /// When set, the first level of this stream that the player has not passed is offered
        /// before any random levels. When null or empty, that step is skipped.
        /// </summary>
        public string preAssessmentStreamName { get; set; }
        
        /// <summary>
        /// Finds what level the player should play next from all levels
        /// </summary>
        /// <returns>Level to play</returns>
        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            if (restrictToLevels != null)
            {
                throw new NotImplementedException("restrictToLevels not implemented");
            }
            var playLevels = new List<GameLevel>();
            // Everything in this block runs only when a level stream is configured; otherwise
            // control drops straight to the GetNextPlayLevel fallback.
            if (!string.IsNullOrEmpty(QuateVia.game.GameSettings.levelSelection.levelStreamName)) /*If not intervention use random levels*/
            {
                if (!string.IsNullOrEmpty(QuateVia.game.GameSettings.levelSelection.assessmentStreamName) &&
                    QuateVia.game.GameSettings.levelSelection.repeatAssessmentAfterLevels > 0) /*If assessment is possible*/
                {
                    /* Check if it's time for assessment*/
                    int timesTriedLastAssessment = player.PlayerHandler.CurrentPlayer.progress.GetSetting(player.ProgressID.lastAssessment, 0);
                    int timesTriedAllPlayableLevels = player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels();
                    // For example, with repeatAssessmentAfterLevels 10, a stored lastAssessment of
                    // 30 and 41 total tries, the difference of 11 reaches the limit and the
                    // assessment is repeated.
                    int timesTriedAfterLastAssessment = timesTriedAllPlayableLevels - timesTriedLastAssessment;
                    if (timesTriedAfterLastAssessment >= QuateVia.game.GameSettings.levelSelection.repeatAssessmentAfterLevels)
                    {
                        Debug.Log("Repeating assessment levels automatically");
                        // The queue is consulted only when QueueAssessmentLevels appended
                        // something new. If any assessment level was never passed, nothing is
                        // queued and normal selection continues below.
                        if (QueueAssessmentLevels())
                        {
                            GameLevel nextQueued = BaseLevelSelector.GetQueuedLevel();
                            if (nextQueued != null)
                            {
                                playLevels.Add(nextQueued);
                                genericModuleChooser.ChooseGenericModules(playLevels);
                                return playLevels;
                            }
                        }
                    }
                }
                string streamName;
                if (string.IsNullOrEmpty(preAssessmentStreamName))
                {
                    streamName = QuateVia.game.GameSettings.levelSelection.assessmentStreamName;
                }
                else
                {
                    streamName = preAssessmentStreamName;
                    QuateVia.Analysis.PlayedLevels playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;
                    GameLevelStream gameLevelStream = GameLevels.Instance.GetStream(preAssessmentStreamName);
                    // Stream order decides: the earliest unpassed level wins, and at most one
                    // level is added here whatever preferredCount is.
                    foreach (GameLevel level in gameLevelStream.streamLevels)
                    {
                        if (!playedLevels.IsPassed(level))
                        {
                            playLevels.Add(level);
                            break;
                        }
                    }
                }
                if(playLevels.Count <= 0)
                {
                    // Reached when no pre-assessment stream is set or every level in it is passed.
                    // The result can be shorter than preferredCount when the stream is small.
                    playLevels = GetRandomLevelsFromStream(GameLevels.Instance, QuateVia.game.GameSettings.levelSelection.levelStreamName, preferredCount);
                }
                if (playLevels != null && playLevels.Count > 0)
                {
                    genericModuleChooser.ChooseGenericModules(playLevels);
                    return playLevels;
                }
            }


            // Fallback across all levels, reached when no level stream is configured or the steps
            // above produced nothing.
            GameLevel level2 = GetNextPlayLevel(GameLevels.Instance);

            if (level2 == null)
            {
                return null;
            }
            if (level2.settings.moduleSettings.gameModule == IngameModule.Generic) {
                // For a Generic level, preferredCount deep copies are made so that the module
                // chooser can give each its own module. With preferredCount 3 the list holds 3
                // copies, and level2 itself is not added.
                if (preferredCount > 1)
                {
                    for (int i = 0; i < preferredCount; i++)
                    {
                        playLevels.Add(level2.DeepCopy());
                    }
                    genericModuleChooser.ChooseGenericModules(playLevels);
                    return playLevels;
                }
                // A single Generic level gets its module through the single-level chooser call
                // instead.
                genericModuleChooser.ChooseGenericModule(level2);

            }
            playLevels.Add(level2);
            
            return playLevels;
        }

        /// <summary>
        /// Queues assessment levels 
        /// </summary>
        /// <returns>True if all assessment levels were queued</returns>
        public bool QueueAssessmentLevels()
        {
            // Only null is rejected here; any other name is passed on to CopyStream.
            if (QuateVia.game.GameSettings.levelSelection.assessmentStreamName == null)
            {
                Debug.Log("No assessment stream name defined");
                return false;
            }
            GameLevelStream gameLevelStream = GameLevels.Instance.CopyStream(QuateVia.game.GameSettings.levelSelection.assessmentStreamName, true);
            if (gameLevelStream != null)
            {
                // The queue is a list of full level names kept in the player's progress settings;
                // a missing setting starts an empty list.
                List<string> list = player.PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(player.ProgressID.levelQueue, null);
                if (list == null)
                {
                    list = new List<string>();
                }
                bool result = false;
                foreach (GameLevel gameLevel in gameLevelStream.streamLevels)
                {
                    // Any assessment level that was never passed aborts with false before the list
                    // is saved, so a partial queue is not written.
                    if (player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(gameLevel.FullName) <= 0)
                    {
                        return false;
                    }
                    // Names already queued are not added twice. result turns true only when at
                    // least one new name was appended, so the method also returns false when every
                    // assessment level was already queued.
                    if (!list.Contains(gameLevel.FullName))
                    {
                        result = true;
                        list.Add(gameLevel.FullName);
                    }
                }
                if (result)
                {
                    Debug.Log("Assessment levels queued");
                    player.PlayerHandler.CurrentPlayer.progress.SetSetting(player.ProgressID.levelQueue, list);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the next play level
        /// </summary>
        /// <param name="levels">Available levels</param>
        /// <returns>Next level</returns>
        protected virtual GameLevel GetNextPlayLevel(GameLevels levels)
        {
            // GetFirstApplicableLevel yields the first level for which the predicate holds; the
            // predicate rejects inactive, disallowed and already passed levels.
            GameLevel firstApplicableLevel = levels.GetFirstApplicableLevel((GameLevel unit) => {
                if (unit.settings.inactive)
                {
                    return false;
                }
                bool allowed = IsLevelAllowed(unit.FullName);
                if (!allowed)
                {
                    return false;
                }
                bool isPassed = player.PlayerHandler.CurrentPlayer.playedLevels.IsPassed(unit);
                return !isPassed;
            });
            if (firstApplicableLevel != null)
            {
                // The level is returned through DeepCopy rather than as the instance held by
                // GameLevels.
                return firstApplicableLevel.DeepCopy();
            }
            return null;
        }

        /// <summary>
        /// Shuffles the stream obtained from CopyStream and takes its first preferredCount entries,
        /// so each stream position is used at most once.
        /// </summary>
        protected List<GameLevel> GetRandomLevelsFromStream(GameLevels gameLevels, string levelStreamName, int preferredCount)
        {
            GameLevelStream gameLevelStream = gameLevels.CopyStream(levelStreamName, true);

            gameLevelStream.streamLevels.Shuffle();

            List<GameLevel> randomLevels = new List<GameLevel>(preferredCount);

            for (int i = 0; i < preferredCount; i++)
            {
                if(i >= gameLevelStream.streamLevels.Count) { break; }
                GameLevel randomLevel = gameLevelStream.streamLevels[i];
                randomLevels.Add(randomLevel);
            }
            // A stream that yields only one level is padded only when that level is Generic: with
            // preferredCount 3, the one level plus two deep copies are returned. A non-Generic
            // single level stays alone.
            if(preferredCount > 1 && randomLevels.Count == 1) { 
                GameLevel level = randomLevels[0];
                if (level.settings.moduleSettings.gameModule == IngameModule.Generic) {
                    for (int i = 1; i < preferredCount; i++)
                    {
                        GameLevel copy = level.DeepCopy();
                        randomLevels.Add(copy);
                    }
                }
            }
            return randomLevels;
        }

        /// <summary>
        /// Rejects a level when its name starts with any disallowed entry in the player's progress,
        /// or when the level's DimensionLimit parameter asks for more than the player's latest
        /// dimension values.
        /// </summary>
        protected bool IsLevelAllowed(string levelName)
        {
            List<string> disallow = player.PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(player.ProgressID.disallowedLevels, null);

            if (disallow != null && disallow.Count > 0)
            {
                foreach (string denied in disallow)
                {
                    // Entries are matched as ordinal prefixes of the full level name, so one entry
                    // can block every level whose name begins with it.
                    if (levelName.StartsWith(denied, StringComparison.Ordinal))
                    {
                        Debug.Log(denied + " not allowed. Skipping " + levelName + ".");
                        return false;
                    }
                }
            }

            var level = GameLevels.Instance.GetLevel(levelName);
            if (!level.moduleSettings.HasModuleParams)
            {
                return true;
            }
            try
            {
                // The parameter is a comma-separated list of pairs, each made of a ContentType
                // name and a minimum value joined by '|'.
                var dimLimit = level.moduleSettings.GetModuleParam<string>(BaseTrialGame.BaseModuleParams.DimensionLimit, null);            
                if (dimLimit != null)
                {
                    var dims = dimLimit.Split(',');
                    foreach (var dim in dims)
                    {
                        var kvd = dim.Split('|');
                        var t = (ContentType)Enum.Parse(typeof(ContentType), kvd[0]);
                        int limit = StringParser.GetInt(kvd[1]);

                        List<ProtoDimensionAdaptationState> s = player.PlayerHandler.CurrentPlayer.analysisData.DimensionAdaptationStates;
                        if(s == null || s.Count == 0)
                        {
                            // With no adaptation states recorded, any level carrying a dimension
                            // limit is disallowed.
                            return false;
                        }
                        // Only the newest adaptation state is consulted, and its dimensions array
                        // is indexed by the ContentType's integer value. For example, a pair
                        // requiring 60 against a latest value of 45 rejects the level, while 60 or
                        // more moves on to the next pair.
                        ProtoDimensionAdaptationState l = s[s.Count - 1];
                        int t2 = l.dimensions[(int)t];
                        if (t2 < limit)
                        {
                            Debug.Log($" - level {levelName} disallowed, dimension {t} known percentage " + t2 + $" < {limit}");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while parsing or indexing, such as an unknown enum name or a pair
                // without '|', is logged, and the level then counts as allowed.
                Debug.Log(ex);
            }
            return true;
        }

        public bool CanRead(ContentType content)
        {
            throw new NotImplementedException();
        }

        public bool CanSkipLevelsAfterTries()
        {
        return true;
        }
    }
}
