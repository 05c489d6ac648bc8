/*
 * A singleton log connection that uploads a registered player's local log files and downloads logs
 * from the server, built on the GraphoServerConnection base whose queueing, sending and fetching
 * helpers it calls. CreateNewInstance shuts down any previous instance, stores the launch config
 * and its log server settings, and hands the new object to SetupConnection. SendLogs first makes
 * sure the user holds a player token with rights for the player, fetching one through GameServer
 * and re-entering itself, then sends all local log files in batches. GetLogs and GetLogsResearch
 * skip downloading when a cursor is given and the server's newest log has already been downloaded.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace QuateVia.connection
{
    public class LogServer : GraphoServerConnection.ILogServer
    {
        static LogServer connection = null;
        /// <summary>
        /// A batch size of 200 KiB (204800 bytes), passed to the base send call.
        /// </summary>
        const int LOG_BATCH_BYTES = 1024 * 200;

        const string settingsFileName = "LogSettings.ini";

        /// <summary>
        /// Both folder names go to the base send call; GetLogs also downloads into the player's
        /// synched folder.
        /// </summary>
        string unsynchedFolder = "logs_unsynched";
        string synchedFolder = "logs_synched";

        public LogServer()
        {
        }


        /// <summary>
        /// Protocol version 2.
        /// </summary>
        protected override int ProtocolVersion { get {return 2;  } }
        public static LogServer Instance { get {return connection; } }
        public static bool hasInstance { get { return connection != null;  } }

        public static bool ConnectionAvailable { get { return connection != null && connection.ServerConnectionAvailable;  } }

        public static void CreateNewInstance(LaunchConfig config)
        {
            if(connection != null)
            {
                // Waits for the previous instance to finish before the static reference is
                // replaced.
                connection.ShutDownAndWaitToFinish();
            }

            ErrorLog.LogWithoutConsole("Creating log server instance to " + config.LogServerSettings.ServerURL + ", server game ID " + config.gameID);
            connection = new LogServer();
            connection.config = config;
            connection.serverSettings = config.LogServerSettings;
            GraphoServerConnection.SetupConnection(connection);
        }

        //needs to be done for registered player only, if a new log file is found meaning that previous one should contain all proper data
        public bool SendPlayerLogs(QuateVia.user.User user, QuateVia.player.Player player, bool includeSessionLogs, GraphoServerConnection.SendLogsCallback callback)
        {
            // Returns true only when a send was queued; the outcome arrives later through the
            // callback.
            if(player.IsRegistered)
            {
                if(player.HasUnSynchedLogs(includeSessionLogs))
                {

                    QueueNetworkCall(() => { SendLogs(user, player, callback, includeSessionLogs); }, 10);
                    return true;
                }
            }

            return false;

        }



        //must take the player because of the includeSessionLogs -parameter
        public void SendLogs(QuateVia.user.User user, QuateVia.player.Player player, GraphoServerConnection.SendLogsCallback callback, bool includeSessionLogs)
        {

            //log has to be done only for a registered player, token needed
            GameServer.GetPlayerTokenCallback tryTokenCallback = (GraphoStatusCode result, QuateVia.user.User callbackUser) =>
            {
                if(result == GraphoStatusCode.OK)
                {
                    // Rights are checked again before recursing, so a fetched token that still
                    // lacks rights ends the attempt instead of fetching again.
                    if(!user.playerToken.HasRightsForPlayer(player.playerID))
                    {
                        Debug.LogError("Trying to send logs for player " + player.playerID + " but token doesn't have rights for it");
                        if(callback != null)
                        {
                            // The callback runs on the main thread and receives the OK status of
                            // the token fetch, although no logs were sent.
                            Loom.QueueOnMainThread(() => { callback.Invoke(result, callbackUser, player); });
                        }
                        return;
                    }
                    SendLogs(callbackUser, player, callback, includeSessionLogs);
                }
                else
                {
                    Debug.Log("Couldn't get player token to send logs of player " + player.playerID + ": " + result);
                    if(callback != null)
                    {
                        Loom.QueueOnMainThread(() => { callback.Invoke(result, callbackUser, player); });
                    }
                }
            };

            // Without a usable token the send stops here and resumes from tryTokenCallback once a
            // token arrives.
            if(user.playerToken == null || !user.playerToken.HasRightsForPlayer(player.playerID))
            {


                GameServer.Instance.GetPlayerToken(user, tryTokenCallback);
                return;
            }


            HashSet<FileInfo> sendLogs = new HashSet<FileInfo>();

            FileInfo[] logFiles = player.GetLocalLogFiles(includeSessionLogs);

            // With no local files, an empty set is still passed to the send call.
            if(logFiles != null && logFiles.Length > 0)
            {
                foreach(FileInfo f in logFiles)
                {
                    sendLogs.Add(f);
                }
            }

            SendLogs(GraphoServerCommands.SEND_LOGS_V2, sendLogs, (GraphoStatusCode result, QuateVia.user.User u, QuateVia.player.Player p) =>
                     {
                         // An expired or invalid token restarts SendLogs from the beginning
                         // instead of reporting to the caller; the original callback is carried
                         // along.
                         if(result == GraphoStatusCode.ExpiredPlayerToken || result == GraphoStatusCode.InvalidPlayerToken)
                         {
                             SendLogs(user, player, callback, includeSessionLogs);
                         }
                         else if(callback != null)
                         {
                             // This callback is invoked directly, not through
                             // Loom.QueueOnMainThread as on the token-failure paths.
                             callback.Invoke(result, u, p);
                         }
                     },
                     player, unsynchedFolder, synchedFolder, false,
                     QuateVia.user.UserHandler.Instance.CurrentUser, user.playerToken, LOG_BATCH_BYTES);
        }


        public static bool InstanceProcessing { get {return connection != null && connection.IsProcessing;  } }

        /// <summary>
        /// Only clears the static reference, so Instance and hasInstance then report no connection.
        /// </summary>
        public override void ShutDown()
        {
            connection = null;
        }

        public override void GetLogs(QuateVia.player.Player player, string cursor, GraphoServerConnection.ILogServer.GetLogsCallback callback, BoolDelegate logDownloadUpdate = null)
           
        {

            // Skipping requires a non-null cursor, a downloaded log at least as new as the
            // server's, and a non-zero server timestamp; a null cursor always downloads.
            if(cursor != null)
            {
                if(player.LatestDownloadedLog >= player.LatestLogOnServer)
                {
                    if(player.LatestLogOnServer.Ticks > 0)
                    {
                        Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.NoNeedToDownloadLogs, player, null); });
                        return;
                    }
                }
            }

            int limit = 400;
            var dir = QuateVia.files.DataStorage.Instance.GetPlayerGameDir(player.playerID, synchedFolder);
            var downloadedLogs = new List<FileInfo>();
            // Downloads into the player's synched folder using the current user's player token.
            GetLogsInternal(player, downloadedLogs, cursor, callback, logDownloadUpdate, limit, GraphoServerCommands.GET_LOGS_V2, false, dir, QuateVia.user.UserHandler.Instance.CurrentUser.playerToken, 0, 100);
        }

        public void GetLogsResearch(QuateVia.player.Player player, DirectoryInfo downloadDir, string cursor, GraphoServerConnection.ILogServer.GetLogsCallback callback, BoolDelegate logDownloadUpdate = null, QuateVia.user.User.PlayerToken playerToken = null)
        {
            if (cursor != null)
            {
                if (player.LatestDownloadedLog >= player.LatestLogOnServer)
                {
                    if (player.LatestLogOnServer.Ticks > 0)
                    {
                        Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.NoNeedToDownloadLogs, player, null); });
                        return;
                    }
                }
            }

            int limit = 400;
            var downloadedLogs = new List<FileInfo>();
            // Differs from GetLogs only in the caller-chosen directory and token and in passing
            // int.MaxValue where GetLogs passes 100.
            GetLogsInternal(player, downloadedLogs, cursor, callback, logDownloadUpdate, limit, GraphoServerCommands.GET_LOGS_V2, false, downloadDir, playerToken, 0, int.MaxValue);
        }
    }

}
