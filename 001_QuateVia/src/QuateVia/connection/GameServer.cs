using QuateVia.player;
using QuateVia.user;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.connection {
    /// <summary>
    /// Connection to the game server: players, their game data and the player tokens that log
    /// sends carry.
    /// </summary>
    public class GameServer : GraphoServerConnection {

        private static GameServer connection;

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
        /// Only clears the static instance, so hasInstance and ConnectionAvailable turn false.
        /// </summary>
        public override void ShutDown() {
            connection = null;
        }

        public delegate void GetPlayerTokenCallback(GraphoStatusCode result, User user);

        public delegate void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID);
    }
}
