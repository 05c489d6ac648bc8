/*
 * Serves levels from a main stream in stream order, picking the first active, allowed level the
 * player has not passed. On first use it sets a fixed level resource path, creates the GameLevels
 * instance and loads the stream. Every third try a story level is appended. A generic-module level
 * is either repeated into a batch with modules chosen together or given a module alone. A name
 * restriction bypasses all of this.
 */
using QuateVia.levels;
using QuateVia.player;
using System.Collections.Generic;

namespace QuateVia.levelchooser
{
    public class EkapeliMaahanmuuttajaLevelChooser : DefaultLevelChooser
    {
        private string mainStreamName;
        private string storyStreamName;
        /// <summary>
        /// Null until ReloadLevels runs; FindNextPlayLevels treats null as the signal to load
        /// levels first.
        /// </summary>
        private GameLevelStream levelStream;

        public EkapeliMaahanmuuttajaLevelChooser(string mainStreamName, string storyStreamName)
        {
            this.mainStreamName = mainStreamName;
            this.storyStreamName = storyStreamName;
        }

        public void ReloadLevels()
        {
            levelStream = GameLevels.Instance.CopyStream(mainStreamName, false);
        }

        public override List<GameLevel> FindNextPlayLevels(int preferredCount, levelselector.IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            // The resource path is set before CreateInstance, and the stream is copied only after
            // the instance exists.
            if (levelStream == null)
            {
                GameLevels.LevelsResourcePath = "levels/levels-ru.txt";
                GameLevels.CreateInstance();
                ReloadLevels();
            }

            List<GameLevel> availableLevels = new List<GameLevel>();

            // Restricted calls return up to preferredCount deep copies of the named levels in the
            // given order. Unknown names are skipped, and no story level or module choice is
            // added.
            if (restrictToLevels != null)
            {
                foreach (string levelName in restrictToLevels)
                {
                    if (availableLevels.Count >= preferredCount)
                    {
                        break;
                    }

                    GameLevel level = GameLevels.Instance.GetLevel(levelName, true);
                    if (level != null)
                    {
                        availableLevels.Add(level.DeepCopy());
                    }
                }

                return availableLevels;
            }

            var nextPlayLevel = GetNextPlayLevel(GameLevels.Instance);
            if (nextPlayLevel == null)
            {
                return null;
            }
            
            GameLevel storyLevel = null;
            int tries = player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels();
            
            // Tries 2, 5, 8 and so on add a story level, the first in the story stream, since the
            // predicate accepts every level. It takes one slot of preferredCount.
            if (tries % 3 == 2)
            {
                var storyLevelStream = GameLevels.Instance.CopyStream(storyStreamName, true);
                storyLevel = GameLevels.Instance.GetFirstApplicableLevelFromStream(storyLevelStream, delegate(GameLevel level)
                {
                    return true;
                });
                if (storyLevel != null)
                {
                    preferredCount--;
                }
            }

            
            
            if (nextPlayLevel.settings.moduleSettings.gameModule == ingame.IngameModule.Generic)
            {
                // Uses the count after the story slot. With preferredCount 3 and a story, the
                // batch is two copies plus the story. With 2 and a story only 1 remains, so the
                // single-level path runs and the result still holds two levels.
                if (preferredCount > 1)
                {
                    for (int i = 0; i < preferredCount; i++)
                    {
                        availableLevels.Add(nextPlayLevel.DeepCopy());
                    }

                    genericModuleChooser.ChooseGenericModules(availableLevels);

                    if (storyLevel != null)
                    {
                        availableLevels.Add(storyLevel);   
                    }
                    
                    return availableLevels;
                }
                else
                {
                    genericModuleChooser.ChooseGenericModule(nextPlayLevel);
                }

            }

            availableLevels.Add(nextPlayLevel);

            if (storyLevel != null)
            {
                availableLevels.Add(storyLevel);
            }
                
            return availableLevels;
        }

        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            // Levels are tested in stream order, skipping inactive, disallowed or passed ones. The
            // chosen level is returned as a DeepCopy.
            var level = levels.GetFirstApplicableLevelFromStream(levelStream, delegate (GameLevel unit)
                {
                    if (unit.settings.inactive) return false;

                    bool allowed = IsLevelAllowed(unit.FullName);

                    if (!allowed)
                    {
                        return false;
                    }

                    bool passed = PlayerHandler.CurrentPlayer.playedLevels.IsPassed(unit);
                    
                    return !passed;
                }
            );

            if (level != null)
            {
                if (Game.IsDebugBuild)
                {
                    UnityEngine.Debug.Log(" - Selected level " + level.FullName);
                }

                return level.DeepCopy();
            }

            return null;
        }

    }
}
