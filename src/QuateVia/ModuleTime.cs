using System.Diagnostics;
using DateTimeExtensions = System.DateTimeExtensions;
using QuateVia.player;
using QuateVia.ingame;
using QuateVia.ValtaNix;
using UnityEngine.SceneManagement;

namespace QuateVia {
    /// <summary>
    /// Module time, i.e. time spent in a certain module
    /// </summary>
    public class ModuleTime{
        #region Variables

        public static ModuleTime instance { get; private set; }

        /// <summary>
        /// Helper variable to check if there already is a player -- performance related
        /// </summary>
        private bool hasPlayer;

        /// <summary>
        /// The player that is currently playing the level -- acquired when level starts
        /// </summary>
        private Player currentPlayer;

        /// <summary>
        /// Current module being played, acquired when module starts (scene)
        /// </summary>
        private string currentModule;

        private Stopwatch moduleWatch = new Stopwatch();
        private Stopwatch pauseWatch = new Stopwatch();
        private Stopwatch latestPauseWatch = new Stopwatch();

        /// <summary>
        /// Time at which the module was started - in unix time
        /// </summary>
        public long currentModuleStartTimeUnix { get; private set; }

        /// <summary>
        /// Time elapsed in the current module
        /// </summary>
        public System.TimeSpan elapsedModuleTime {
            get {
                return moduleWatch.Elapsed;
            }
        }

        /// <summary>
        /// Time spent paused in the current module
        /// </summary>
        public System.TimeSpan elapsedPauseTime {
            get {
                return pauseWatch.Elapsed;
            }
        }

        /// <summary>
        /// Time of the latest pause
        /// </summary>
        public System.TimeSpan latestPauseTime {
            get {
                return latestPauseWatch.Elapsed;
            }
        }

        #endregion

        /// <summary>
        /// Later calls are no-ops, so the game events are subscribed only once.
        /// </summary>
        public static void CreateInstance() {
            if(instance == null) {
                instance = new ModuleTime();
            }
        }

        private ModuleTime() {
            // Without a Game instance nothing is subscribed and only the first scene's start is
            // recorded.
            if(Game.Instance != null) {
                // Subscribe to the game events
                Game.Instance.SceneStartedEvent += StartModule;
                Game.Instance.SceneEndedEvent += EndModule;
                Game.Instance.PauseEvent += PauseListener;
            }
            // Start event might be already missed for first scene
            StartModule(SceneManager.GetActiveScene().name); 
        }

        public void StartModule(string module) {
            currentModule = module;
            // Start time is UTC in Unix milliseconds.
            currentModuleStartTimeUnix = DateTimeExtensions.UnixTimeStampMilliSeconds(System.DateTime.UtcNow);

            // A null module clears the player, so nothing is flushed for it.
            if(module == null) {
                currentPlayer = null;
            }
            else {
                currentPlayer = PlayerHandler.CurrentPlayer;
            }

            hasPlayer = (currentPlayer != null);

            // Only one of the two watches runs, so module time never includes time spent paused.
            pauseWatch.Reset();
            moduleWatch.Reset();

            if(Game.Paused) {
                pauseWatch.Start();
            }
            else {
                moduleWatch.Start();
            }
        }

        public void EndModule() {
            // Both watches are stopped first, so the logged and recorded values do not drift
            // during the flush.
            moduleWatch.Stop();
            pauseWatch.Stop();

            FlushModuleTime();
            // Clearing the player makes a second EndModule without a StartModule record nothing.
            currentPlayer = null;
            hasPlayer = false;
        }

        private void FlushModuleTime() {
            if(hasPlayer) {
                // A module with zero unpaused time is not recorded.
                if(elapsedModuleTime.Ticks > 0) {
                    if(currentPlayer != null) {
                        // Truncated to whole milliseconds, e.g. 1234.9 ms is recorded as 1234.
                        var elapsed = (long)moduleWatch.Elapsed.TotalMilliseconds;
                        ErrorLog.LogWithoutConsole($"Module time for player {currentPlayer.playerID} in module {currentModule} is {elapsedModuleTime.TotalSeconds:0.000} -> {elapsed}");
                        // if we're currently in a level
                        if(GameModule.FindModule<BaseTrialGame>() != null) {
                            // Level play time is added only while a BaseTrialGame module exists;
                            // session play time is always added.
                            PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionLevelPlayTime(elapsed);
                        }
                        PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionPlayTime(elapsed);
                        currentPlayer.analysisData.IncreaseModuleTime(currentModule, elapsed);
                        ErrorLog.LogWithoutConsole("Session play time: " + TimeUnits.MSToMinSecStr(PlayerHandler.CurrentPlayerSessionTimes.sessionTotalPlayTimeMS));
                        ErrorLog.LogWithoutConsole("Total play time: " + currentPlayer.analysisData.TotalGameTimeSeconds);
                    }
                    else {
                        UnityEngine.Debug.LogWarning("Current player is null!");
                    }
                }
            }
        }

        private void PauseListener(bool value, PauseCause cause) {
            if(value) {
                moduleWatch.Stop();
                pauseWatch.Start();

                // Restarted on each pause, so it holds only the most recent pause; pauseWatch
                // keeps the running total.
                latestPauseWatch.Reset();
                latestPauseWatch.Start();
            }
            else {
                latestPauseWatch.Stop();
                pauseWatch.Stop();
                moduleWatch.Start();
            }
        }
    }
}
