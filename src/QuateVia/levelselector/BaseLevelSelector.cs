/*
 * Base for level selection screens. On start it brings the current player's progress up to date
 * (the hasPlayed flag, pending coins and a finished queued level), then starts levels either from
 * the player's level queue or from the configured level chooser. The queue is a list of level
 * paths stored in player progress. A path taken from its head is kept in RemoveFromLevelQueue and
 * persisted; HandleLevelQueue removes it on the next selector start, while LevelCanceled clears it
 * so the level stays queued. Static members pick which selector scene to open and prepare
 * immigrant-language content, and Update watches the session time limit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using QuateVia.levels;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace QuateVia.levelselector
{
    public abstract class BaseLevelSelector : GameModule
    {
        /// <summary>
        /// Set through OverrideLevelSelector; while it is not none it takes precedence over every
        /// rule in DefaultLevelSelectorType.
        /// </summary>
        private static SceneName overrideSelector = SceneName.none;

        /// <summary>
        /// Holds the spawned timeout dialogue so that Update creates it at most once while it
        /// exists.
        /// </summary>
        private GameObject timeOutDialogue = null;

        /// <summary>
        /// Path of the started queued level that still has to be removed from the queue; null means
        /// nothing is pending.
        /// </summary>
        internal static String _removeFromLevelQueue = null;

        internal static String RemoveFromLevelQueue
        {
            get
            {
                return _removeFromLevelQueue;
            }
            // The setter also writes the value to player progress, so a pending removal is still
            // known after the static field is lost. Writing null stores null there as well.
            set
            {
                _removeFromLevelQueue = value;
                if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null)
                {
                    player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.LevelToBeRemovedFromQueue, value);
                }
            }
        }

        /// <summary>
        /// Maps a player ID to the path of a level chosen as next; UpdateLastLevel moves that entry
        /// into previousLevels.
        /// </summary>
        protected internal static Dictionary<long, string> nextLevels = null;

        protected internal static Dictionary<long, List<String>> previousLevels = null;

        protected IGenericModuleChooser _genericModuleChooser = null;

      /// <summary>
      /// Created lazily as a DefaultGenericModuleChooser unless a subclass assigns or overrides it.
      /// It is handed to the level chooser so that generic levels get a concrete module.
      /// </summary>
      internal virtual IGenericModuleChooser genericModuleChooser
      {
            get
            {
                if (_genericModuleChooser == null)
                {
                    _genericModuleChooser = new DefaultGenericModuleChooser();
                }
                return _genericModuleChooser;
            }
        }


        protected virtual void Start()
        {
            // If the player has played a level, but the "hasPlayed" setting isn't true, it's
            // because the hasPlayed setting was added later and doesn't get initialized unless 
            // the player is brand new. Set the setting to true because the player has clearly
            // played the game previously.
            if (!player.PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.hasPlayed, false))
            {
                player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.hasPlayed, true);
            }

            // The stored pending value is zeroed before the coin count changes, so the same coins
            // are not credited a second time on a later start.
            int pendingCoins = player.PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.pendingCoins, 0);

            if(pendingCoins != 0)
            {
                player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.pendingCoins, 0);
                player.PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(pendingCoins);
            }

            // Runs after the progress fixes; it finishes the bookkeeping for a queued level that
            // was started before this selector loaded.
            HandleLevelQueue();
        }

        protected void HandleLevelQueue()
        {
            // When the static field is null, the pending path is read back from progress, where
            // the setter stored it.
            if (_removeFromLevelQueue == null)
            {
                _removeFromLevelQueue = player.PlayerHandler.CurrentPlayer.progress.GetSetting<String>(ProgressID.LevelToBeRemovedFromQueue, null);
            }
            if (RemoveFromLevelQueue != null)
            {
                if (Game.IsDebugBuild) Debug.Log(" REMOVE FROM LEVEL QUEUE: " + RemoveFromLevelQueue);
                List<String> levelQueue = player.PlayerHandler.CurrentPlayer.progress.GetSetting<List<String>>(ProgressID.levelQueue, null);

                if (levelQueue == null || levelQueue.Count <= 0)
                {
                    Debug.LogError("Trying to remove level (" + RemoveFromLevelQueue + ") from empty queue");
                }
                else
                {
                    // List.Remove drops only the first matching entry, so a path queued twice
                    // stays in the queue once.
                    if (!levelQueue.Remove(RemoveFromLevelQueue))
                    {
                        Debug.LogError(RemoveFromLevelQueue + " did not exist in queue!");
                    }

                    // An emptied queue is deleted from progress rather than stored empty, so
                    // progress no longer contains the levelQueue key.
                    if (levelQueue.Count > 0)
                    {
                        player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.levelQueue, levelQueue);
                    }
                    else
                    {
                        player.PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.levelQueue);
                    }
                }
                // Cleared in every branch, in progress too, so the same removal is not tried again
                // on the next start.
                RemoveFromLevelQueue = null;
            }
        }


        protected internal virtual void StartLevel(GameLevel level, bool ignoreQueue)
        {
            GameLevel todoLevel = null;
            List<String> levelQueue = player.PlayerHandler.CurrentPlayer.progress.GetSetting<List<String>>(ProgressID.levelQueue, null);
            // Example: with the queue [a, b] and ignoreQueue false, level a is started even when
            // another level was passed in. Path a stays queued until HandleLevelQueue removes it
            // on the next selector start.
            if (!ignoreQueue && levelQueue != null && levelQueue.Count > 0)
            {
                string levelPath = levelQueue[0];

                GameLevel baseLevel = QuateVia.levels.GameLevels.Instance.GetLevel(levelPath, true);
                // The level returned by DeepCopy is the one marked as queued; baseLevel itself is
                // not flagged.
                GameLevel queueLevel = baseLevel.DeepCopy();
                queueLevel.IsFromLevelQueue = true;
                todoLevel = queueLevel;

                BaseLevelSelector.RemoveFromLevelQueue = levelPath;
            }
            else
            {
                todoLevel = level;
            }

            ingame.GameHandler.Instance.StartLevel(todoLevel);
        }

        public void StartNextLevel()
        {
            // Takes the queued level when one exists, otherwise the chooser's first pick. The
            // StartLevel overload then checks the queue again.
            GameLevel todoLevel = FindNextPlayLevels()[0];
            this.StartLevel(todoLevel);
        }


        public virtual void StartLevel(GameLevel level)
        {
            StartLevel(level, false);
        }

        public void HandleLevelCheat()
        {
            // The cheat is blocked while the game is paused or when a subclass disallows it
            // through AllowLevelsCheat.
            if (!Game.Paused && AllowLevelsCheat())
            {
                ProcessLevelCheat();
            }
        }

        public override void ProcessModuleCheat()
        {
            ProcessLevelCheat();
        }

        protected internal virtual void ProcessLevelCheat()
        {
            Game.Instance.ActivateModule(SceneName.ListLevelSelector);
        }


        protected internal virtual bool AllowExit()
        {
            return true;
        }

        protected internal virtual bool AllowLevelsCheat()
        {
            return true;
        }

        public override bool ExitModule()
        {
            // Also update player's progress overview times to be up to date
            player.PlayerHandler.CurrentPlayer.UpdateProgressOverviewTimes();

            DisableGUIButtons();

            // Missing players and test players skip the nagging screen and go straight to the
            // player selector. Both paths report the exit as handled.
            if (game.GameSettings.uiSettings.showNaggingScreen && player.PlayerHandler.CurrentPlayer != null && !player.PlayerHandler.CurrentPlayer.IsTestPlayer)
            {
                Debug.Log("Show nagging screen");
                Game.Instance.ActivateModule(SceneName.NaggingScreen);
                return true;
            }
            playerselector.PlayerSelector.StartPlayerSelector();
            return true;
        }

        /// <summary>
        /// Makes the screen choose its next play levels again; screens that keep chosen levels
        /// override this.
        /// </summary>
        internal virtual void RecreateNextPlayLevels(bool forceRecreate = false)
        {
        }

    /// <summary>
    /// Finds the next levels to play.
    /// </summary>
    /// <returns>The next play levels, or a list holding only the queued level if one exists</returns>
        protected internal List<GameLevel> FindNextPlayLevels(int preferredCount = 1)
        {
            // GetQueuedLevel also sets RemoveFromLevelQueue, so merely asking for the next levels
            // marks the queue head for removal at the next selector start.
            GameLevel queuedLevel = GetQueuedLevel();
            if (queuedLevel != null)
            {
                List<GameLevel> levels = new List<GameLevel>();
                levels.Add(queuedLevel);
                return levels;
            }

            // preferredCount applies only here; the queued branch returns a single level.
            return game.GameSettings.levelSelection.levelChooser.FindNextPlayLevels(preferredCount, genericModuleChooser);
        }

        /// <summary>
        /// Gets the first queued level from playerdata 
        /// </summary>
        /// <returns>The queued level, otherwise null</returns>
        public static GameLevel GetQueuedLevel()
        {
            if (player.PlayerHandler.CurrentPlayer.progress.Contains(ProgressID.levelQueue))
            {
                List<String> levelQueue = player.PlayerHandler.CurrentPlayer.progress.GetSetting<List<String>>(ProgressID.levelQueue, null);
                if (levelQueue != null && levelQueue.Count > 0)
                {
                    string todoLevelPath = levelQueue[0];
                    if (todoLevelPath != null)
                    {
                        Debug.Log("Next level is " + todoLevelPath + " (from queue)");
                        RemoveFromLevelQueue = todoLevelPath;
                        GameLevel opLevel = GameLevels.Instance.GetLevel(todoLevelPath, true);
                        GameLevel queueLevel = opLevel.DeepCopy();
                        queueLevel.IsFromLevelQueue = true;
                        return queueLevel;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// The default level selector type as declared in the game settings and the player's progress
        /// </summary>
        /// <value>The type of the default level selector.</value>
        public static SceneName DefaultLevelSelectorType
        {
            get
            {
                // Order of precedence: an explicit override, then the adventure map for the two
                // listed game IDs, then the selector type from the game settings.
                SceneName targetType = overrideSelector;

                if (targetType == SceneName.none)
                {
                    if (LaunchConfig.Instance.gameID == GameID.EKA_PELI_AVAUTUMINEN || LaunchConfig.Instance.gameID == GameID.EKAPELI_MAAHANMUUTTAJAT)
                    {
                        if (player.PlayerHandler.CurrentPlayer != null)
                        {
                            // Players without map screen progress, or with the adventure map
                            // setting on, get the adventure map; all others fall through to the
                            // settings.
                            bool currentProgressNull = !player.PlayerHandler.CurrentPlayer.progress.Contains(ProgressID.mapScreenProgress);
                            bool newLevelsCheat = player.PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.adventureMapEnabledSetting, false) == true;

                            if (currentProgressNull || newLevelsCheat)
                            {
                                targetType = SceneName.AdventureMapLevelSelector;
                            }
                        }
                    }
                    if (targetType == SceneName.none)
                    {
                        targetType = ResolveLevelSelector(game.GameSettings.levelSelection.levelSelector);
                    }
                }
                return targetType;
            }
        }

        public static void StartLevelSelector()
        {
            SceneName levelSelector = DefaultLevelSelectorType;
            Game.Instance.ActivateModule(levelSelector);
        }

        public static SceneName ResolveLevelSelector(LevelSelectorType selector)
        {
            switch (selector)
            {
                case LevelSelectorType.LIST:
                    return SceneName.ListLevelSelector;
                case LevelSelectorType.MAP:
                    return SceneName.MapLevelSelector;
                case LevelSelectorType.STARS:
                    return SceneName.StarsLevelSelector;
                case LevelSelectorType.DESK:
                    return SceneName.DeskLevelSelector;
                case LevelSelectorType.ADVENTURE_MAP:
                    return SceneName.AdventureMapLevelSelector;
                // Unknown types fall back to the list selector with a warning instead of failing.
                default:
                    Debug.LogWarning("Level selector type " + selector + " not implemented, defaulting to ListLevelSelector");
                    return SceneName.ListLevelSelector;
            }
        }

        /// <summary>
        /// Passing SceneName.none removes the override.
        /// </summary>
        public static void OverrideLevelSelector(SceneName overrideScene)
        {
            overrideSelector = overrideScene;
        }

        /// <summary>
        /// Moves the current player's entry from nextLevels into that player's previousLevels list,
        /// creating the dictionary and the list on demand.
        /// </summary>
        protected internal virtual void UpdateLastLevel()
        {
            String nextLevel = null;
            if (nextLevels != null)
            {
                nextLevel = nextLevels[player.PlayerHandler.CurrentPlayer.playerID];
                nextLevels.Remove(player.PlayerHandler.CurrentPlayer.playerID);
            }
            if (nextLevel != null)
            {
                List<String> previousLevelList = null;
                if (previousLevels == null)
                {
                    previousLevels = new Dictionary<long, List<String>>();
                }

                if (previousLevels.ContainsKey(player.PlayerHandler.CurrentPlayer.playerID))
                {
                    previousLevelList = previousLevels[player.PlayerHandler.CurrentPlayer.playerID];
                }
                else
                {
                    previousLevelList = new List<String>();
                    previousLevels[player.PlayerHandler.CurrentPlayer.playerID] = previousLevelList;
                }

                // Duplicates are skipped, so each path appears at most once per player.
                if (!previousLevelList.Contains(nextLevel))
                {
                    previousLevelList.Add(nextLevel);
                }
            }

        }

        /// <summary>
        /// Clearing the pending path, in progress too, leaves a canceled queued level at the head
        /// of the queue.
        /// </summary>
        public static void LevelCanceled()
        {
            // Remove level from queue (if applicable).
            RemoveFromLevelQueue = null;
        }

        /// <summary>
        /// Returns true only when it redirected to the new-player screen to ask for a content
        /// language. It returns false when the language is already set or the game is a different
        /// one.
        /// </summary>
        public static bool PrepareImmigrantContent(Player selectedPlayer)
        {
            if (LaunchConfig.Instance.gameID == GameID.EKAPELI_MAAHANMUUTTAJAT)
            {
                if (String.IsNullOrEmpty(selectedPlayer.ImmigrantContentLanguage))
                {
                    Debug.Log("Content language not set, asking..");
                    playercreation.BasePlayerCreationForm.AdjustImmigrantContentLanguage = true;
                    playercreation.BasePlayerCreationForm.newPlayer = selectedPlayer;
                    Game.Instance.ActivateModule(SceneName.NewPlayer);
                    return true;
                }
                else
                {
                    // Example: the language en gives levels/levels-en.txt.
                    string overrideLevelsPath = "levels/levels-" + selectedPlayer.ImmigrantContentLanguage + ".txt";

                    Debug.Log("Immigrant game detected, overriding levels with " + overrideLevelsPath + "..");

                    levels.GameLevels.LevelsResourcePath = overrideLevelsPath;
                    // The levels instance is recreated only after the path is set, so the new file
                    // is the one that gets loaded.
                    levels.GameLevels.CreateInstance();

                    //Reloading the levels is required so that the module selections
                    //are correct after overriden
                    levelchooser.EkapeliMaahanmuuttajaLevelChooser levchooser = (levelchooser.EkapeliMaahanmuuttajaLevelChooser)game.GameSettings.levelSelection.levelChooser;
                    levchooser.ReloadLevels();
                }
            }
            return false;
        }

        public void Update()
        {
            // Fires only when a positive maximum session time is configured and no dialogue is
            // showing yet; the dialogue's button exits the player.
            if (player.PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining < 0 && game.GameSettings.generalSettings.maxSessionTime > 0 && timeOutDialogue == null)
            {
                Debug.Log("Maximum session time reached, exiting game.");

                timeOutDialogue = UnityEngine.Object.Instantiate(Resources.Load("SessionTimeout")) as GameObject;
                timeOutDialogue.GetComponentInChildren<Button>().onClick.AddListener(() => ((Ekapeli)Game.Instance).ExitPlayer());
            }
        }
    }
}
