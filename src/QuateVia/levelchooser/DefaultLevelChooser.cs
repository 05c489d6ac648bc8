/*
 * Picks the levels to play next. FindNextPlayLevels first tries random levels from a named level
 * stream, and otherwise takes the first active, allowed, unpassed level in GameLevels order.
 * Levels of the generic module are duplicated with DeepCopy up to the preferred count and passed
 * to the generic module chooser. IsLevelAllowed gates levels by the player's disallowed prefixes
 * and by per-dimension score limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.stringutils;

namespace QuateVia.levelchooser {

    /// <summary>
    /// Default DefaultLevelChooser class is intended to be the base for all DefaultLevelChooser 
    /// classes in DefaultLevelChooser modules. This also has the default implementations for functions in LevelChooser class.
    /// </summary>
    public class DefaultLevelChooser : LevelChooser {

        public DefaultLevelChooser() {
        }

        /// <inheritdoc />
        public virtual bool CanSkipLevelsAfterTries() {
            return true;
        }

        /// <summary>
        /// The default chooser sets no limit on what the player can read.
        /// </summary>
        public virtual bool CanRead(ContentType content) {
            return true;
        }

        /// <inheritdoc />
	    public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels) {
			// Any non-null restriction, even an empty array, throws.
			if (restrictToLevels != null) {
				throw new NotImplementedException("restrictToLevels not implemented");
			}
            List<GameLevel> levels = new List<GameLevel>();

            // Check for level stream
			if (!String.IsNullOrEmpty(GameSettings.levelSelection.levelStreamName)) {
				levels = GetRandomLevelsFromStream(gameLevels: GameLevels.Instance, levelStreamName: GameSettings.levelSelection.levelStreamName, preferredCount: preferredCount);

				// An empty or null stream result falls back to the single-level path below.
				if (levels != null && levels.Count > 0) {
					genericModuleChooser.ChooseGenericModules(levels: levels);
					return levels;
				}
            }

            GameLevel level = GetNextPlayLevel(GameLevels.Instance);
			if (level == null) {
				return null;
			}

            if ((int) level.settings.moduleSettings.gameModule == (int) IngameModule.Generic) {
                if (preferredCount > 1) {
                    // Make duplicates for generic modules, so each generic module gets its own module
                    for (int i = 0; i < preferredCount; i++) {
                        levels.Add(level.DeepCopy());
                    }

                    genericModuleChooser.ChooseGenericModules(levels: levels);
                    return levels;
                } else {
                    // With preferredCount 1 or less, the one level gets its generic module
                    // directly.
                    genericModuleChooser.ChooseGenericModule(gameLevel: level);
                }
            }

            levels.Add(level);
			return levels;
	    }


        /// <summary>
        /// Gets randomly chosen levels from the level stream (by name).
        /// Reads level stream directly from game levels.
        /// </summary>
        /// <param name="gameLevels"></param>
        /// <param name="levelStreamName"></param>
        /// <param name="preferredCount"></param>
        /// <returns></returns>
        protected List<GameLevel> GetRandomLevelsFromStream(GameLevels gameLevels, string levelStreamName, int preferredCount) {
            GameLevelStream gameLevelStream = gameLevels.CopyStream(levelStreamName, true);

			List<GameLevel> allLevels = gameLevelStream.streamLevels;
			// The shuffle works on the list of the copied stream, then the first preferredCount
			// entries are taken, or fewer if the stream is shorter.
			allLevels.Shuffle ();

            List<GameLevel> levels = new List<GameLevel>(preferredCount);

			for (int i = 0; i < preferredCount; i++) {
				if (i >= allLevels.Count) {
					break;
				}

				GameLevel newLevel = allLevels[i];

				levels.Add(newLevel);
			}

			// if one (generic) level only, fix count
			if (preferredCount > 1 && levels.Count == 1) {
				GameLevel gameLevel = levels [0];

				// Example: preferredCount 3 and a stream of one generic level gives that level
				// plus two deep copies; a non-generic single level stays alone.
				if ((int) gameLevel.settings.moduleSettings.gameModule == (int) IngameModule.Generic) {
					int newLevels = preferredCount-1;
					for (int i = 0; i < newLevels; i++) {
						GameLevel newLevel = gameLevel.DeepCopy ();
						levels.Add (newLevel);
					}
				}
			}

			return levels;
		}

		/// <summary>
		/// Gets the next play level. 
		/// </summary>
		/// <param name="levels"></param>
		/// <returns></returns>
		protected virtual GameLevel GetNextPlayLevel(GameLevels levels) {
			// The filter skips inactive levels, levels IsLevelAllowed rejects, and levels the
			// current player has passed.
			GameLevel gameLevel = levels.GetFirstApplicableLevel(delegate (GameLevel unit) {
			    if (unit.settings.inactive) {
			        return false;
			    }

				// IsLevelAllowed returns true when the level is allowed, so the filter rejects on
				// false.
				bool levelNotAllowed = IsLevelAllowed(unit.FullName);
				if (!levelNotAllowed) {
					return false;
				}

				bool passed = PlayerHandler.CurrentPlayer.playedLevels.IsPassed(unit);
			    return !passed;
			});

			if (gameLevel != null) {
				// A copy is returned rather than the instance held by GameLevels.
				return gameLevel.DeepCopy();
			}

			return null;
		}

        protected bool IsLevelAllowed(string levelName) {
			List<string> disallowed = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.disallowedLevels, null);
			if (disallowed != null && disallowed.Count > 0) {
				foreach (string disallowedName in disallowed) {
					// Entries are case-insensitive prefixes, so an entry ab blocks both AB1 and
					// abc.
					if (levelName.StartsWith(disallowedName, StringComparison.InvariantCultureIgnoreCase) == true) {
                        UnityEngine.Debug.Log(disallowedName + " not allowed. Skipping " + levelName + ".");
						return false;
					}
				}
			}

			// Check level dimensions
			GameLevel level = GameLevels.Instance.GetLevel(levelName, true);
            // Levels without module parameters have no dimension limit.
            if (!level.moduleSettings.HasModuleParams) {
                return true;
            }
            
            try {
                string dimRequirementsStr = level.moduleSettings.GetModuleParam<string>(BaseTrialGame.BaseModuleParams.DimensionLimit, null);
                if (dimRequirementsStr != null) {
                    // The limit reads as comma-separated pairs of a ContentType name and a number
                    // joined by '|'; each dimension must meet its number in the player's latest
                    // adaptation state.
                    string[] dimRequirementS = dimRequirementsStr.Split(',');
                    foreach (string dimRequirement in dimRequirementS) {
                        string[] parts = dimRequirement.Split('|');
                        ContentType dimension = (ContentType)Enum.Parse(typeof(ContentType), parts[0]);
                        int requirement = StringParser.GetInt(parts[1]);

                        List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> states = PlayerHandler.CurrentPlayer.analysisData.DimensionAdaptationStates;
                        if (states == null || states.Count == 0) {
                            // With no recorded states, any dimension limit makes the level
                            // disallowed.
                            return false;
                        }

                        QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState latestState = states[states.Count - 1];
                        int understanding = latestState.dimensions[(int)dimension];
                        // Example: requirement 60 and understanding 45 disallow the level; 60 or
                        // more passes.
                        if (understanding < requirement) {
                            UnityEngine.Debug.Log(" - level " + levelName + " disallowed, dimension " + dimension + " known percentage " + understanding + " < " + requirement);
                            return false;
                        }
                    }
                }
            } catch (Exception e) {
                // A parse or lookup failure is only logged, and the level then counts as allowed.
                UnityEngine.Debug.Log(e);
            }

			return true;
		}


	}
}
