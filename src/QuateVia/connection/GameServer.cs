using QuateVia.Analysis;
using QuateVia.files;
using QuateVia.player;
using QuateVia.Protobuf.User;
using QuateVia.user;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.connection {
    /// <summary>
    /// Connection to the game server: players, their game data and the player tokens that log
    /// sends carry.
    /// </summary>
    public class GameServer : GraphoServerConnection.ILogServer {

        private static GameServer connection;

        /// <summary>
        /// Byte budget per minilog upload batch: 1024 * 200 = 204,800 bytes.
        /// </summary>
        private const int MINILOG_BATCH_BYTES = 1024 * 200;

        private const string ANALYSIS_DATA_FILE = "analysisdata";
        private const string AVATAR_SETTINGS_FILE = "avatarsettings.proto";

        protected override int ProtocolVersion {
            get {
                return 3;
            }
        }

        public static GameServer Instance {
            get {
                return connection;
            }
        }

        public static bool hasInstance {
            get {
                return connection != null;
            }
        }

        public static bool ConnectionAvailable {
            get {
                return connection != null && connection.ServerConnectionAvailable;
            }
        }

        public static bool InstanceProcessing {
            get {
                return connection != null && connection.IsProcessing;
            }
        }

        public static void CreateNewInstance(LaunchConfig config) {
            if (connection != null) {
                connection.ShutDownAndWaitToFinish();
            }
            ErrorLog.LogWithoutConsole("Creating game server instance to " + config.GameServerSettings.ServerURL + ", server game ID " + config.gameID);
            connection = new GameServer();
            connection.config = config;
            connection.serverSettings = config.GameServerSettings;
            SetupConnection(connection);
        }

        /// <summary>
        /// Fetches a player token for the players that the user has rights to; the reply holds
        /// the token, the count of player IDs and the IDs. The token is kept on the user. The
        /// callback runs on the worker thread.
        /// </summary>
        public void GetPlayerToken(User user, GetPlayerTokenCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYER_TOKEN);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter((long)config.gameID);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null || serverResult == default(GraphoStatusCode)) {
                    callback(serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult, user);
                    return;
                }
                if (serverResult != GraphoStatusCode.OK) {
                    Debug.Log("Could not get player token " + serverResult);
                    callback(serverResult, user);
                    return;
                }
                string token = response.GetNextParameter<string>();
                int count = response.GetNextParameter<int>();
                List<long> playerIDs = new List<long>();
                for (int i = 0; i < count; i++) {
                    playerIDs.Add(response.GetNextParameter<long>());
                }
                user.playerToken = new User.PlayerToken(token, playerIDs.ToArray());
                callback(GraphoStatusCode.OK, user);
            }, 20f, 0, true);
        }

        /// <summary>
        /// Registers a local player on the server for the current user, in the given player
        /// groups. The server answers with the player's new ID; the callback gets the old and the
        /// new ID and runs on the main thread.
        /// </summary>
        public void RegisterPlayer(Player player, List<long> playerGroupsToAddTo, RegisterPlayerCallback callback) {
            User user = UserHandler.Instance.CurrentUser;
            long oldPlayerID = player.playerID;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REGISTER_PLAYER);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(oldPlayerID);
            packet.AddParameter(player.playerName);
            packet.AddParameter((int)player.gender);
            packet.AddParameter(player.ResearchCode);
            packet.AddParameter(player.excludedFromAnalysis);
            packet.AddParameter(playerGroupsToAddTo.Count);
            foreach (long groupID in playerGroupsToAddTo) {
                packet.AddParameter(groupID);
            }
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null || serverResult == default(GraphoStatusCode)) {
                    GraphoStatusCode result = serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                    Loom.QueueOnMainThread(() => callback(result, player, oldPlayerID, oldPlayerID));
                    return;
                }
                if (serverResult != GraphoStatusCode.OK) {
                    Debug.Log("Could not register player " + serverResult);
                    Loom.QueueOnMainThread(() => callback(serverResult, player, oldPlayerID, oldPlayerID));
                    return;
                }
                long newPlayerID = response.GetNextParameter<long>();
                // A player token fetched before this player existed has no rights for it.
                user.playerToken = null;
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, player, oldPlayerID, newPlayerID));
            }, 20f, 0, true);
        }

        /// <summary>
        /// Sends the player's profile and game data: [auth token, player ID, force, the server
        /// data version and time stamp that the local data builds on, local points, then the
        /// player, progress, analysis data and avatar settings, each serialized or null when not
        /// loaded]. Both OK and GameStateConflict answer with the server's [data version, time
        /// stamp, points]; after OK they become the player's known server data. The callback runs
        /// on the worker thread.
        /// </summary>
        public void SetGameState(Player player, SetGameStateCallback callback, bool force = false) {
            User user = UserHandler.Instance.CurrentUser;
            int localDataVersion = player.CurrentKnownServerDataVersion;
            DateTime localDataTimeStamp = player.CurrentKnownServerDataTimeStamp;
            long localGraphoPoints = player.LocalGraphoPoints;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.SET_GAME_STATE);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(player.playerID);
            packet.AddParameter(force);
            packet.AddParameter(localDataVersion);
            packet.AddParameter(localDataTimeStamp);
            packet.AddParameter(localGraphoPoints);
            packet.AddParameter(player.Serialize());
            packet.AddParameter(player.progress != null ? player.progress.Serialize() : null);
            packet.AddParameter(player.analysisData != null ? player.analysisData.Serialize() : null);
            packet.AddParameter(player.avatarSettings != null ? player.avatarSettings.Serialize() : null);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                int serverDataVersion = 0;
                DateTime serverDataTimeStamp = DateTime.MinValue;
                long serverGraphoPoints = 0;
                if (result == GraphoStatusCode.OK || result == GraphoStatusCode.GameStateConflict) {
                    serverDataVersion = response.GetNextParameter<int>();
                    serverDataTimeStamp = response.GetNextParameter<DateTime>();
                    serverGraphoPoints = response.GetNextParameter<long>();
                }
                if (result == GraphoStatusCode.OK) {
                    player.CurrentKnownServerDataVersion = serverDataVersion;
                    player.CurrentKnownServerDataTimeStamp = serverDataTimeStamp;
                    player.ServerGraphoPoints = serverGraphoPoints;
                }
                if (callback != null) {
                    callback(result, player, localDataVersion, localDataTimeStamp, localGraphoPoints, serverDataVersion, serverDataTimeStamp, serverGraphoPoints);
                }
            }, 30f, 1, true);
        }

        /// <summary>
        /// Downloads the player's game data: [auth token, player ID] is answered with [data
        /// version, time stamp, points, then the player, progress, analysis data and avatar
        /// settings, each serialized or null]. The data is written over the local files and loaded
        /// into the player. The callback runs on the main thread.
        /// </summary>
        public void GetGameState(Player player, GetGameStateCallback callback) {
            User user = UserHandler.Instance.CurrentUser;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_GAME_STATE);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(player.playerID);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                if (result != GraphoStatusCode.OK) {
                    Debug.Log("Could not get game state of player " + player.playerID + ": " + result);
                    Loom.QueueOnMainThread(() => callback(result, player));
                    return;
                }
                int serverDataVersion = response.GetNextParameter<int>();
                DateTime serverDataTimeStamp = response.GetNextParameter<DateTime>();
                long serverGraphoPoints = response.GetNextParameter<long>();
                byte[] playerData = response.GetNextParameter<byte[]>();
                byte[] progressData = response.GetNextParameter<byte[]>();
                byte[] analysisData = response.GetNextParameter<byte[]>();
                byte[] avatarData = response.GetNextParameter<byte[]>();
                Loom.QueueOnMainThread(() => {
                    try {
                        long playerID = player.playerID;
                        if (playerData != null && playerData.Length > 0) {
                            player.Deserialize(playerData);
                        }
                        WriteGameFile(playerID, PlayerProgress.PROGRESS_FILE_NAME, progressData);
                        WriteGameFile(playerID, ANALYSIS_DATA_FILE, analysisData);
                        WriteGameFile(playerID, AVATAR_SETTINGS_FILE, avatarData);
                        player.CurrentKnownServerDataVersion = serverDataVersion;
                        player.CurrentKnownServerDataTimeStamp = serverDataTimeStamp;
                        player.LoadedServerDataTimeStamp = serverDataTimeStamp;
                        player.ServerGraphoPoints = serverGraphoPoints;
                        player.LocalGraphoPoints = serverGraphoPoints;
                        PlayerHandler.SavePlayerToDisk(player);
                        player.LoadLocalData();
                        callback(GraphoStatusCode.OK, player);
                    } catch (Exception e) {
                        Debug.LogException(e);
                        callback(GraphoStatusCode.UnknownFailure, player);
                    }
                });
            }, 60f, 1, false);
        }

        private static void WriteGameFile(long playerID, string fileName, byte[] data) {
            if (data == null || data.Length == 0) {
                return;
            }
            FileOperations.WriteBinaryFileAuto(data, DataStorage.Instance.GetPlayerGameFile(playerID, fileName), FileOperations.DefaultFileFlags);
        }

        /// <summary>
        /// Sends the player's unsynched minilogs with the player token; a token without rights
        /// for the player is fetched again first. Sent files move to the synched folder.
        /// </summary>
        public void SendMinilogs(Player player, SendLogsCallback callback) {
            User user = UserHandler.Instance.CurrentUser;
            if (user.playerToken == null || !user.playerToken.HasRightsForPlayer(player.playerID)) {
                GetPlayerToken(user, (GraphoStatusCode result, User callbackUser) => {
                    if (result == GraphoStatusCode.OK && callbackUser.playerToken.HasRightsForPlayer(player.playerID)) {
                        SendMinilogs(player, callback);
                    } else if (callback != null) {
                        Loom.QueueOnMainThread(() => callback(result == GraphoStatusCode.OK ? GraphoStatusCode.InvalidPlayerToken : result, callbackUser, player));
                    }
                });
                return;
            }
            HashSet<FileInfo> files = new HashSet<FileInfo>();
            player.MiniLogs.GetUnsynchedMiniLogFiles(files);
            SendLogs(GraphoServerCommands.SEND_MINILOGS, files, callback, player, MiniLogs.UNSYNCHED_MINILOGS_DIR, MiniLogs.SYNCHED_MINILOGS_DIR, false, user, user.playerToken, MINILOG_BATCH_BYTES);
        }

        /// <summary>
        /// Downloads the player's minilogs after the cursor into the synched minilogs folder and
        /// loads the new ones into the player's minilogs.
        /// </summary>
        public override void GetLogs(Player player, string cursor, GetLogsCallback callback, BoolDelegate logDownloadUpdate = null) {
            var dir = DataStorage.Instance.GetPlayerGameDir(player.playerID, MiniLogs.SYNCHED_MINILOGS_DIR);
            var downloadedLogs = new List<FileInfo>();
            GetLogsInternal(player, downloadedLogs, cursor, (GraphoStatusCode result, Player p, string nextCursor) => {
                if (result == GraphoStatusCode.OK && downloadedLogs.Count > 0) {
                    p.MiniLogs.NewLogsLoaded(downloadedLogs);
                }
                callback(result, p, nextCursor);
            }, logDownloadUpdate, 400, GraphoServerCommands.GET_MINILOGS, false, dir, UserHandler.Instance.CurrentUser.playerToken, 0, 100);
        }

        /// <summary>
        /// Asks the server whether a research code is valid for this game: [auth token, game ID,
        /// code]. The callback gets the server's answer on the worker thread.
        /// </summary>
        public void ValidatePlayerCode(User user, string playerCode, StatusCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.VALIDATE_PLAYER_CODE);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter((long)config.gameID);
            packet.AddParameter(playerCode);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                callback(response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult);
            }, 20f, 0, false);
        }

        /// <summary>
        /// Fetches the current user's player groups and their players: [auth token, game ID] is
        /// answered with [status byte, group count, then per group its ID, name, shared flag,
        /// player count and player IDs]. The groups become the user's groups and are saved; the
        /// players are the loaded or new local players of those IDs, whose profiles
        /// UpdatePlayerProfiles then fetches. The callback runs on the main thread.
        /// </summary>
        public void GetGroupsAndPlayers(GetGroupsAndPlayersCallback callback) {
            User user = UserHandler.Instance.CurrentUser;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYERGROUPS_AND_PLAYERS);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter((long)config.gameID);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                if (result != GraphoStatusCode.OK) {
                    Loom.QueueOnMainThread(() => callback(result, 0, null, null));
                    return;
                }
                byte statusByte = response.GetNextParameter<byte>();
                int groupCount = response.GetNextParameter<int>();
                var groups = new List<KeyValuePair<ProtoPlayerGroupRights, List<long>>>(groupCount);
                var groupNames = new List<string>(groupCount);
                var sharedGroups = new List<bool>(groupCount);
                for (int i = 0; i < groupCount; i++) {
                    var rights = new ProtoPlayerGroupRights();
                    rights.userID = user.UserID;
                    rights.groupID = response.GetNextParameter<long>();
                    groupNames.Add(response.GetNextParameter<string>());
                    sharedGroups.Add(response.GetNextParameter<bool>());
                    int playerCount = response.GetNextParameter<int>();
                    var playerIDs = new List<long>(playerCount);
                    for (int j = 0; j < playerCount; j++) {
                        playerIDs.Add(response.GetNextParameter<long>());
                    }
                    groups.Add(new KeyValuePair<ProtoPlayerGroupRights, List<long>>(rights, playerIDs));
                }
                Loom.QueueOnMainThread(() => {
                    var players = new List<Player>();
                    var allRights = new List<ProtoPlayerGroupRights>(groups.Count);
                    foreach (var entry in groups) {
                        allRights.Add(entry.Key);
                    }
                    user.playerGroupRights = allRights;
                    user.PlayerGroupNames = groupNames;
                    for (int i = 0; i < groups.Count; i++) {
                        PlayerGroup group = user.LoadPlayerGroup(groups[i].Key.groupID);
                        if (group == null) {
                            group = user.CreatePlayerGroup(groups[i].Key.groupID, groupNames[i]);
                        }
                        group.groupName = groupNames[i];
                        group.isShared = sharedGroups[i];
                        foreach (long playerID in groups[i].Value) {
                            Player player = PlayerHandler.LoadPlayer(playerID);
                            if (player == null) {
                                player = new Player(playerID);
                                PlayerHandler.CachePlayer(player);
                            }
                            group.AddPlayer(player);
                            if (!players.Contains(player)) {
                                players.Add(player);
                            }
                        }
                        group.SaveToFile();
                    }
                    callback(GraphoStatusCode.OK, statusByte, players, groupNames);
                });
            }, 30f, 1, false);
        }

        /// <summary>
        /// Fetches the profiles of the players: [auth token, count, player IDs] is answered with
        /// [count, then each serialized player]. Each profile is loaded into the player of that
        /// ID (a new one when none is given or loaded) and saved. The callback runs on the main
        /// thread with the updated players.
        /// </summary>
        public void UpdatePlayerProfiles(List<Player> players, UpdatePlayerProfilesCallback callback) {
            User user = UserHandler.Instance.CurrentUser;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYER_PROFILES);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(players.Count);
            foreach (Player player in players) {
                packet.AddParameter(player.playerID);
            }
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                if (result != GraphoStatusCode.OK) {
                    Loom.QueueOnMainThread(() => callback(result, null));
                    return;
                }
                int count = response.GetNextParameter<int>();
                var profiles = new List<byte[]>(count);
                for (int i = 0; i < count; i++) {
                    profiles.Add(response.GetNextParameter<byte[]>());
                }
                Loom.QueueOnMainThread(() => {
                    var updatedPlayers = new List<Player>(count);
                    foreach (byte[] profile in profiles) {
                        Player loaded = new Player();
                        loaded.Deserialize(profile);
                        Player player = players.Find(p => p.playerID == loaded.playerID) ?? PlayerHandler.LoadPlayer(loaded.playerID);
                        if (player == null) {
                            player = loaded;
                        } else if (player != loaded) {
                            player.Deserialize(profile);
                        }
                        player.ProfileLoadedFromServerTimeStamp = DateTime.UtcNow;
                        PlayerHandler.CachePlayer(player);
                        PlayerHandler.SavePlayerToDisk(player);
                        updatedPlayers.Add(player);
                    }
                    user.lastPlayerProfileUpdateOnServer = DateTime.UtcNow;
                    callback(GraphoStatusCode.OK, updatedPlayers);
                });
            }, 60f, 1, false);
        }

        /// <summary>
        /// Fetches the user's settings stored for this game: [auth token, game ID] is answered with
        /// [settings bytes]. The callback runs on the worker thread.
        /// </summary>
        public void getUserSettings(User user, UserSettingsCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_GAME_SETTINGS);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter((long)config.gameID);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                callback(result, result == GraphoStatusCode.OK ? response.GetNextParameter<byte[]>() : null);
            }, 20f, 0, false);
        }

        /// <summary>
        /// Stores the user's settings for this game: [auth token, game ID, settings bytes].
        /// </summary>
        public void setUserSettings(User user, byte[] data, StatusCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.SET_GAME_SETTINGS);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter((long)config.gameID);
            packet.AddParameter(data);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                callback(response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult);
            }, 20f, 1, true);
        }

        /// <summary>
        /// Sends a player group's name and players: [auth token, group ID, group name, player
        /// count, player IDs]. The callback runs on the main thread.
        /// </summary>
        public void UpdatePlayerGroup(PlayerGroup group, UpdatePlayerGroupCallback callback) {
            User user = UserHandler.Instance.CurrentUser;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.UPDATE_PLAYERGROUP);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(group.groupID);
            packet.AddParameter(group.groupName);
            packet.AddParameter(group.playerIDs.Count);
            foreach (long playerID in group.playerIDs) {
                packet.AddParameter(playerID);
            }
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                Loom.QueueOnMainThread(() => callback(result, group));
            }, 20f, 1, true);
        }

        /// <summary>
        /// Fetches the IDs of the players of a group, or of all the user's players when the group
        /// is null (group ID 0), with only the players that the user registered or also those
        /// shared to the user: [auth token, group ID, own players only] is answered with [count,
        /// then per player its ID and server data time stamp]. The callback runs on the main
        /// thread.
        /// </summary>
        public void GetPlayersOfGroup(PlayerGroup group, bool ownPlayersOnly, GetPlayersOfGroupCallback callback) {
            User user = UserHandler.Instance.CurrentUser;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYERS_OF_GROUP);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(group != null ? group.groupID : 0L);
            packet.AddParameter(ownPlayersOnly);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                if (result != GraphoStatusCode.OK) {
                    Loom.QueueOnMainThread(() => callback(result, null, null));
                    return;
                }
                int count = response.GetNextParameter<int>();
                var playerIDs = new List<long>(count);
                var serverTimeStamps = new List<DateTime>(count);
                for (int i = 0; i < count; i++) {
                    playerIDs.Add(response.GetNextParameter<long>());
                    serverTimeStamps.Add(response.GetNextParameter<DateTime>());
                }
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, playerIDs, serverTimeStamps));
            }, 30f, 1, false);
        }

        /// <summary>
        /// Fetches the IDs of the research players of this game, those of one research code or of
        /// all codes when it is null: [auth token, game ID, research code] is answered with [own
        /// players only, count, player IDs]. A user without research rights gets only the players
        /// that the user registered, and the flag says so. The callback runs on the main thread.
        /// </summary>
        public void getPlayerIDsResearch(PlayerIDsResearchCallback callback, string researchCode) {
            User user = UserHandler.Instance.CurrentUser;
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYER_IDS_RESEARCH);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter((long)config.gameID);
            packet.AddParameter(researchCode);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                if (result != GraphoStatusCode.OK) {
                    Loom.QueueOnMainThread(() => callback(result, null, false));
                    return;
                }
                bool ownPlayersOnly = response.GetNextParameter<bool>();
                int count = response.GetNextParameter<int>();
                var playerIDs = new List<long>(count);
                for (int i = 0; i < count; i++) {
                    playerIDs.Add(response.GetNextParameter<long>());
                }
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, playerIDs, ownPlayersOnly));
            }, 60f, 1, false);
        }

        /// <summary>
        /// Shares players with another user: [auth token, sharer name, target email, player
        /// count, player IDs] is answered with [auth code]. An empty email makes a share that is
        /// taken by its code alone. The callback runs on the main thread.
        /// </summary>
        public void SharePlayers(User user, string sharerName, List<long> playerIDs, string targetEmail, ShareCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.SHARE_PLAYERS);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(sharerName);
            packet.AddParameter(targetEmail);
            packet.AddParameter(playerIDs.Count);
            foreach (long playerID in playerIDs) {
                packet.AddParameter(playerID);
            }
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                ShareAnswered(response, serverResult, callback);
            }, 20f, 0, true);
        }

        /// <summary>
        /// Shares player groups with another user, each with the rights given at the same index:
        /// [auth token, sharer name, target email, group count, then per group its ID and
        /// rights] is answered with [auth code]. The callback runs on the main thread.
        /// </summary>
        public void SharePlayerGroup(User user, string sharerName, List<long> groupIDs, List<GroupRightsType> rights, string targetEmail, ShareCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.SHARE_PLAYERGROUP);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(sharerName);
            packet.AddParameter(targetEmail);
            packet.AddParameter(groupIDs.Count);
            for (int i = 0; i < groupIDs.Count; i++) {
                packet.AddParameter(groupIDs[i]);
                packet.AddParameter((int)rights[i]);
            }
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                ShareAnswered(response, serverResult, callback);
            }, 20f, 0, true);
        }

        private static void ShareAnswered(GraphoResponsePacket response, GraphoStatusCode serverResult, ShareCallback callback) {
            GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
            string authCode = result == GraphoStatusCode.OK ? response.GetNextParameter<string>() : null;
            Loom.QueueOnMainThread(() => callback(result, authCode));
        }

        /// <summary>
        /// Lists the shares waiting for the user: those sent to the user's email when the code is
        /// null or empty, else the share of that code: [auth token, auth code] is answered with a
        /// share list (see ReadShares). The callback runs on the main thread.
        /// </summary>
        public void ListPendingShares(User user, string authCode, ListSharesCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.LIST_PENDING_SHARES);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(authCode);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                ReadShares(response, serverResult, callback);
            }, 30f, 1, false);
        }

        /// <summary>
        /// Lists the shares that the user has made and nobody has confirmed yet: [auth token] is
        /// answered with a share list (see ReadShares). The callback runs on the main thread.
        /// </summary>
        public void ListCreatedShares(User user, ListSharesCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.LIST_CREATED_SHARES);
            packet.AddParameter(user.AuthToken);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                ReadShares(response, serverResult, callback);
            }, 30f, 1, false);
        }

        /// <summary>
        /// A share list is [count, then per share the sharer name, target email, auth code, group
        /// name count, group names, player name count, player names]. A share's list of names is
        /// left null when it has none.
        /// </summary>
        private static void ReadShares(GraphoResponsePacket response, GraphoStatusCode serverResult, ListSharesCallback callback) {
            GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
            if (result != GraphoStatusCode.OK) {
                Loom.QueueOnMainThread(() => callback(result, null));
                return;
            }
            int count = response.GetNextParameter<int>();
            var shares = new List<PendingShare>(count);
            for (int i = 0; i < count; i++) {
                PendingShare share = new PendingShare();
                share.sharerName = response.GetNextParameter<string>();
                share.targetEmail = response.GetNextParameter<string>();
                share.authCode = response.GetNextParameter<string>();
                share.groupNames = ReadNames(response);
                share.playerNames = ReadNames(response);
                shares.Add(share);
            }
            Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, shares));
        }

        private static List<string> ReadNames(GraphoResponsePacket response) {
            int count = response.GetNextParameter<int>();
            if (count <= 0) {
                return null;
            }
            var names = new List<string>(count);
            for (int i = 0; i < count; i++) {
                names.Add(response.GetNextParameter<string>());
            }
            return names;
        }

        /// <summary>
        /// Accepts or declines a share, or removes it when the user made it: [auth token, auth
        /// code, accept] is answered with [accepted]. The callback runs on the main thread.
        /// </summary>
        public void ConfirmShare(User user, string authCode, bool accept, ConfirmShareCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.CONFIRM_SHARE);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(authCode);
            packet.AddParameter(accept);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                GraphoStatusCode result = response == null || serverResult == default(GraphoStatusCode) ? GraphoStatusCode.NoConnection : serverResult;
                bool accepted = result == GraphoStatusCode.OK && response.GetNextParameter<bool>();
                Loom.QueueOnMainThread(() => callback(result, accepted));
            }, 20f, 0, true);
        }

        /// <summary>
        /// Only clears the static instance, so hasInstance and ConnectionAvailable turn false.
        /// </summary>
        public override void ShutDown() {
            connection = null;
        }

        public delegate void GetPlayerTokenCallback(GraphoStatusCode result, User user);

        public delegate void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID);

        public delegate void SetGameStateCallback(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphoPoints);

        public delegate void GetGameStateCallback(GraphoStatusCode result, Player player);

        public delegate void StatusCallback(GraphoStatusCode result);

        public delegate void GetGroupsAndPlayersCallback(GraphoStatusCode result, byte statusByte, List<Player> players, List<string> groupNames);

        public delegate void UpdatePlayerProfilesCallback(GraphoStatusCode result, List<Player> updatedPlayers);

        public delegate void UserSettingsCallback(GraphoStatusCode result, byte[] data);

        public delegate void UpdatePlayerGroupCallback(GraphoStatusCode result, PlayerGroup group);

        public delegate void GetPlayersOfGroupCallback(GraphoStatusCode result, List<long> playerIDs, List<DateTime> serverTimeStamps);

        public delegate void PlayerIDsResearchCallback(GraphoStatusCode result, List<long> playerIDs, bool fetchedUserOwnPlayersOnly);

        public delegate void ShareCallback(GraphoStatusCode result, string authCode);

        public delegate void ListSharesCallback(GraphoStatusCode result, List<PendingShare> shares);

        public delegate void ConfirmShareCallback(GraphoStatusCode result, bool accepted);
    }
}
