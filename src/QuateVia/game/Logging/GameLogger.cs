/*
 * Keeps a session log and a level log for the current player, and routes game, scene, pause, level
 * and trial events into them. SubscribeEvents attaches handlers to game, level and player events,
 * then treats the active scene as just started. A session log is opened when a player is selected
 * and a scene starts. A level log is set only by the three-argument LevelStarted while a session
 * log exists. Trial and level calls do nothing while no level log is set, and LevelEnded or
 * QuitSession ends that log and clears it.
 */
#pragma warning disable 0618
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using QuateVia.adaptation;
using QuateVia.connection;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.user;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.game.Logging {
	public class GameLogger {
		public GameLogger() {
		}

		/// <summary>
		/// Single shared logger. CreateInstance sets it the first time and leaves an existing
		/// object in place on later calls.
		/// </summary>
		public static GameLogger instance { get; private set; }
		public static void CreateInstance() {
			if (instance == null)
				instance = new GameLogger();
		}

		/// <summary>
		/// Game.Instance and GameHandler.Instance must already exist. The final StartScene call
		/// covers a game that starts in a scene whose start event has already passed.
		/// </summary>
		public void SubscribeEvents() {
			Game.Instance.SceneStartedEvent += StartScene;
			Game.Instance.SceneEndedEvent += EndScene;
			Game.Instance.QuitEvent += QuitGame;
			Game.Instance.PauseEvent += PauseGame;
			GameHandler.Instance.LevelStartEvent += LevelStarted;
			player.PlayerHandler.PlayerChangedEvent += PlayerChanged;
			
			//if game is starting from game scene then start sessionlog
			StartScene(SceneManager.GetActiveScene().name);
		}

		public void PlayerChanged() {
			//if a new player is selected => start session log
			if (player.PlayerHandler.IsPlayerSelected) {
				// In the game scene no session is opened here; StartScene opens one if none exists
				// when a scene starts.
				if (Game.Instance != null && Game.Instance.CurrentSceneName != SceneName.GameScene)
					StartSession();
			}
			//if player is quit => quit/end session log
			else
				QuitSession();
		}

		/// <summary>
		/// Open session log, or null when no session runs. CreateSession sets it and QuitSession
		/// clears it.
		/// </summary>
		private GameLog sessionLog;
		/// <summary>
		/// Log of the level in progress, or null between levels. Every trial and level call below
		/// does nothing while it is null.
		/// </summary>
		private GameLog levelLog;

		public void LevelTimeOut() {
			if (levelLog != null)
				levelLog.LogEvent(GameLogEventType.LevelTimeOut);
		}

		/// <summary>
		/// From trial handler to log one trial values.
		/// </summary>
		/// <param name="activeTrial"></param>
		/// <param name="activeTrialItems"></param>
		public void TrialActive(Trial activeTrial, List<TrialItem> activeTrialItems) {
			if (levelLog != null)
				levelLog.LogTrialValues(activeTrial, activeTrialItems);
		}

		/// <summary>
		/// From trial handler to log one trial values.
		/// </summary>
		/// <param name="trialResult"></param>
		public void TrialEnding(TrialResult trialResult) {
			if (levelLog != null)
				levelLog.EndTrial(trialResult);
		}

		public void TrialTimeOut() {
			if (levelLog != null)
				levelLog.LogTrialEvent(GameLogEventType.TrialTimeOut);
		}

		/// <summary>
		/// QuateVia calling when level starts.
		/// </summary>
		public void LevelStarted() {
			// Builds a session-type log from the launch game ID, the current user, the current
			// player and their research code, then hands it to the overload below with event
			// binding on.
			var sessionLog = GameLog.StartLog(
				GameLogType.Session,
				LaunchConfig.Instance.gameID,
				user.UserHandler.Instance.CurrentUser.UserID,
				player.PlayerHandler.CurrentPlayer.playerID,
				player.PlayerHandler.CurrentPlayer.ResearchCode
			);

			var level = GameHandler.Instance.CurrentLevel;
			LevelStarted(sessionLog, level, true);
		}

		/// <summary>
		/// Level handler is calling when level starts.
		/// </summary>
		/// <param name="levelLog"></param>
		public void LevelStarted(GameLog levelLog, GameLevel level, bool bindEvents) {
			// Without an open session log the level is not logged, and the levelLog field keeps
			// its earlier value.
			if (sessionLog != null) {
				this.levelLog = levelLog;
				levelLog.StartLevel(level);
				// Each call with true adds another set of handlers. The lambdas read activeTrial,
				// activeTrialItems and trialResult when the events fire, not when they are bound.
				if (bindEvents) {
					BaseTrialGame levelModule= GameModule.FindModule<BaseTrialGame>();

					levelModule.LevelResultEvent += LevelEnded;
					levelModule.LevelTimeOutEvent += LevelTimeOut;
					BaseTrialBehaviour trialBehaviour = levelModule.trialBehaviour;
					trialBehaviour.trialEvents.ItemsClickableEvent += TrialItemsClickable;
					// These handlers are bound to this levelLog object itself, so they keep
					// pointing at it after the field is cleared or replaced.
					trialBehaviour.trialEvents.TrialStartingEvent += levelLog.StartTrial;
					trialBehaviour.trialEvents.TrialActiveEvent += () => TrialActive(levelModule.activeTrial, trialBehaviour.activeTrialItems);
					trialBehaviour.trialEvents.TrialEndingEvent += () => TrialEnding(levelModule.trialResult);
					trialBehaviour.trialEvents.TrialTimeOutEvent += TrialTimeOut;
					trialBehaviour.trialEvents.TrialFinishedEvent += levelLog.TrialFinished;
					BaseItemBehaviour itemBehaviour = levelModule.itemBehaviour;
					itemBehaviour.itemEvents.TrialSelectedEvent += levelLog.ItemSelected;
				}
				// The session log records the file name of this level's log.
				sessionLog.LogEvent(GameLogEventType.LevelStart, new LogEventParameter("LevelLog", levelLog.GetLogFileName()));
			}
		}

		/// <summary>
		/// When level ends and level handler is calling this.
		/// </summary>
		/// <param name="result"></param>
		/// <param name="levelResultParams"></param>
		public void LevelEnded(LevelResult result, List<LogEventParameter> levelResultParams) {
			// Does nothing once the level log is cleared, so a repeated end call after the log is
			// closed has no effect.
			if (levelLog != null) {
				// The result is appended to the caller's own list, so the caller sees the extra
				// entry.
				levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelResult, result));
				levelLog.EndLevel(levelResultParams);

				//store levellog
				levelLog.EndLog();
				// Cleared before sending, so later trial and level calls become no-ops until the
				// next level starts.
				levelLog = null;

				//send logs 
				if (GameSettings.logging.sendLogs && GameSettings.onlineSettings.useServers && LaunchConfig.Instance.LogServerSettings != null &&
					GameSettings.logging.sendLogsAfterEachLevel) {

					// Runs only when sending logs, using servers, having log server settings and
					// sending after each level are all enabled. LogsSent is the completion
					// callback.
					LogServer.Instance.SendPlayerLogs(user.UserHandler.Instance.CurrentUser, player.PlayerHandler.CurrentPlayer, false, LogsSent);
				}
			}
		}

		void LogsSent(GraphoStatusCode result, User user, player.Player player) {
		}

		/// <summary>
		/// Game is calling this when scene starts.
		/// </summary>
		/// <param name="sceneName"></param>
		public void StartScene(string sceneName) {
			// Scenes are logged only while a player is selected. The session log is created on the
			// first such scene.
			if (player.PlayerHandler.IsPlayerSelected) {
				//for scene logging 
				if (sessionLog == null)
					StartSession();

				sessionLog.StartScene(sceneName);
			}
		}

		public GameLog CreateSession(long userID, player.Player player) {
			// The player's research code becomes the additional info.
			return CreateSession(userID, player.playerID, player.ResearchCode);
		}

		/// <summary>
		/// Overwrites sessionLog without ending any log already held there. StartSession avoids
		/// this by checking for null first.
		/// </summary>
		public GameLog CreateSession(long userID, long playerID, string additionalInfo = "") {
			sessionLog = GameLog.StartLog(
				GameLogType.Session,
				LaunchConfig.Instance.gameID,
				userID,
				playerID,
				additionalInfo
			);

			return sessionLog;
		}

		public void EndScene() {
			if (sessionLog != null) {
				sessionLog.EndScene();
				// The session log is saved locally at every scene end, not only on quit.
				sessionLog.SaveLocally(true);
			}
		}

		public void StartSession() {
			if (sessionLog == null)
				CreateSession(user.UserHandler.Instance.CurrentUser.UserID, player.PlayerHandler.CurrentPlayer);
		}

		/// <summary>
		/// The scene is closed first. An open level is then marked Quit with the AppQuit end type
		/// before QuitSession closes both logs.
		/// </summary>
		public void QuitGame() {
			if (sessionLog != null)
				sessionLog.EndScene();

			//this is not with every game quit
			if (levelLog != null) {
				var ps = new List<LogEventParameter>(2);
				ps.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelResult, LevelResult.Quit));
				ps.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.AppQuit));
				levelLog.EndLevel(ps);
			}
			QuitSession();
		}

		// Call when level and session need to be ended e.g. when game closed without finishing level
		public void QuitSession() {
			// The level log is closed before the session log, each after a Quit event. Both fields
			// end null, so a second call does nothing.
			if (levelLog != null) {
				levelLog.LogEvent(GameLogEventType.Quit);
				levelLog.EndLog();
				levelLog = null;
			}

			if (sessionLog != null) {
				sessionLog.LogEvent(GameLogEventType.Quit);
				sessionLog.EndLog();
				sessionLog = null;
			}
		}

		public void PauseGame(bool pauseStatus, PauseCause cause) {
			// Both open logs receive the same event with the cause's name.
			LogEventParameter eventParameter = new LogEventParameter("cause", cause.ToString());
			if (pauseStatus) {
				if (sessionLog != null) {
					sessionLog.LogEvent(GameLogEventType.PauseStart, eventParameter);
				}
				if (levelLog != null) {
					levelLog.LogEvent(GameLogEventType.PauseStart, eventParameter);
				}
			}
			else {
				if (sessionLog != null) {
					sessionLog.LogEvent(GameLogEventType.PauseEnd, eventParameter);
				}
				if (levelLog != null) {
					levelLog.LogEvent(GameLogEventType.PauseEnd, eventParameter);
				}
			}
		}

		public void LogTrialParameters(params LogEventParameter[] parameters) {
			// The cast selects the IList overload instead of calling this params overload again.
			LogTrialParameters((IList<LogEventParameter>) parameters);
		}

		public void LogTrialParameters(IList<LogEventParameter> parameters) {
			if (levelLog != null)
				levelLog.LogTrialParameters(parameters);
		}

		public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
			if (levelLog != null)
				levelLog.LogTrialEvent(eventType, parameters);
		}

		public void LogTrialEvent(GameLogEventType eventType, List<LogEventParameter> parameters) {
			if (levelLog != null)
				levelLog.LogTrialEvent(eventType, parameters);
		}

		public void LogLevelEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
			if (levelLog != null)
				levelLog.LogEvent(eventType, parameters);
		}

		public void LogLevelEvent(GameLogEventType eventType, List<LogEventParameter> parameters) {
			if (levelLog != null)
				levelLog.LogEvent(eventType, parameters);
		}

		public bool AddLevelEventParameter(GameLogEventType eventType, LogEventParameter eventParam, long timeStamp = -1) {
			if (levelLog != null)
				levelLog.AddParameterToExistingEvent(eventType, eventParam, timeStamp);
			return false;
		}

		public void LogSessionEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
			if (sessionLog != null)
				sessionLog.LogEvent(eventType, parameters);
		}

		public void TrialItemsClickable(bool value) {
			if (levelLog != null) {
				// true maps to TrialItemsSelectable and false to TrialItemsUnselectable.
				GameLogEventType eventTypes = value ? GameLogEventType.TrialItemsSelectable : GameLogEventType.TrialItemsUnselectable;
				levelLog.LogTrialEvent(eventTypes);
			}
		}

		public bool IsSessionActive() {
			return sessionLog != null;
		}

		public void AddExtraFileToLevelLog(System.IO.FileInfo file) {
			if (levelLog != null)
				levelLog.AddExtraFile(file);
		}
	}
}
