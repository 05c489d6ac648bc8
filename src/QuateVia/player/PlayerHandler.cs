/*
 * Keeps track of the current player and manages player records. It loads, caches, saves, lists and
 * deletes player files in local storage, and syncs game state and logs with the game and log
 * servers. Setting CurrentPlayer or calling ExitPlayer goes through OnPlayerChanged, which resets
 * the session play times and raises PlayerChangedEvent. Loaded players are cached by ID through
 * weak references, so LoadPlayer can return the same instance again. Registration either creates a
 * purely local player or queues a server call, then moves the player to the server-issued ID and
 * updates the user's player groups. Most server-facing methods queue work through GameServer or
 * LogServer and report back through callbacks, some of them marshalled with
 * Loom.QueueOnMainThread.
 */
using QuateVia.adaptation;
using QuateVia.connection;
using static QuateVia.connection.GraphoServerConnection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.playerselector;
using QuateVia.stringutils;
using QuateVia.ui.menus;
using QuateVia.user;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Analytics;
using Localization;

namespace QuateVia.player
{
    /// <summary>
    /// Every member is static, so the current player, the cache and the events are shared across
    /// the whole process.
    /// </summary>
    public class PlayerHandler
    {
        /// <summary>
        /// ID 0 marks the test player. IsPlayerSelected treats it as no selection, SavePlayerToDisk
        /// replaces it with a temp ID before writing, and GetAllPlayerIDs treats a directory whose
        /// name parses to 0 as invalid.
        /// </summary>
        public const int TEST_PLAYER_ID = 0;
        private static Player _currentPlayer;
        /// <summary>
        /// Maps player ID to a weak reference, so the cache never keeps a Player alive by itself.
        /// LoadPlayer removes dead entries when it meets them.
        /// </summary>
        private static Dictionary<long, WeakReference> loadedPlayers = new Dictionary<long, WeakReference>();
        /// <summary>
        /// Raised by DeletePlayer, but only when the player's directory existed and was removed.
        /// </summary>
        public static PlayerDeletedListener PlayerDeletedEvent;
        /// <summary>
        /// Raised by OnPlayerChanged after the session times have been replaced, so handlers
        /// already see the new CurrentPlayerSessionTimes.
        /// </summary>
        public static DefaultDelegate PlayerChangedEvent;
        /// <summary>
        /// Created lazily by GetTestPlayer, and the same instance is reused afterwards.
        /// </summary>
        private static Player testPlayer;
        /// <summary>
        /// Holds a fresh SessionPlayTimes for every non-null player change, and null while no
        /// player is set.
        /// </summary>
        private static SessionPlayTimes _currentPlayerSessionTimes;

        /// <summary>
        /// On success, newResearchCode is the code that finally validated. On failure or cancel, it
        /// is null.
        /// </summary>
        public delegate void LocalCodeValidationResult(bool result, Player player, string newResearchCode);
        public delegate void SendPlayerDataCallback(Player player);

        public static SessionPlayTimes CurrentPlayerSessionTimes {
            get { return _currentPlayerSessionTimes; }
        }

        public static Player CurrentPlayer
        {
            get
            {
                return _currentPlayer;
            }

            // The setter dereferences value, so assigning null throws. ExitPlayer clears the
            // player by writing the field directly instead.
            set
            {
                _currentPlayer = value;
                ErrorLog.currentPlayerID = value.playerID;
                // Negative IDs are the temp IDs from GetUniqueTempPlayerID. For example, ID 42
                // gives "registered_42" and ID -5 gives "unregistered_-5". The test player's ID 0
                // counts as registered.
                string prefix = "registered";
                if(value.playerID < 0)
                {
                    prefix = "unregistered";
                }
                // The analytics calls are queued rather than run inline, so they can run after
                // OnPlayerChanged below has already fired.
                Loom.QueueOnMainThread(() => {
                    Analytics.SetUserId(prefix+"_" + value.playerID);
                    // Any gender other than boy is reported as Female.
                    Analytics.SetUserGender(value.gender == Gender.boy ? UnityEngine.Analytics.Gender.Male : UnityEngine.Analytics.Gender.Female);
                });
                OnPlayerChanged();
            }
        }

        /// <summary>
        /// Goes through the CurrentPlayer setter, so analytics, the session times and
        /// PlayerChangedEvent all update as for a real player.
        /// </summary>
        public static void SetTestPlayer()
        {
            CurrentPlayer = GetTestPlayer();
        }

        /// <summary>
        /// The test player is read-only and excluded from analysis. SendPlayerDataToServer skips it
        /// because IsTestPlayer is set.
        /// </summary>
        public static Player GetTestPlayer()
        {
            if(testPlayer == null)
            {
                testPlayer = new Player(TEST_PLAYER_ID);
                testPlayer.playerName = "test";
                testPlayer.readOnly = true;
                testPlayer.excludedFromAnalysis = true;
            }
            return testPlayer;
        }

        /// <summary>
        /// Saves to disk before the current player is cleared. The reference is captured first
        /// because the upload at the end happens after _currentPlayer is already null.
        /// </summary>
        public static void ExitPlayer()
        {
            PlayerDataSaver.Instance.SaveToDisk();
            Player lastPlayer = _currentPlayer;
            if (_currentPlayer != null)
                _currentPlayer = null;
            // Listeners and the map screen are notified before the server upload is queued.
            OnPlayerChanged();
			QuateVia.levelselector.map.MapScreen.PlayerChanged();

            // A null lastPlayer, when no player was set, is ignored inside SendPlayerDataToServer.
            SendPlayerDataToServer(lastPlayer);
        }

        /// <summary>
        /// Does nothing for null or test players, for a missing or local user, for unregistered
        /// players, or when servers are disabled. The game-state upload and the log upload are
        /// checked separately, so logs can still be queued when the game server is unavailable.
        /// </summary>
        public static void SendPlayerDataToServer(Player player)
        {
            if (player == null || player.IsTestPlayer)
                return;

            if(QuateVia.user.UserHandler.Instance.CurrentUser == null || QuateVia.user.UserHandler.Instance.CurrentUser.isLocal || !player.IsRegistered || !QuateVia.game.GameSettings.onlineSettings.useServers)
                return;

            if(GameServer.ConnectionAvailable)
            {
                SendPlayerData(player);
            }

            if(GameSettings.logging.sendLogs && LogServer.ConnectionAvailable)
            {
                // The session-inactive flag is read when the queued call runs, not when it is
                // queued.
                LogServer.Instance.QueueNetworkCall(delegate() {
                    bool sessionInactive = !GameLogger.instance.IsSessionActive();
                    LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, player, null, sessionInactive);
                }, 10);
            }
        }

        /// <summary>
        /// Checks only that a non-local user exists. It does not check for test or unregistered
        /// players the way SendPlayerDataToServer does. The callback runs whether or not the calls
        /// succeed. It is invoked directly, not through Loom.
        /// </summary>
        public static void SendPlayerData(Player player, bool forceUpdate = false, SendPlayerDataCallback callback = null)
        {
            if(QuateVia.user.UserHandler.Instance.CurrentUser == null || QuateVia.user.UserHandler.Instance.CurrentUser.isLocal)
                return;
        
            GameServer.Instance.QueueNetworkCall(delegate (){
                try
                {
                    // If SetGameState throws, SendMinilogs is skipped, but the catch block still
                    // invokes the callback.
                    GameServer.Instance.SetGameState(player, PlayerGameStateUpdated, forceUpdate);

                    GameServer.Instance.SendMinilogs(player, null);

                    if(callback != null)
                    {
                        callback(player);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (callback != null)
                    {
                        callback(player);
                    }
                }
            }, 20);
        }

        /// <summary>
        /// Acts only on GameStateConflict. Every other result is just logged.
        /// </summary>
        private static void PlayerGameStateUpdated(GraphoStatusCode result, Player player,
            int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints,
            int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
        {
            Debug.Log("Set game state " + player.playerID + " result: " + result);

            if (result == GraphoStatusCode.GameStateConflict)
            {
                // A tie goes to the local data. With 120 points locally and 120 on the server,
                // local data is reloaded and re-sent with force set to true. With 100 locally and
                // 150 on the server, the server state is fetched instead.
                if (localGraphoPoints >= serverGraphopoints)
                {
                    Debug.Log("Local data is better, send it to server.");
                    player.LoadLocalData();
                    GameServer.Instance.QueueNetworkCall(delegate ()
                    {
                        // The re-send uses this same method as its callback, so a further conflict
                        // result is handled again here.
                        GameServer.Instance.SetGameState(player, PlayerGameStateUpdated, true);
                    }, 20);
                }
                else
                {
                    Debug.Log("Server data is better, load it from server.");
                    GameServer.Instance.QueueNetworkCall(delegate ()
                    {
                        GameServer.Instance.GetGameState(player, delegate (GraphoStatusCode gameStateResult, Player updatedPlayer)
                        {
                        });
                    }, 20);

                    // The player selector opens right away, without waiting for the queued fetch.
                    // This happens only when the conflicting player is the current one.
                    if(Application.isPlaying && CurrentPlayer != null && CurrentPlayer.playerID == player.playerID)
                    {
                        Debug.Log("We've found out that there's newer data for this player on the server, we're quitting and letting the player start over");
                        PlayerSelector.StartPlayerSelector();
                    }

                }
            }
        }

        /// <summary>
        /// A new SessionPlayTimes is created even when the same player is assigned again, so any
        /// time already recorded is dropped.
        /// </summary>
        private static void OnPlayerChanged()
        {
            if(_currentPlayer != null)
            {
                _currentPlayerSessionTimes = new SessionPlayTimes();
            }
            else
            {
                _currentPlayerSessionTimes = null;
            }

            if(PlayerChangedEvent != null)
                PlayerChangedEvent();
        }

        /// <summary>
        /// False when no player is set and also when the test player is active.
        /// </summary>
        public static bool IsPlayerSelected
        {
            get { return _currentPlayer != null && _currentPlayer.playerID != TEST_PLAYER_ID; }
        }

        /// <summary>
        /// Scans the player directories and returns their IDs. It returns null if the players
        /// directory is missing, and an empty list if it has no subdirectories. The scan has side
        /// effects: invalid directories are renamed and it may block for 200 ms. With Onlylocal
        /// set, only negative IDs, which are the unregistered temp players, are returned.
        /// </summary>
        public static IList<long> GetAllPlayerIDs(bool Onlylocal)
        {
            DirectoryInfo playersDir = DataStorage.Instance.GetPlayersDir();
            if (playersDir == null || !playersDir.Exists) {
                return null;
            }
            
            DirectoryInfo[] playerDirs = playersDir.GetDirectories ();

            List<long> playerIDs = new List<long>();

            if(playerDirs != null && playerDirs.Length > 0)
            {
                for (int i = 0; i < playerDirs.Length; i++)
                {
                    DirectoryInfo playerDir = playerDirs[i];

                    // Directories already renamed aside with a .bak suffix are ignored.
                    if(playerDir.Name.EndsWith(".bak"))
                    {
                        continue;
                    }

                    long playerID = StringParser.GetLong(playerDir.Name);
                    // A name that StringParser.GetLong turns into 0 is treated as invalid and
                    // renamed. A failed rename is logged and the scan continues.
                    if (playerID == 0)
                    {
                        try
                        {
                            string newName = FileOperations.GetBakFileName(playerDir.FullName);
                            Debug.LogError(string.Format("Invalid player directory name, renaming player directory {0} to {1}", playerDir.FullName, newName));
                            playerDir.MoveTo(newName);
                            playerDir.Refresh();
                        }
                        catch(Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    else
                    {
                        // The player file is expected inside the directory under the name
                        // "<id>.player". If it is missing, the code waits once and checks again
                        // before giving up on the directory.
                        FileInfo playerFile = GetPlayerFile(playerID);
                        if(!playerFile.Exists)
                        {
                            //Try again after a short while - race condition?
                            Thread.Sleep(200);
                            playerFile.Refresh();
                        }
                        if (!playerFile.Exists)
                        {
                            try
                            {
                                string newName = FileOperations.GetBakFileName(playerDir.FullName);
                                Debug.LogWarning(string.Format("Could not find player file {0} in player directory {1}, renaming to {2}", 
                                    playerFile.Name, playerDir.FullName, newName));
                                playerDir.MoveTo(newName);
                                playerDir.Refresh();
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                        else if(!Onlylocal || playerID < 0)
                        {
                            //Player file found - add ID
                            playerIDs.Add(playerID);
                        }
                    }
                }
            }

            return playerIDs;
        }

        public static IList<long> GetAllLocalPlayerIDs()
        {
            return GetAllPlayerIDs(true);
        }

        /// <summary>
        /// Temp IDs are the negated current tick count, so they are always negative and count as
        /// unregistered and local. The loop retries while a matching file exists. After 50
        /// collisions, the 51st attempt throws.
        /// </summary>
        public static long GetUniqueTempPlayerID()
        {
            long tmpID = 0;
            FileInfo tmpFile;
            int attempts = 0;

            do
            {
                tmpID = -DateTime.Now.Ticks;
                tmpFile = DataStorage.Instance.GetPlayerFile(tmpID, tmpID.ToString());
                if (++attempts > 50)
                {
                    throw new Exception("Could not get temp ID");
                }
            }
            while(tmpFile.Exists);

            return tmpID;
        }

        /// <summary>
        /// Clears only the weak cache. The current player and the test player are untouched.
        /// </summary>
        public static void ClearCacheForTesting()
        {
            loadedPlayers.Clear();
        }

        /// <summary>
        /// Returns the cached instance if it is still alive, otherwise reads and deserializes the
        /// player file and caches the result. Returns null for a missing or empty file and for a
        /// failed read. Callers must handle null.
        /// </summary>
        internal static Player LoadPlayer(long playerID)
        {
            WeakReference playerReference = null;
            if (loadedPlayers.TryGetValue(playerID, out playerReference))
            {
                if (playerReference.IsAlive)
                {
                    return (Player)playerReference.Target;
                }
                else
                {
                    // The dead entry is removed, and the file is read again below.
                    loadedPlayers.Remove(playerID);
                }
            }

            FileInfo playerFile = GetPlayerFile(playerID);
            try
            {
                if (playerFile.Exists && playerFile.Length > 0)
                {
                    byte[] playerBytes = FileOperations.ReadBinaryFileBytesAuto(playerFile);
                    Player player = new Player();
                    player.Deserialize(playerBytes);
                    // Caching here means later LoadPlayer calls for this ID share the instance
                    // while something else still references it.
                    CachePlayer(player);
                    return player;
                }
                else
                {
                    Debug.LogWarning(playerFile.FullName + " not found");
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // A file that fails to deserialize is moved to a .bak name so it is not read
                // again. Any failure of that rename is swallowed.
                if(playerFile != null && playerFile.Exists)
                {
                    try
                    {
                        string newName = FileOperations.GetBakFileName(playerFile.FullName);
                        Debug.LogError(string.Format("Could not deserialize player {0}, renaming file {1} to {2}",
                            playerID, playerFile.FullName, newName));
                        playerFile.MoveTo(newName);
                    }
                    catch(Exception)
                    {
                    }
                }
                else
                {
                    Debug.LogError("No player file found for ID " + playerID);
                }
                return null;
            }
        }

        /// <summary>
        /// Replaces any existing entry for the same ID.
        /// </summary>
        public static void CachePlayer(Player player)
        {
            loadedPlayers[player.playerID] = new WeakReference(player);
        }

        /// <summary>
        /// Does nothing unless the player's directory exists. When it does, the directory is
        /// deleted, the player is removed from all of the current user's groups plus the default
        /// and archived groups, and PlayerDeletedEvent is raised. A group is saved only if
        /// RemovePlayer reports a change.
        /// </summary>
        internal static void DeletePlayer(Player player)
        {
            if (player == null) return;

            DirectoryInfo playerDir = DataStorage.Instance.GetPlayerDir(player.playerID);
            if (playerDir.Exists)
            {
                FileOperations.DelTree(true, playerDir);
                User user = QuateVia.user.UserHandler.Instance.CurrentUser;
                if (user != null)
                {
                    Debug.Log("Deleting player " + player.playerName + " from user " + user.UserName);
                    List<PlayerGroup> playerGroups = user.GetAllPlayerGroups();
                    foreach (PlayerGroup playerGroup in playerGroups)
                    {
                        if (playerGroup.RemovePlayer(player.playerID))
                        {
                            playerGroup.SaveToFile();
                        }
                    }

                    PlayerGroup defGroup = user.LoadDefaultGroup();
                    if (defGroup != null && defGroup.RemovePlayer(player.playerID))
                    {
                        defGroup.SaveToFile();
                    }

                    defGroup = user.LoadArchivedGroup();
                    if (defGroup != null && defGroup.RemovePlayer(player.playerID))
                    {
                        defGroup.SaveToFile();
                    }
                }

                if (PlayerDeletedEvent != null)
                    PlayerDeletedEvent(player);
            }
        }

        /// <summary>
        /// For example, ID 42 gives "42.player" and ID -5 gives "-5.player".
        /// </summary>
        public static string GetPlayerFileName(long playerID)
        {
            return playerID + ".player";
        }

        public static FileInfo GetPlayerFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerFile(playerID, GetPlayerFileName(playerID));
        }

        /// <summary>
        /// Takes the local path when the user is local, servers are disabled, or either server is
        /// unreachable. On that path the player joins only the user's current group and
        /// playerGroupsToAddTo is ignored. Otherwise registration is queued on the game server, and
        /// the result comes back through the callback with the old and new IDs.
        /// </summary>
        public static void RegisterNewPlayer(Player player, List<long> playerGroupsToAddTo, GameServer.RegisterPlayerCallback callback)
        {
            player.readOnly = false;

            if (UserHandler.Instance.CurrentUser.isLocal || !QuateVia.game.GameSettings.onlineSettings.useServers
                || !AuthServer.ConnectionAvailable || !GameServer.ConnectionAvailable)
            {
                Debug.Log("Creating local player");
                UserHandler.Instance.CurrentUser.CurrentGroup.AddPlayer(player);
                
                UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();

                // If the player still has ID 0, SavePlayerToDisk switches it to a temp ID. The
                // callback below reports that final ID as both the old and the new ID.
                SavePlayerToDisk(player);

                // An unset setting also reads as LowerCase, the default value here. So both an
                // unset case and an explicit LowerCase are replaced by the game-wide letter case.
                if(player.progress.GetSetting(ProgressID.letterCase, ItemCase.LowerCase) == ItemCase.LowerCase)
                {
                    //Load default case setting.
                    player.progress.SetSetting(ProgressID.letterCase, QuateVia.game.GameSettings.textSettings.letterCase);
                }

                player.progress.SaveToDisk(player.progress.Serialize());
                player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());

                // The local path reports OK through the main-thread queue, while the server path
                // below calls back directly.
                Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.OK, player, player.playerID, player.playerID); });
            }
            else
            {
                ProgressDialogUI.ShowProgressDialog(Localization.Language.Get("playerCreationWait", "Servers"), true, false);
                
                GameServer.Instance.QueueNetworkCall(delegate() 
                {
                    GameServer.Instance.RegisterPlayer(player, playerGroupsToAddTo,
                        delegate(GraphoStatusCode result, Player registeredPlayer, long oldPlayerID, long newPlayerID)
                        {
                            if (result == GraphoStatusCode.OK)
                            {
                                Debug.Log("Registered online player");

                                // Moves the player from its current ID to the ID the server
                                // issued, before any group is updated with the registered player.
                                player.ChangePlayerID(player.playerID, newPlayerID);

                                //Add to client's registered list to save it to disk - this includes all groups (server already saved the player to group)
                                if (playerGroupsToAddTo != null)
                                {
                                    List<PlayerGroup> playerGroups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
                                    foreach(long groupID in playerGroupsToAddTo)
                                    {
                                        // Each requested group ID is matched against the user's
                                        // groups. IDs that match no group are skipped silently.
                                        foreach (PlayerGroup playerGroup in playerGroups)
                                        {
                                            if (playerGroup.groupID == groupID)
                                            {
                                                playerGroup.AddPlayer(registeredPlayer);
                                                playerGroup.SaveToFile();
                                            }
                                        }
                                    }
                                }

                                //Add player to default archive list as well
                                PlayerGroup archiveGroup = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
                                // Added only if not already present, so repeating registration
                                // does not duplicate the entry.
                                if(!archiveGroup.ContainsPlayerID(registeredPlayer.playerID))
                                {
                                    archiveGroup.AddPlayer(registeredPlayer);
                                    archiveGroup.SaveToFile();
                                }

                                if (player.progress.GetSetting(ProgressID.letterCase, ItemCase.LowerCase) == ItemCase.LowerCase)
                                {
                                    //Load default case setting.
                                    player.progress.SetSetting(ProgressID.letterCase, QuateVia.game.GameSettings.textSettings.letterCase);
                                }

                                player.progress.SaveToDisk(player.progress.Serialize());
                                player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());
                            }
                            else
                            {
                                Debug.LogWarning("Failed to register online player");

                                // On failure the player's directory is deleted, provided it
                                // exists.
                                DeletePlayer(registeredPlayer);
                            }

                            // The dialog is closed and the callback invoked on both the success
                            // path and the failure path.
                            ProgressDialogUI.CloseProgressDialog();
                            callback(result, registeredPlayer, oldPlayerID, newPlayerID);
                        }
                    );
                }, 10);
            }
        }

        /// <summary>
        /// Validates the research code on the game server. On InvalidAuthCode it asks the user for
        /// another code and calls itself again. This repeats until a code validates, the user
        /// cancels, or a different error occurs. Each attempt queues a new network call.
        /// </summary>
        public static void ValidateLocalPlayerCode(User user, Player player, string oldResearchCode, LocalCodeValidationResult callback)
        {
            if(Game.IsDebugBuild)
                Debug.Log("Validating local player code: " + oldResearchCode + "..");

            GameServer.Instance.QueueNetworkCall(delegate () {
                GameServer.Instance.ValidatePlayerCode(user, oldResearchCode, delegate (GraphoStatusCode validationResult) {
                    if(Game.IsDebugBuild)
                        Debug.Log("Player code validation: " + validationResult);
                    if (validationResult == GraphoStatusCode.OK)
                    {
                        Loom.QueueOnMainThread(delegate () {
                            callback(true, player, oldResearchCode);
                        });
                    }
                    else if (validationResult == GraphoStatusCode.InvalidAuthCode)
                    {
                        // The visibility is captured so the progress dialog is restored only if
                        // this method hid it, and only when the user answers the prompt.
                        bool progressVisible = ProgressDialogUI.progressDialogVisible;
                        if(progressVisible)
                        {
                            ProgressDialogUI.HideDialog();
                        }
                        MenuManager.Instance.ShowTextFieldDialog("Failed to verify player research code '" + oldResearchCode + "' for player <b>" + 
                            player.playerName + "</b>.", 
                                "Research code", 
                                delegate(bool canceled, string newResearchCode) {
                                    if (progressVisible)
                                    {
                                        ProgressDialogUI.RestoreDialog();
                                    }
                                    if(canceled)
                                    {
                                        Loom.QueueOnMainThread(delegate () {
                                            callback(false, player, null);
                                        });
                                    }
                                    else
                                    {
                                        ValidateLocalPlayerCode(user, player, newResearchCode, callback);
                                    }

                                }
                            );
                    }
                    else
                    {
                        Debug.LogWarning("Player code validation failed: " + validationResult);
                        Loom.QueueOnMainThread(delegate () {
                            callback(false, player, null);
                        });
                    }
                });
            }, 10);
        }
        
        /// <summary>
        /// Only for unregistered players: a registered one is rejected with InvalidPlayerID. It
        /// needs a non-local user and reachable servers, otherwise it reports NoConnection. The
        /// player is made writable only when the server registration is actually attempted.
        /// </summary>
        public static void RegisterLocalPlayer(Player player, long oldPlayerID,
            string oldResearchCode,
            GameServer.RegisterPlayerCallback callback, List<long> playerGroupsToAddTo = null)
        {
            if (player.IsRegistered)
            {
                Debug.LogError("Player " + player.playerID + " is not local");
                Loom.QueueOnMainThread(delegate () {
                    callback(GraphoStatusCode.InvalidPlayerID, player, oldPlayerID, player.playerID);
                });
                return;
            }
            if (UserHandler.Instance.CurrentUser.isLocal || !QuateVia.game.GameSettings.onlineSettings.useServers
                 || !AuthServer.ConnectionAvailable || !GameServer.ConnectionAvailable)
            {
                Debug.LogWarning("Cannot register player - no server connection");
                Loom.QueueOnMainThread(delegate () {
                    callback(GraphoStatusCode.NoConnection, player, oldPlayerID, player.playerID);
                });
            }
            else
            {
                player.readOnly = false;
                GameServer.Instance.QueueNetworkCall(delegate () {
                    // A null group list is replaced with an empty list before it reaches the
                    // server.
                    GameServer.Instance.RegisterPlayer(player, playerGroupsToAddTo != null ? playerGroupsToAddTo : new List<long>(),
                        delegate (GraphoStatusCode registrationResult, Player registeredPlayer, long resultOldPlayerID, long resultNewPlayerID)
                        {
                            if (registrationResult == GraphoStatusCode.OK)
                            {
                                Debug.Log("Registered online player");

                                // The research-code overload of ChangePlayerID is used only when
                                // the player has a research code that differs from the old one
                                // passed in.
                                if(player.ResearchCode != null && player.ResearchCode != oldResearchCode)
                                {
                                    //Rename player directory according to the new playerID
                                    player.ChangePlayerID(oldPlayerID, resultNewPlayerID, oldResearchCode, player.ResearchCode);
                                }
                                else
                                {
                                    //Rename player directory according to the new playerID
                                    player.ChangePlayerID(oldPlayerID, resultNewPlayerID);
                                }
                                
                                //Remove from local user group
                                PlayerGroup localUserGroup = User.LoadLocalUserPlayerGroup();
                                // The player may have been in the local user's group under its old
                                // ID. It is removed from there, and user 0's current group is
                                // reset only when that removal happened.
                                if (localUserGroup.RemovePlayer(oldPlayerID))
                                {
                                    localUserGroup.SaveToFile();

                                    //Reset the current group of this player to its default, since local user group does not exist anymore
                                    User currentUser = UserHandler.Instance.GetUser(0);
                                    if(currentUser != null)
                                    {
                                        currentUser.ResetCurrentPlayerGroup();
                                    }
                                }

                                // Looked up only after ChangePlayerID, through the cache first and
                                // then the file under the new ID. The group updates and the
                                // callback use this instance, not the original player object.
                                Player registeredPlayerWithNewID = LoadPlayer(resultNewPlayerID);

                                //Add to client's registered list to save it to disk - this includes all groups (server already saved the player to group)
                                if (playerGroupsToAddTo != null)
                                {
                                    List<PlayerGroup> playerGroups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
                                    foreach (long groupID in playerGroupsToAddTo)
                                    {
                                        foreach (PlayerGroup playerGroup in playerGroups)
                                        {
                                            if (playerGroup.groupID == groupID)
                                            {
                                                playerGroup.AddPlayer(registeredPlayerWithNewID);
                                                playerGroup.SaveToFile();
                                            }
                                        }
                                    }
                                }

                                //Add player to default archive list as well
                                PlayerGroup archiveGroup = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
                                if (!archiveGroup.ContainsPlayerID(registeredPlayerWithNewID.playerID))
                                {
                                    archiveGroup.AddPlayer(registeredPlayerWithNewID);
                                    archiveGroup.SaveToFile();
                                }
                                
                                callback(registrationResult, registeredPlayerWithNewID, oldPlayerID, resultNewPlayerID);
                            }
                            else
                            {
                                Debug.LogWarning("Failed to register online player");
                                ProgressDialogUI.CloseProgressDialog();
                                // On failure the callback waits until the error dialog is
                                // dismissed. The success path calls back immediately.
                                MenuManager.Instance.ShowErrorDialog(null, Localization.Language.Get("playerCreationFailed", "Servers") + registrationResult, delegate() {
                                    callback(registrationResult, registeredPlayer, oldPlayerID, resultNewPlayerID);
                                });
                            }
                        }
                    );
                }, 10);
            }
        }

        /// <summary>
        /// Mutates the player: ID 0 is swapped for a fresh negative temp ID before writing. For
        /// example, a new Player(0) ends up saved as "-&lt;ticks&gt;.player".
        /// </summary>
        public static void SavePlayerToDisk(Player player)
        {
            if(player.playerID == TEST_PLAYER_ID)
            {
                Debug.LogWarning("Trying to save a  player with ID 0 - changing to a temp ID.");
                player.ChangePlayerID(player.playerID, GetUniqueTempPlayerID());
            }
            FileInfo playerFile = GetPlayerFile(player.playerID);
            
            FileOperations.WriteBinaryFileAuto(player.Serialize(), playerFile, FileOperations.DefaultFileFlags);
        }

        /// <summary>
        /// When the player is unregistered, servers are disabled, or the game server is
        /// unreachable, it reports success without downloading anything.
        /// </summary>
        public static void LoadPlayerLogsFromServer(Player player, BoolDelegate logDownloadUpdate, BoolDelegate callback)
        {
            if (!player.IsRegistered || !QuateVia.game.GameSettings.onlineSettings.useServers || !GameServer.ConnectionAvailable)
            {
                callback(true);
                return;
            }

            UpdateLogs(player, logDownloadUpdate, callback, LogServer.Instance, "logscursor");
        }

        /// <summary>
        /// Downloads logs incrementally from the given server using a cursor stored in a per-player
        /// file. The cursor is read before the call is queued, so the request uses the value from
        /// when it was queued. Distinct file names keep the log-server and game-server cursors
        /// separate.
        /// </summary>
        private static void UpdateLogs(Player player, BoolDelegate logDownloadUpdate, BoolDelegate callback, ILogServer server, string cursorFileName)
        {
            string oldCursor = null;
            FileInfo cursorFile = DataStorage.Instance.GetPlayerGameFile(player.playerID, cursorFileName);
            if (cursorFile.Exists)
            {
                oldCursor = FileOperations.ReadTextFile(cursorFile);
            }

            server.QueueNetworkCall(delegate ()
            {
                server.GetLogs(player, oldCursor,
                    delegate (GraphoStatusCode miniLogsResult, Player resultPlayer, string newCursor)
                    {
                        if (miniLogsResult == GraphoStatusCode.OK)
                        {
                            try
                            {
                                //Save cursor or delete it if no logs are available
                                if (!string.IsNullOrEmpty(newCursor))
                                {
                                    FileOperations.WriteTextFile(cursorFile, newCursor);
                                }
                                else if (cursorFile.Exists)
                                {
                                    //No cursor means the player has no minilogs, delete cursor if it exists
                                    cursorFile.Delete();
                                }
                            }
                            catch(Exception e)
                            {
                                Debug.LogException(e);
                            }

                            // Cursor file errors are only logged, and the download still counts as
                            // successful.
                            callback(true);
                        }
                        else if (miniLogsResult == GraphoStatusCode.NoNeedToDownloadLogs)
                        {
                            // Leaves the cursor file unchanged.
                            callback(true);
                        }
                        else
                        {
                            Debug.Log("Failed to download minilogs: " + miniLogsResult);
                            callback(false);
                        }
                    }, logDownloadUpdate);
            }, 10);
        }

        /// <summary>
        /// The callback gets false only when the server fetch failed and local data was loaded
        /// instead. Offline or unregistered players load local data and report true.
        /// </summary>
        public static void LoadGameStateFromServer(Player player, BoolDelegate minilogDownloadUpdate, BoolDelegate callback)
        {
            if (!player.IsRegistered || !QuateVia.game.GameSettings.onlineSettings.useServers || !GameServer.ConnectionAvailable)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Loading local player data.");
                }
                player.LoadLocalData();
                callback(true);
            }
            else
            {
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Loading player data from server.");
                }


                GameServer.Instance.QueueNetworkCall(delegate ()
                {
                    GameServer.Instance.GetGameState(player, delegate (GraphoStatusCode gameStateResult, Player updatedPlayer)
                    {
                        if (gameStateResult == GraphoStatusCode.OK)
                        {
                            // After a successful fetch only the avatar settings come from local
                            // storage, and then the minilogs are brought up to date.
                            player.LoadLocalAvatarSettings();

                            try
                            {
                                UpdateLogs(player, minilogDownloadUpdate, delegate (bool success)
                                {
                                    if (!success)
                                    {
                                        Debug.LogError("Failed to load all minilogs of player " + player.playerID);
                                    }

                                    // A failed minilog download is logged but still reports true,
                                    // because the game state itself was loaded.
                                    callback(true);
                                }, GameServer.Instance, "minilogscursor");
                            }
                            catch(Exception e)
                            {
                                Debug.LogError("Failed to load minilogs of player " + player.playerID);
                                Debug.LogException(e);
                            }
                        }
                        else
                        {
                            // When the server fetch fails, local data is loaded instead, and false
                            // tells the caller it fell back to it.
                            player.LoadLocalData();
                            callback(false);
                        }
                    });
                }, 5);
            }
        }
    }
}
