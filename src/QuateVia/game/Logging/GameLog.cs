/*
 * Records one play session or level as a tree of events, checks that they arrive in a valid order,
 * and writes the result as JSON into a zip in the player's unsynced-logs folder. A log is made
 * with StartLog, fed through StartScene, StartLevel, StartTrial, LogTrialEvent, EndTrial,
 * TrialFinished and EndLevel, then written by EndLog or SaveLocally. A trial is itself one entry
 * in the events list and holds its own sub-events and items, which ToJSON and EventToJSON turn
 * into nested arrays. eventStack and currentTrial are the shared state behind the order checks and
 * behind routing trial events. The static DeserializeToJSON and ChangePlayerID read a saved log
 * back and rewrite its player or research code.
 */
using QuateVia.adaptation;
using QuateVia.compression;
using QuateVia.files;
using QuateVia.levels;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.game.Logging
{
    public class GameLog
    {
        public const char ITEM_CONCAT_CHAR = '|';
        /// <summary>
        /// Key of the root events array, and the keys of each event's type and timestamp fields, as
        /// written by ToJSON and EventToJSON.
        /// </summary>
        public const string EVENTS_STR = "events";
        public const string EVENT_TYPE_STR = "eventType";
        public const string TIMESTAMP_STR = "timeStamp";
        public const string FAKED = "faked";
        public const string PAUSE_CAUSE = "cause";
        /// <summary>
        /// Parameter key that ItemSelected uses for the chosen item's logging name.
        /// </summary>
        public const string TRIAL_SELECTION = "selection";

        /// <summary>
        /// Written as the root "logVersion" field of every serialized log.
        /// </summary>
        private const int LOG_VERSION = 14;

        public long playerID { get; set; }
        
        /// <summary>
        /// Top-level events in the order they were logged. Events logged inside a trial go into
        /// that GameLogTrial's trialEvents instead of this list.
        /// </summary>
        public List<GameLogEvent> events = new List<GameLogEvent>();
        /// <summary>
        /// Chooses which ordering rules CheckExpectedEventType applies, whether ToJSON adds System
        /// Info, and the file name prefix. StartLevel changes it to Level.
        /// </summary>
        private GameLogType logType;
        /// <summary>
        /// Unix time in milliseconds, taken once in the constructor. It is the root "date" field
        /// and part of the file name, e.g. a Level log started at 1234 is saved as Level_1234.zip.
        /// </summary>
        private long startTime;
        /// <summary>
        /// Holds the open scope (SceneStart, LevelStart, TrialStart, TrialEnd, LevelEnd or Quit)
        /// that the next event is checked against. An empty stack reads as None.
        /// </summary>
        private Stack<GameLogEventType> eventStack = new Stack<GameLogEventType>();
        /// <summary>
        /// The trial that LogTrialEvent appends to. It is non-null from StartTrial until
        /// TrialFinished, and InTrial tests it.
        /// </summary>
        private GameLogTrial currentTrial;
        private long userID;
        private GameID gameID;
        private string researchCode;
        /// <summary>
        /// Stays null until AddExtraFile is called. These files are packed into the zip by SaveLog
        /// and then deleted.
        /// </summary>
        private List<FileInfo> extraFiles = null;
        /// <summary>
        /// Set by StartLevel and passed to each new GameLogTrial, which reads its level intention.
        /// </summary>
        private levels.GameLevel level;


        private GameLog()
        {

        }
        private GameLog(GameLogType logType, GameID gameID, long userID, long playerID, string researchCode)
        {
            this.logType = logType;
            this.userID = userID;
            this.gameID = gameID;
            this.playerID = playerID;
            this.researchCode = researchCode;
            startTime = DateTimeExtensions.UnixTimeStampMilliSeconds(DateTime.UtcNow);
        }


        /// <summary>
        /// The constructors are private, so this is how callers create a log. The start time is
        /// fixed at this call.
        /// </summary>
        public static GameLog StartLog(GameLogType logType, GameID gameID, long userID, long playerID, string researchCode)
        {
            GameLog log = new GameLog(logType, gameID, userID, playerID, researchCode);
            return log;
        }

        /// <summary>
        /// Saves the log as it stands. Open scenes, levels or trials are not closed here.
        /// </summary>
        public void EndLog()
        {
            SaveLocally(false);
        }


        /// <summary>
        /// Serializes the whole log again on every call. The target path comes from the current
        /// logType and startTime, so a log switched by StartLevel is saved under a Level_ name.
        /// </summary>
        public void SaveLocally(bool temporarySave)
        {
            JSONObject json = ToJSON();
            FileInfo unsynchedLogFile = GetLogFile();
            LogSaveParams savePars = new LogSaveParams(json, unsynchedLogFile);
            SaveLog(savePars, extraFiles);
        }

        /// <summary>
        /// Rewrites the owner fields of a saved log. A missing or empty file is left alone.
        /// newPlayerID 0 leaves the player unchanged, and a null newResearchCode leaves the
        /// research code unchanged.
        /// </summary>
        public static void ChangePlayerID(FileInfo logFile, long oldPlayerID, long newPlayerID, string oldResearchCode, string newResearchCode)
        {
            if (!logFile.Exists || logFile.Length <= 0)
            {
                return;
            }

            List<FileInfo> extras;

            // DeserializeToJSON throws for extensions other than .zip and .log, and that exception
            // is not caught here.
            JSONObject logRoot = DeserializeToJSON(logFile, out extras);

            bool changed = false;
            if (newPlayerID != 0)
            {
                var player = logRoot.GetField("player");
                // The player is replaced only when the stored value equals oldPlayerID. Parse
                // throws if the stored value is not a whole number.
                long oldPlayerIDFromLog = Int64.Parse(player.str);
                if (oldPlayerIDFromLog == oldPlayerID)
                {
                    // Stored as text, the same form ToJSON writes.
                    player.str = "" + newPlayerID;
                    changed = true;
                }
            }
            if (newResearchCode != null)
            {
                if (oldResearchCode == null)
                {
                    logRoot.AddField("researchCode", newResearchCode);
                }
                else
                {
                    // When the stored code differs from oldResearchCode it is kept.
                    var oldCodeField = logRoot.GetField("researchCode");
                    if (oldCodeField.str == oldResearchCode)
                    {
                        oldCodeField.str = newResearchCode;
                    }
                }
                // Set whenever a new code is given, even if the stored code did not match, so the
                // file is then rewritten with its content unchanged.
                changed = true;
            }
            if (changed)
            {
                // A .zip is updated in place, so other entries in it stay. Any other file is
                // deleted and rewritten as UTF-8 text, the encoding DeserializeToJSON reads it with.
                if (".zip".Equals(logFile.Extension, StringComparison.OrdinalIgnoreCase))
                {
                    byte[] buffer = new byte[4096];
                    try
                    {
                        // The whole archive is copied into memory so that ZipFile can update it
                        // there and the file can then be recreated from that buffer.
                        Stream stream = new FileStream(logFile.FullName, FileMode.Open);
                        using (MemoryStream zipStream = new MemoryStream())
                        {
                            StreamUtils.Copy(stream, zipStream, buffer);
                            stream.Close();
                            ZipFile zip = new ZipFile(zipStream);
                            string newLogContent = logRoot.ToString(true);
                            var newEntryContentBytes = ASCIIEncoding.UTF8.GetBytes(newLogContent);
                            using (MemoryStream newEntry = new MemoryStream(newEntryContentBytes, 0, newEntryContentBytes.Length))
                            {
                                zip.BeginUpdate();
                                // Same naming rule as SaveLog and DeserializeToJSON: the zip's
                                // base name plus ".log", e.g. Level_1234.zip holds Level_1234.log.
                                string logFileNameInsideZip = System.IO.Path.GetFileNameWithoutExtension(logFile.FullName) + ".log";
                                var staticFileSource = new CustomStaticDataSource(newEntry);
                                zip.Add(staticFileSource, logFileNameInsideZip);

                                zip.CommitUpdate();
                                zip.IsStreamOwner = false; // signal ICSharpCode to not close stream when closing zip file
                                zip.Close();

                                // Rewinds the updated in-memory archive so the copy below starts
                                // at its first byte.
                                zipStream.Position = 0;
                            }

                            // FileMode.Create truncates the file, so it ends up holding only the
                            // updated archive.
                            using (stream = new FileStream(logFile.FullName, FileMode.Create))
                            {
                                Array.Clear(buffer, 0, buffer.Length);
                                StreamUtils.Copy(zipStream, stream, buffer);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and not rethrown, so the method returns normally
                        // either way.
                        Debug.LogError("Exception while updating log zip: " + e);
                    }
                    finally
                    {
                        buffer = null;
                    }
                }
                else
                {
                    logFile.Delete();
                    logFile.Refresh();
                    LogSaveParams savePars = new LogSaveParams(logRoot, logFile);
                    File.WriteAllText(savePars.file.FullName, savePars.json.ToString(true), Encoding.UTF8);

                }

            }
        }

        /// <summary>
        /// Writes the JSON as the single .log entry named after the zip, together with any extra
        /// files. The extra files are deleted only if the zip exists afterwards.
        /// </summary>
        private static void SaveLog(LogSaveParams logSave, List<FileInfo> extraFiles)
        {
            string logString = logSave.json.ToString(true);
            string logEntryName = Path.GetFileNameWithoutExtension(logSave.file.FullName) + ".log";
            ZipFileCreator.CreateZip(logSave.file, logString, logEntryName, extraFiles);

            // Deletion errors are ignored. A file that cannot be deleted stays on disk and the
            // save still completes.
            try
            {
                if (extraFiles != null && extraFiles.Count > 0 && logSave.file.Exists)
                {
                    foreach (FileInfo file in extraFiles)
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception)
            {
            }

            ErrorLog.LogWithoutConsole("Log saved to " + logSave.file.FullName);

        }

        /// <summary>
        /// Each player has their own unsynced folder, so changing playerID before saving changes
        /// where the file goes.
        /// </summary>
        private FileInfo GetLogFile()
        {
            DirectoryInfo unsyncedLogDir = DataStorage.Instance.GetUnsynchedLogsDir(playerID);
            FileInfo logFile = new FileInfo(Path.Combine(unsyncedLogDir.FullName, GetLogFileName() + ".zip"));
            return logFile;
        }

        public string GetLogFileName()
        {
            return logType.ToString() + "_" + startTime;
        }

        /// <summary>
        /// In a Session log this requires an empty stack, so scenes cannot nest. In a Level log
        /// scene events are not checked.
        /// </summary>
        public void StartScene(string sceneName)
        {
            GameLogEvent sceneEvent = new GameLogEvent(GameLogEventType.SceneStart, new LogEventParameter("scene", sceneName));
            LogEvent(sceneEvent);
        }

        /// <summary>
        /// In a Session log this closes the open scene. An empty stack is tolerated here.
        /// </summary>
        public void EndScene()
        {
            LogEvent(GameLogEventType.SceneEnd);
        }

        /// <summary>
        /// Switches this log to Level for good. Because the type changes before the event is
        /// checked, LevelStart is checked under the Level rules, which expect an empty stack.
        /// </summary>
        public void StartLevel(levels.GameLevel level)
        {
            logType = GameLogType.Level;
            this.level = level;
            List<LogEventParameter> parameters = new List<LogEventParameter>();

            parameters.Add(new LogEventParameter("levelName", level.FullName));
            // An empty template is reported, but the event is still logged with that value.
            if (string.IsNullOrEmpty(level.templateName))
            {
                Debug.LogError("HOW THE HELL IS THE TEMPLATE NULL?");
            }

            parameters.Add(new LogEventParameter("template", level.templateName));
            parameters.Add(new LogEventParameter("module", level.moduleSettings.gameModule.ToString()));

            // The last argument of each GetModuleParam call is the fallback passed in for that
            // setting, e.g. ForceCorrect for wrong-answer feedback.
            var trialWrongFeedback = level.moduleSettings.GetModuleParam(
                QuateVia.ingame.BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                ingame.TrialWrongFeedback.ForceCorrect);
            var trialCorrectFeedback = level.moduleSettings.GetModuleParam(
                QuateVia.ingame.BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                ingame.TrialCorrectFeedback.ShowCorrect);
            var repeatSoundAfterWrong = level.moduleSettings.GetModuleParam(
                QuateVia.ingame.BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong,
                true);

            parameters.Add(new LogEventParameter("trialWrongFeedback", trialWrongFeedback.ToString()));
            parameters.Add(new LogEventParameter("trialCorrectFeedback", trialCorrectFeedback.ToString()));
            parameters.Add(new LogEventParameter("repeatSoundAfterWrong", repeatSoundAfterWrong.ToString()));

            // The following keys are written only when they differ from their default, so a
            // missing key means the default value.
            if (level.analysisSettings.levelIntention != LevelIntention.LEVEL)
            {
                parameters.Add(new LogEventParameter("levelIntention", level.analysisSettings.levelIntention.ToString()));
            }
            if (!string.IsNullOrEmpty(level.settings.analysisSettings.analysisType))
            {
                parameters.Add(new LogEventParameter("analysisType", level.analysisSettings.analysisType));
            }
            if (level.analysisSettings.analysisMethod != AnalysisMethod.Default)
            {
                parameters.Add(new LogEventParameter("analysisMethod", level.analysisSettings.analysisMethod.ToString()));
            }
            if (level.analysisSettings.contentType != ContentType.Undefined)
            {
                parameters.Add(new LogEventParameter("contentType", level.analysisSettings.contentType.ToString()));
            }

            GameLogEvent sceneEvent = new GameLogEvent(GameLogEventType.LevelStart, parameters);
            LogEvent(sceneEvent);
        }

        /**
         * <returns>
         * True if log event with corresponding type where found, else false.
         */
        public bool AddParameterToExistingEvent(GameLogEventType eventType, LogEventParameter levelParameter, long timeStamp = -1)
        {
            // Searches only top-level events, not events inside trials, and the first match wins.
            // A timeStamp of zero or less matches any event of that type. With LevelStart events
            // stamped 10 and 20, passing 20 adds the parameter to the second one, and passing -1
            // adds it to the first.
            for (int i = 0; i < events.Count; i++)
            {
                var log = events[i];
                if (log.eventType == eventType)
                {
                    if (timeStamp > 0 && log.timeStamp != timeStamp)
                    {
                        continue;
                    }
                    else
                    {
                        log.parameters.Add(levelParameter);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Throws unless this is a Level log. It closes any trial still open before logging
        /// LevelEnd.
        /// </summary>
        public void EndLevel(List<LogEventParameter> resultParams)
        {
            if (logType != GameLogType.Level)
            {
                throw new InvalidOperationException("Log type not Level");
            }
            // An open trial is first ended as Canceled, which leaves TrialEnd on top. The next
            // check then finishes it, so the stack is back to LevelStart when LevelEnd is checked.
            if (GetStackState() == GameLogEventType.TrialStart)
            {
                EndTrial(ingame.TrialResult.Canceled);
            }
            if (GetStackState() == GameLogEventType.TrialEnd)
            {
                TrialFinished();
            }

            LogEvent(GameLogEventType.LevelEnd, resultParams);
        }

        /// <summary>
        /// The list is created on first use. Duplicates are not filtered.
        /// </summary>
        internal void AddExtraFile(FileInfo file)
        {
            if (extraFiles == null)
            {
                extraFiles = new List<FileInfo>();
            }
            extraFiles.Add(file);
        }

        /// <summary>
        /// These overloads wrap their arguments in a GameLogEvent and log it at the top level,
        /// outside any trial.
        /// </summary>
        public void LogEvent(GameLogEventType eventType, IList<LogEventParameter> parameters)
        {
            GameLogEvent logEvent = new GameLogEvent(eventType, parameters);
            LogEvent(logEvent);
        }

        public void LogEvent(GameLogEventType eventType, LogEventParameter singleParam)
        {
            GameLogEvent logEvent = new GameLogEvent(eventType, singleParam);
            LogEvent(logEvent);
        }

        public void LogEvent(GameLogEventType eventType)
        {
            GameLogEvent logEvent = new GameLogEvent(eventType);
            LogEvent(logEvent);
        }

        /// <summary>
        /// Applies the ordering rules for the current logType and keeps eventStack in step with
        /// them. Event types not listed here pass without a check. A violation is logged here and
        /// is not passed to the caller.
        /// </summary>
        private void CheckExpectedEventType(GameLogEventType eventType)
        {
            try
            {
                if (logType == GameLogType.Session)
                {
                    switch (eventType)
                    {
                        case GameLogEventType.SceneStart:
                            ConfirmExpectedEventType(GameLogEventType.SceneStart, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.SceneStart);
                            break;
                        case GameLogEventType.SceneEnd:
                            // SceneEnd is accepted on an empty stack. The pop is guarded for that
                            // case.
                            ConfirmExpectedEventType(GameLogEventType.SceneEnd, GameLogEventType.SceneStart, true);
                            if (eventStack.Count > 0) eventStack.Pop();
                            break;
                        // Quit needs an empty stack and pushes Quit, so a later SceneStart fails
                        // its check.
                        case GameLogEventType.Quit:
                            ConfirmExpectedEventType(GameLogEventType.Quit, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.Quit);
                            break;
                        case GameLogEventType.LevelStart:
                            // Requires an open scene and pushes nothing, so the scene stays on
                            // top.
                            ConfirmExpectedEventType(GameLogEventType.LevelStart, GameLogEventType.SceneStart);
                            break;
                        default:
                            break;
                    }
                }
                else if (logType == GameLogType.Level)
                {
                    switch (eventType)
                    {
                        case GameLogEventType.LevelStart:
                            ConfirmExpectedEventType(GameLogEventType.LevelStart, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.LevelStart);
                            break;
                        case GameLogEventType.LevelEnd:
                            // After a successful check LevelStart is on top, so the pop is safe.
                            // The second check then requires that nothing was left beneath it.
                            ConfirmExpectedEventType(GameLogEventType.LevelEnd, GameLogEventType.LevelStart);
                            eventStack.Pop();
                            ConfirmExpectedEventType(GameLogEventType.None, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.LevelEnd);
                            break;
                        case GameLogEventType.TrialStart:
                            ConfirmExpectedEventType(GameLogEventType.TrialStart, GameLogEventType.LevelStart);
                            eventStack.Push(GameLogEventType.TrialStart);
                            break;
                        // Replaces TrialStart with TrialEnd, so events between EndTrial and
                        // TrialFinished still see the trial as ended.
                        case GameLogEventType.TrialEnd:
                            ConfirmExpectedEventType(GameLogEventType.TrialEnd, GameLogEventType.TrialStart);
                            eventStack.Pop();
                            eventStack.Push(GameLogEventType.TrialEnd);
                            break;
                        case GameLogEventType.TrialFinished:
                            // Popping TrialEnd brings LevelStart back to the top, ready for the
                            // next TrialStart.
                            ConfirmExpectedEventType(GameLogEventType.TrialFinished, GameLogEventType.TrialEnd);
                            eventStack.Pop();
                            break;
                        case GameLogEventType.Quit:
                            // Quit is valid only after LevelEnd, and it leaves the stack empty.
                            ConfirmExpectedEventType(GameLogEventType.Quit, GameLogEventType.LevelEnd);
                            eventStack.Pop();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                // By this point ConfirmExpectedEventType has cleared the stack, so checking starts
                // again from None.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Compares the top of the stack (None when empty) with the expected state. On a mismatch
        /// it clears the whole stack before throwing. With allowEmptyStack set, an empty stack
        /// passes whatever is expected. For example, TrialStart arriving while TrialEnd is on top
        /// empties the stack and throws.
        /// </summary>
        private void ConfirmExpectedEventType(GameLogEventType current, GameLogEventType expected, bool allowEmptyStack = false)
        {
            GameLogEventType currentState = GameLogEventType.None;

            if (eventStack.Count > 0)
            {
                currentState = eventStack.Peek();
            }
            else if (allowEmptyStack)
            {
                return;
            }

            if (currentState != expected)
            {
                eventStack.Clear();
                throw new InvalidOperationException(string.Format("Invalid log state, expecting {0} but got {1} when calling {2} in log type {3}", expected, currentState, current, logType));
            }
        }

        /// <summary>
        /// The check runs first, but the event is added even if it fails, because the failure is
        /// only logged.
        /// </summary>
        public void LogEvent(GameLogEvent logEvent)
        {
            CheckExpectedEventType(logEvent.eventType);
            events.Add(logEvent);
        }


        /// <summary>
        /// Throws unless this is a Level log. The trial is added to events before TrialStart, so
        /// TrialStart lands in the trial's own list. TrialStart's check needs LevelStart on top, so
        /// it fails if the previous trial was not finished.
        /// </summary>
        public void StartTrial()
        {
            if (logType != GameLogType.Level)
            {
                throw new InvalidOperationException("Log type is not Level");
            }
            GameLogTrial trialLog = new GameLogTrial(level);
            LogEvent(trialLog);
            currentTrial = trialLog;
            LogTrialEvent(GameLogEventType.TrialStart);
        }

        /// <summary>
        /// Requires an open trial and a non-null trial, and throws otherwise.
        /// </summary>
        public void LogTrialValues(Trial trial, List<TrialItem> items)
        {
            if (!InTrial())
            {
                throw new InvalidOperationException("Not in trial");
            }
            if (trial == null)
            {
                throw new ArgumentException("No trial");
            }
            currentTrial.LogTrialValues(trial, items);
        }

        /// <summary>
        /// Requires an open trial and at least one parameter.
        /// </summary>
        public void LogTrialParameters(IList<LogEventParameter> parameters)
        {
            if (!InTrial())
            {
                throw new InvalidOperationException("Not in trial");
            }
            if (parameters == null || parameters.Count <= 0)
            {
                throw new ArgumentException("No parameters");
            }
            currentTrial.AddParameters(parameters);
        }
        public bool InTrial()
        {
            return logType == GameLogType.Level && currentTrial != null;
        }

        /// <summary>
        /// TrialSelection has no ordering rule, so it only needs an open trial.
        /// </summary>
        public void ItemSelected(string itemLoggingName, bool correct)
        {
            GameLogEvent itemSelectedEvent = new GameLogEvent(GameLogEventType.TrialSelection, new LogEventParameter[]
                {
                    new LogEventParameter(TRIAL_SELECTION, itemLoggingName),
                    new LogEventParameter("correct", correct.ToString())
                });
            LogTrialEvent(itemSelectedEvent);
        }

        public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters)
        {
            GameLogEvent logEvent = new GameLogEvent(eventType, parameters);
            LogTrialEvent(logEvent);
        }
        public void LogTrialEvent(GameLogEventType eventType, List<LogEventParameter> parameters)
        {
            GameLogEvent logEvent = new GameLogEvent(eventType, parameters);
            LogTrialEvent(logEvent);
        }


        /// <summary>
        /// Outside a trial the event is dropped with an error and nothing is thrown. Unlike
        /// top-level LogEvent, the event is stored before its order check.
        /// </summary>
        public void LogTrialEvent(GameLogEvent logEvent)
        {
            if (!InTrial())
            {
                Debug.LogError(String.Format("Trying to log trial event {0} while not in trial! Scene: {1}", logEvent.eventType, SceneManager.GetActiveScene().name));
                return;
            }

            currentTrial.trialEvents.Add(logEvent);
            CheckExpectedEventType(logEvent.eventType);
        }

        /// <summary>
        /// currentTrial stays set, so more trial events can be logged until TrialFinished.
        /// </summary>
        public void EndTrial(QuateVia.ingame.TrialResult trialResult)
        {
            LogTrialEvent(GameLogEventType.TrialEnd, new LogEventParameter("trialResult", trialResult.ToString()));
        }

        /// <summary>
        /// currentTrial is cleared even if the TrialFinished event was dropped.
        /// </summary>
        public void TrialFinished()
        {
            LogTrialEvent(GameLogEventType.TrialFinished);
            currentTrial = null;
        }

        /// <summary>
        /// Each event becomes a flat object: eventType, timeStamp as text, then one field per
        /// parameter. A GameLogTrial also gets "trialItems" and "trialEvents" arrays, and its
        /// sub-events are converted by recursion. Empty lists produce no field.
        /// </summary>
        private static JSONObject EventToJSON(GameLogEvent logEvent)
        {
            JSONObject eventJson = new JSONObject(JSONObject.Type.OBJECT);
            eventJson.AddField(EVENT_TYPE_STR, logEvent.eventType.ToString());
            eventJson.AddField(TIMESTAMP_STR, logEvent.timeStamp.ToString());
            if (logEvent.parameters != null && logEvent.parameters.Count > 0)
            {
                foreach (LogEventParameter param in logEvent.parameters)
                {
                    eventJson.AddField(param.key, param.value);
                }
            }
            if (logEvent is GameLogTrial)
            {
                GameLogTrial trial = (GameLogTrial)logEvent;
                if (trial.trialLogItems != null && trial.trialLogItems.Count > 0)
                {
                    JSONObject trialItemsJSON = new JSONObject(JSONObject.Type.ARRAY);

                    for (int i = 0; i < trial.trialLogItems.Count; i++)
                    {
                        GameLogTrial.TrialLogItem item = trial.trialLogItems[i];
                        trialItemsJSON.Add(GetJSONItem(item));
                    }

                    eventJson.AddField("trialItems", trialItemsJSON);
                }

                if (trial.trialEvents != null && trial.trialEvents.Count > 0)
                {
                    JSONObject trialEventsJSON = new JSONObject(JSONObject.Type.ARRAY);

                    for (int i = 0; i < trial.trialEvents.Count; i++)
                    {
                        GameLogEvent subEvent = trial.trialEvents[i];
                        trialEventsJSON.Add(EventToJSON(subEvent));
                    }

                    eventJson.AddField("trialEvents", trialEventsJSON);
                }
            }

            return eventJson;
        }

        /// <summary>
        /// Optional fields are omitted when null. "target" is written only when true, so its
        /// absence means false.
        /// </summary>
        private static JSONObject GetJSONItem(GameLogTrial.TrialLogItem item)
        {
            JSONObject itemJSON = new JSONObject(JSONObject.Type.OBJECT);
            itemJSON.AddField("name", item.name);
            if (item.text != null)
            {
                itemJSON.AddField("text", item.text);
            }
            if (item.image != null)
            {
                itemJSON.AddField("image", item.image);
            }
            if (item.type != null)
            {
                itemJSON.AddField("type", item.type);
            }
            if (item.target)
            {
                itemJSON.AddField("target", true);
            }

            return itemJSON;
        }

        /// <summary>
        /// Returns the research code when it is non-empty, otherwise the player ID as text. An
        /// empty code falls back to the ID.
        /// </summary>
        public string GetPlayerLogServerIdentifier()
        {
            if (researchCode != null && researchCode.Length > 0)
            {
                return researchCode;
            }
            return playerID.ToString();
        }

        /// <summary>
        /// Builds a new tree on each call. The ids and the date are written as text, and logType as
        /// its integer value.
        /// </summary>
        public JSONObject ToJSON()
        {
            JSONObject logRoot = new JSONObject(JSONObject.Type.OBJECT);
            logRoot.AddField("logVersion", LOG_VERSION);
            logRoot.AddField("logType", (int)logType);
            logRoot.AddField("date", startTime.ToString(CultureInfo.InvariantCulture));
            logRoot.AddField("gameID", gameID.ToString());

            logRoot.AddField("versionCode", QuateVia.VersionInfo.Instance.versionCode);
            logRoot.AddField("user", userID.ToString());
            logRoot.AddField("player", playerID.ToString());
            if (researchCode != null)
            {
                logRoot.AddField("researchCode", researchCode);
            }
            // Only Session logs carry device info. A log switched to Level by StartLevel leaves it
            // out.
            if (logType == GameLogType.Session)
            {
                JSONObject systemInfoJSON = new JSONObject(JSONObject.Type.OBJECT);
                LogFields(systemInfoJSON, GetSystemInfo());
                logRoot.AddField("System Info", systemInfoJSON);
            }



            JSONObject eventsJSON = new JSONObject(JSONObject.Type.ARRAY);
            logRoot.AddField(EVENTS_STR, eventsJSON);

            for (int i = 0; i < events.Count; i++)
            {
                GameLogEvent logEvent = events[i];
                JSONObject logEventJSON = EventToJSON(logEvent);
                eventsJSON.Add(logEventJSON);
            }

            return logRoot;
        }

        private void LogFields(JSONObject logRoot, IList<LogEventParameter> fields)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                logRoot.AddField(fields[i].key, fields[i].value);
            }
        }

        /// <summary>
        /// Values are read from Unity when this is called, not when the log started.
        /// </summary>
        public static LogEventParameter[] GetSystemInfo()
        {
            return new LogEventParameter[]
            {
                new LogEventParameter("devicePlatform", Application.platform.ToString()),
                new LogEventParameter("buildPlatform", VersionInfo.Instance.platform.ToString()),
                new LogEventParameter("deviceModel", SystemInfo.deviceModel),
                new LogEventParameter("OS", SystemInfo.operatingSystem),
                new LogEventParameter("OS RAM", SystemInfo.systemMemorySize.ToString()),
                new LogEventParameter("CPU", SystemInfo.processorType),
                new LogEventParameter("GPU", SystemInfo.graphicsDeviceName),
                new LogEventParameter("GPU RAM", SystemInfo.graphicsMemorySize.ToString())
            };
        }


        /// <summary>
        /// Returns None when the stack is empty. EndLevel uses it to decide how to close an open
        /// trial.
        /// </summary>
        public GameLogEventType GetStackState()
        {
            if (eventStack.Count > 0)
            {
                return eventStack.Peek();
            }
            return GameLogEventType.None;
        }

        /// <summary>
        /// Reads the entry named after the zip's base name from a .zip, or reads a .log file as
        /// UTF-8 text, and throws for any other extension. extraFiles is always returned as null.
        /// </summary>
        public static JSONObject DeserializeToJSON(FileInfo logFile, out List<FileInfo> extraFiles)
        {
            string serializedLog = null;
            extraFiles = null;

            if (".zip".Equals(logFile.Extension, StringComparison.OrdinalIgnoreCase))
            {
                string logEntryName = Path.GetFileNameWithoutExtension(logFile.FullName) + ".log";
                serializedLog = ZipFileExtractor.ReadZipAsString(logFile, logEntryName);
            }
            else if (".log".Equals(logFile.Extension, StringComparison.OrdinalIgnoreCase))
            {
                using (StreamReader reader = new StreamReader(logFile.OpenRead(), Encoding.UTF8))
                {
                    serializedLog = reader.ReadToEnd();
                }
            }
            else
            {
                throw new InvalidOperationException("Invalid file extension, " + logFile.FullName);
            }

            var log = new JSONObject(serializedLog, false);
            return log;
        }

        /// <summary>
        /// Pairs the serialized tree with its target file for SaveLog and ChangePlayerID.
        /// </summary>
        private class LogSaveParams
        {

            public JSONObject json;
            public FileInfo file;

            public LogSaveParams(JSONObject json, FileInfo file)
            {
                this.json = json;
                this.file = file;
            }
        }

        /// <summary>
        /// Lets ZipFile.Add take an entry from an in-memory stream. The constructor rewinds it so
        /// the entry is read from the start, and each GetSource call returns that same stream.
        /// </summary>
        public class CustomStaticDataSource : IStaticDataSource
        {
            private Stream _stream;
            public CustomStaticDataSource(Stream inputStream)
            {
                _stream = inputStream;
                _stream.Position = 0;
            }

            public Stream GetSource()
            {
                return _stream;
            }
        }
    }
}
