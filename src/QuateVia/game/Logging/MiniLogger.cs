/*
 * Builds a compact MiniLog for the current level, starting from a given Unix timestamp, and feeds
 * it from the trial game module's level, trial and item events.
 */
using QuateVia.ingame;
using QuateVia.levels;

namespace QuateVia.game.Logging {
    public class MiniLogger {
        private BaseTrialGame gameModule;

        public MiniLog miniLog { get; private set; }

        public MiniLogger() {
        }

        /// <summary>
        /// GameHandler.Instance and a BaseTrialGame module must exist. The lambdas read miniLog and
        /// gameModule when the events fire, while EndLevel is bound to the log created here.
        /// </summary>
        public void Initialize(long startTimeStampUnix) {
            miniLog = new MiniLog();
            miniLog.StartLog(GameHandler.Instance.CurrentLevel, startTimeStampUnix);
            gameModule = GameModule.FindModule<BaseTrialGame>();
            gameModule.LevelEndedEvent += miniLog.EndLevel;
            BaseTrialBehaviour trialBehaviour = gameModule.trialBehaviour;
            trialBehaviour.trialEvents.TrialActiveEvent +=
                () => miniLog.StartTrial(gameModule.activeTrial, trialBehaviour.activeTrialItems);
            // Trial, selectable and pause times are read from the module's counter at the moment
            // the trial finishes.
            trialBehaviour.trialEvents.TrialFinishedEvent += () => miniLog.TrialFinished(gameModule.trialResult, gameModule.trialTimeCounter.trialTime, gameModule.trialTimeCounter.trialSelectableTime, gameModule.trialTimeCounter.pauseTime);
            BaseItemBehaviour itemBehaviour = gameModule.itemBehaviour;
            itemBehaviour.itemEvents.TrialSelectedEvent += ItemSelectedListener;
        }

        /// <summary>
        /// Only the item name is passed on. The correct flag is not forwarded, and the module's
        /// current and previous trial results are logged in its place.
        /// </summary>
        private void ItemSelectedListener(string itemLoggingName, bool correct) {
            miniLog.PlayerSelectedAnswer(itemLoggingName, gameModule.trialResult, gameModule.trialResultBefore);
        }
    }
}
