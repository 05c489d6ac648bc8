/*
 * A singleton that drives level flow: StartLevel records the level name and the player's previous
 * best result, then StartLevelInternal creates the adaptation for the level and activates the
 * scene module it returns. For a level with a demo, the level passed on is the one
 * DemoParser.GetDemoLevel returns, and a deep copy of the requested level is held in nextLevel so
 * LevelFinished starts that instead of leaving. Otherwise LevelFinished may queue a module and
 * StartNextModule activates the oldest queued module or the default level selector.
 * CallLevelStartedEvent runs a one-shot card action before the level start listeners.
 */
using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.adaptation;
using QuateVia.levelselector;

namespace QuateVia.ingame
{
    public class GameHandler
    {
        public AdaptationBase adaptation;

        private GameLevel currentLevel;
        private GameLevel nextLevel;
        private LastFinishedLevelInfo lastFinishedLevelInfo;
        public List<SceneName> queuedModules = new List<SceneName>();

        public QuateVia.levels.GameLevel CurrentLevel {
            get { return currentLevel; }
            private set { currentLevel = value; }
        }

        /// <summary>
        /// Null until CreateInstance has run.
        /// </summary>
        public static GameHandler Instance { get; private set; }

        /// <summary>
        /// Set when a level card is used; it runs once, when the next level starts.
        /// </summary>
        public Action ActiveLevelCardAction { get; set; }

        internal static void CreateInstance()
        {
            Instance = new GameHandler();
        }

        private event DefaultDelegate _levelStartEvent;

        /// <summary>
        /// Adding goes through DelegateHelper.RegisterEvent, while removing is a plain delegate
        /// removal.
        /// </summary>
        public event DefaultDelegate LevelStartEvent {
            add {
                _levelStartEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_levelStartEvent, value);
            }
            remove {
                _levelStartEvent -= value;
            }
        }

        /// <summary>
        /// CurrentLevel must be set first because the adaptation is created from it.
        /// </summary>
        public void InitLevel(GameLevel levelUnit)
        {
            CurrentLevel = levelUnit;
            this.adaptation = AdaptationBase.CreateAdaptationInstance(CurrentLevel);
        }

        public bool StartLevel(GameLevel levelUnit)
        {
            // Built only here and not in StartLevelInternal, so a level started from nextLevel
            // after a demo keeps the info of the level originally requested.
            lastFinishedLevelInfo = new LastFinishedLevelInfo();
            lastFinishedLevelInfo.levelName = levelUnit.FullName;
            lastFinishedLevelInfo.previousBestResult = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(
                levelName: lastFinishedLevelInfo.levelName);

            return StartLevelInternal(levelUnit);
        }

        public bool StartLevelInternal(GameLevel levelUnit)
        {
            if (levelUnit.settings.demoSettings.HasDemo) {
                nextLevel = levelUnit.DeepCopy();
                levelUnit = DemoParser.GetDemoLevel(ref nextLevel);
            }

            // On failure the error is logged and false returned; currentLevel and adaptation may
            // already have been replaced by then.
            try {
                this.InitLevel(levelUnit);
                var gameModule = IngameModuleFinder.GetGameModuleScene(adaptation.GetLevelModule());
                Game.Instance.ActivateModule(gameModule);
                return true;
            } catch (Exception ex) {
                UnityEngine.Debug.LogError("Error starting level: " + levelUnit.FullName);
                UnityEngine.Debug.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Counts elapsed time and processes player data, then drops all pending level state
        /// without activating any module.
        /// </summary>
        protected internal void CancelLevel()
        {
            UpdateLevelTime();
            QuateVia.game.GameSettings.PlayerDataProcessor.ProcessPlayerData(PlayerHandler.CurrentPlayer);
            lastFinishedLevelInfo = null;
            nextLevel = null;
            currentLevel = null;
        }

        protected internal void LevelFinished(SceneName nextModule = SceneName.none)
        {
            UpdateLevelTime();
            PlayerHandler.CurrentPlayer.UpdateProgressOverviewTimes();
            currentLevel = null;

            // A pending level takes precedence, and the nextModule argument is then ignored.
            if (nextLevel != null)
            {
                // nextLevel is cleared before starting so that StartLevelInternal can store a new
                // pending level for this one.
                var startNext = nextLevel;
                nextLevel = null;
                StartLevelInternal(startNext);
                return;
            }

            if (nextModule != SceneName.none)
            {
                QueueModule(nextModule);
            }

            StartNextModule();
        }

        private void UpdateLevelTime()
        {
            // Elapsed module time is added as whole milliseconds, truncated by the int cast.
            PlayerHandler.CurrentPlayer.analysisData.IncreaseLevelTime((int) ModuleTime.instance.elapsedModuleTime.TotalMilliseconds);
        }

        public void QueueModule(SceneName nextModule)
        {
            queuedModules.Add(nextModule);
        }

        /// <summary>
        /// Queued modules run first-in first-out; with a queue of [A, none], A starts first and the
        /// next call falls back to the default level selector.
        /// </summary>
        public void StartNextModule()
        {
            var nextModule = SceneName.none;
            if (queuedModules.Count > 0) {
                nextModule = queuedModules[0];
                queuedModules.RemoveAt(0);
            }

            if (nextModule == SceneName.none) {
                nextModule = BaseLevelSelector.DefaultLevelSelectorType;
            }

            Game.Instance.ActivateModule(nextModule);
        }

        internal void CallLevelStartedEvent()
        {
            // The action is cleared before it runs, so it runs only once even if it sets a new
            // action or throws.
            if (ActiveLevelCardAction != null) {
                Action levelCardAction = ActiveLevelCardAction;
                ActiveLevelCardAction = null;
                levelCardAction();
            }
            if (_levelStartEvent != null) {
                _levelStartEvent();
            }
        }

        /// <summary>
        /// Reads and clears, so a second call returns null until the next StartLevel.
        /// </summary>
        internal LastFinishedLevelInfo UseLastFinishedLevelInfo()
        {
            var lastInfo = lastFinishedLevelInfo;
            lastFinishedLevelInfo = null;
            return lastInfo;
        }
    }
}
