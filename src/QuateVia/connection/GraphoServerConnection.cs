using QuateVia.files;
using QuateVia.player;
using QuateVia.user;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using UnityEngine;

namespace QuateVia.connection {
    /// <summary>
    /// Base of the connections to the game's servers (auth, game and log). Each connection has one
    /// worker thread that runs its queued calls and sends in the order they were queued. A packet
    /// goes to the server as the body of an HTTP POST to the connection's ServerURL, and the reply
    /// body is the response packet.
    /// </summary>
    public abstract class GraphoServerConnection {

        private static readonly List<GraphoServerConnection> connections = new List<GraphoServerConnection>();

        private static readonly HttpClient httpClient = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// How long WaitForImportantSendsToComplete and WaitUntilAllCallsFinish wait at most.
        /// </summary>
        private const int MAX_WAIT_MILLISECONDS = 30000;

        protected LaunchConfig config;

        protected ServerSettings serverSettings;

        private readonly Queue<QueuedCall> queue = new Queue<QueuedCall>();

        private Thread worker;

        private bool queueClosed;

        /// <summary>
        /// Calls that are queued or running.
        /// </summary>
        private int pendingCalls;

        /// <summary>
        /// Sends marked important that have not called their callback yet.
        /// </summary>
        private int pendingImportantSends;

        private volatile ServerConnectionStatus status = ServerConnectionStatus.UNKNOWN;

        /// <summary>
        /// The protocol version byte that starts every packet to and from this server.
        /// </summary>
        protected abstract int ProtocolVersion { get; }

        /// <summary>
        /// While set, calls and sends run at once on the calling thread instead of the worker, so
        /// they are done when the call returns (used when the game is quitting).
        /// </summary>
        public bool ForceSingleThreaded { get; set; }

        /// <summary>
        /// True once the server has answered, until a send fails to reach it.
        /// </summary>
        public bool ServerConnectionAvailable {
            get {
                return status == ServerConnectionStatus.ONLINE;
            }
        }

        /// <summary>
        /// True while a call or send is queued or running.
        /// </summary>
        public bool IsProcessing {
            get {
                lock (queue) {
                    return pendingCalls > 0;
                }
            }
        }

        /// <summary>
        /// True only after a send has failed to reach the server; false while the status is still
        /// unknown.
        /// </summary>
        public bool ServerUnReachable() {
            return status == ServerConnectionStatus.OFFLINE;
        }

        /// <summary>
        /// Creates the auth, game and log connections for the game's servers. A server that the
        /// launch config does not set is not created, and none is created when the game does not
        /// use servers.
        /// </summary>
        public static void InitServers(GameID gameID) {
            if (!game.GameSettings.onlineSettings.useServers) {
                ErrorLog.LogWithoutConsole("Servers not in use, no server connections created");
                return;
            }
            LaunchConfig launchConfig = LaunchConfig.Instance;
            if (launchConfig == null || launchConfig.gameID != gameID) {
                launchConfig = new LaunchConfig(gameID);
            }
            if (launchConfig.AuthServerSettings != null) {
                AuthServer.CreateNewInstance(launchConfig);
            }
            if (launchConfig.GameServerSettings != null) {
                GameServer.CreateNewInstance(launchConfig);
            }
            if (launchConfig.LogServerSettings != null) {
                LogServer.CreateNewInstance(launchConfig);
            }
        }

        /// <summary>
        /// Starts the connection's worker, registers it for shutdown when the game quits, and asks
        /// the server for its time to learn whether it answers.
        /// </summary>
        protected static void SetupConnection(GraphoServerConnection connection) {
            lock (connections) {
                connections.Add(connection);
            }
            ConnectionShutDown shutDown = UnityEngine.Object.FindObjectOfType<ConnectionShutDown>();
            if (shutDown == null) {
                shutDown = new GameObject("ConnectionShutDown").AddComponent<ConnectionShutDown>();
            }
            shutDown.RegisterConnection(connection);
            connection.worker = new Thread(connection.RunQueue);
            connection.worker.Name = connection.GetType().Name;
            connection.worker.IsBackground = true;
            connection.worker.Start();
            connection.QueueNetworkCall(() => {
                connection.GetServerTime(null);
            }, 10d);
        }

        /// <summary>
        /// Blocks until every connection has sent its important sends, or 30 seconds have passed.
        /// </summary>
        public static void WaitForImportantSendsToComplete() {
            List<GraphoServerConnection> all;
            lock (connections) {
                all = new List<GraphoServerConnection>(connections);
            }
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(MAX_WAIT_MILLISECONDS);
            foreach (GraphoServerConnection connection in all) {
                lock (connection.queue) {
                    while (connection.pendingImportantSends > 0 && DateTime.UtcNow < deadline) {
                        Monitor.Wait(connection.queue, 100);
                    }
                    if (connection.pendingImportantSends > 0) {
                        Debug.LogWarning(connection.GetType().Name + " still has " + connection.pendingImportantSends + " important sends after waiting");
                    }
                }
            }
        }

        /// <summary>
        /// Queues a call to run on the worker after the calls queued before it. Sends made inside
        /// the call run at once on the worker, so they keep the call's order.
        /// </summary>
        public void QueueNetworkCall(Action call, double maxWaitSeconds = 10d) {
            if (ForceSingleThreaded || IsWorkerThread) {
                RunCall(call);
                return;
            }
            QueuedCall queuedCall = new QueuedCall();
            queuedCall.call = call;
            queuedCall.queuedAt = DateTime.UtcNow;
            queuedCall.maxWaitSeconds = maxWaitSeconds;
            if (!Enqueue(queuedCall)) {
                Debug.LogWarning(GetType().Name + " is shut down, network call dropped");
            }
        }

        /// <summary>
        /// Sends the packet and calls back with the reply. The callback gets a null response and
        /// NoConnection when the server could not be reached, after the given retries. With a user,
        /// the user's auth token is made sure of first and is the packet's first parameter; an
        /// expired token is renewed through the AuthServer and the packet sent again. The callback
        /// runs on the worker thread.
        /// </summary>
        protected void Send(User user, GraphoRequestPacket packet, ResponseCallback callback, float timeoutSeconds, int retries, bool important) {
            PendingSend send = new PendingSend();
            send.user = user;
            send.packet = packet;
            send.callback = callback;
            send.timeoutSeconds = timeoutSeconds;
            send.retries = retries;
            send.important = important;
            if (important) {
                lock (queue) {
                    pendingImportantSends++;
                }
            }
            if (ForceSingleThreaded || IsWorkerThread) {
                RunCall(() => ProcessSend(send));
                return;
            }
            QueuedCall queuedCall = new QueuedCall();
            queuedCall.call = () => ProcessSend(send);
            queuedCall.queuedAt = DateTime.UtcNow;
            queuedCall.maxWaitSeconds = timeoutSeconds;
            if (!Enqueue(queuedCall)) {
                FinishSend(send, null, GraphoStatusCode.Canceled);
            }
        }

        /// <summary>
        /// Asks the server for its time. The callback runs on the main thread.
        /// </summary>
        public void GetServerTime(ServerTimeCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_TIME);
            Send(null, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (callback == null) {
                    return;
                }
                if (response == null || serverResult != GraphoStatusCode.OK) {
                    GraphoStatusCode result = response == null ? GraphoStatusCode.NoConnection : serverResult;
                    Loom.QueueOnMainThread(() => callback(result, DateTime.MinValue));
                    return;
                }
                DateTime serverTime = response.GetNextParameter<DateTime>();
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, serverTime));
            }, 10f, 0, false);
        }

        /// <summary>
        /// Stops taking new calls; the worker still runs those already queued.
        /// </summary>
        public void ShutDownQueue() {
            lock (queue) {
                queueClosed = true;
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// Waits, at most 30 seconds, for the worker to run the calls that are queued.
        /// </summary>
        public void WaitUntilAllCallsFinish() {
            if (worker != null && !IsWorkerThread) {
                if (!worker.Join(MAX_WAIT_MILLISECONDS)) {
                    Debug.LogWarning(GetType().Name + " did not finish its calls in time");
                }
            }
        }

        public void ShutDownAndWaitToFinish() {
            ShutDownQueue();
            WaitUntilAllCallsFinish();
            lock (connections) {
                connections.Remove(this);
            }
            ShutDown();
        }

        /// <summary>
        /// Called last when the connection shuts down, after its calls have finished.
        /// </summary>
        public abstract void ShutDown();

        private bool IsWorkerThread {
            get {
                return worker != null && Thread.CurrentThread == worker;
            }
        }

        private bool Enqueue(QueuedCall queuedCall) {
            lock (queue) {
                if (queueClosed) {
                    return false;
                }
                pendingCalls++;
                queue.Enqueue(queuedCall);
                Monitor.PulseAll(queue);
                return true;
            }
        }

        private void RunQueue() {
            while (true) {
                QueuedCall queuedCall;
                lock (queue) {
                    while (queue.Count == 0 && !queueClosed) {
                        Monitor.Wait(queue);
                    }
                    if (queue.Count == 0) {
                        return;
                    }
                    queuedCall = queue.Dequeue();
                }
                double waited = (DateTime.UtcNow - queuedCall.queuedAt).TotalSeconds;
                if (waited > queuedCall.maxWaitSeconds) {
                    ErrorLog.LogWithoutConsole(GetType().Name + ": a call waited " + waited.ToString("0.0") + " s in the queue");
                }
                RunCall(queuedCall.call);
                lock (queue) {
                    pendingCalls--;
                    Monitor.PulseAll(queue);
                }
            }
        }

        private void RunCall(Action call) {
            try {
                call();
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        private void ProcessSend(PendingSend send) {
            // A user's request carries the auth token as its first parameter. Without a token one is
            // fetched first; the send then goes on from the auth listener.
            if (send.user != null && (send.user.AuthToken == null || send.user.AuthToken.Length <= 1)) {
                RenewAuthAndSend(send);
                return;
            }
            if (send.user != null) {
                send.packet.SetParameter(0, send.user.AuthToken);
            }
            GraphoResponsePacket response = null;
            for (int attempt = 0; attempt <= send.retries && response == null; attempt++) {
                response = Post(send.packet, send.timeoutSeconds);
            }
            if (response == null) {
                FinishSend(send, null, GraphoStatusCode.NoConnection);
                return;
            }
            if (response.serverResult == GraphoStatusCode.InvalidProtocolVersion) {
                Debug.LogError(GetType().Name + ": server refused protocol version " + ProtocolVersion);
            }
            if (send.user != null && response.serverResult == GraphoStatusCode.InvalidAuthToken && !send.authRenewed) {
                Debug.Log("Auth token refused, renewing it");
                send.user.AuthToken = null;
                RenewAuthAndSend(send);
                return;
            }
            if (send.user != null && response.serverResult == GraphoStatusCode.OK && AuthServer.hasInstance) {
                AuthServer.Instance.AuthSuccess();
            }
            FinishSend(send, response, response.serverResult);
        }

        /// <summary>
        /// Gets the user an auth token through the AuthServer and sends again. When the user
        /// cannot be authenticated any more the send fails with the auth result, and a refused
        /// refresh token logs the user out.
        /// </summary>
        private void RenewAuthAndSend(PendingSend send) {
            if (!AuthServer.hasInstance) {
                FinishSend(send, null, GraphoStatusCode.NoConnection);
                return;
            }
            send.authRenewed = true;
            AuthServer.Instance.CheckAuth(send.user, (GraphoStatusCode result) => {
                if (result == GraphoStatusCode.OK) {
                    if (ForceSingleThreaded || IsWorkerThread) {
                        RunCall(() => ProcessSend(send));
                        return;
                    }
                    QueuedCall queuedCall = new QueuedCall();
                    queuedCall.call = () => ProcessSend(send);
                    queuedCall.queuedAt = DateTime.UtcNow;
                    queuedCall.maxWaitSeconds = send.timeoutSeconds;
                    if (!Enqueue(queuedCall)) {
                        FinishSend(send, null, GraphoStatusCode.Canceled);
                    }
                    return;
                }
                FinishSend(send, null, result);
                if (result == GraphoStatusCode.InvalidRefreshToken) {
                    Debug.LogWarning("User " + send.user.UserName + " could not be authenticated, logging out");
                    AuthServer.Instance.InvokeLogoutListener();
                }
            });
        }

        private void FinishSend(PendingSend send, GraphoResponsePacket response, GraphoStatusCode result) {
            try {
                if (send.callback != null) {
                    send.callback(response, result);
                }
            } catch (Exception e) {
                Debug.LogException(e);
            } finally {
                if (send.important) {
                    lock (queue) {
                        pendingImportantSends--;
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the packet and reads the reply. Returns null when the server could not be reached
        /// or did not answer with a packet, and sets the connection status from the outcome.
        /// </summary>
        private GraphoResponsePacket Post(GraphoRequestPacket packet, float timeoutSeconds) {
            byte[] requestBytes = packet.GetPacket(ProtocolVersion);
            byte[] responseBytes = null;
            try {
                using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds))) {
                    ByteArrayContent content = new ByteArrayContent(requestBytes);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    using (HttpResponseMessage reply = httpClient.PostAsync(serverSettings.ServerURL, content, timeout.Token).GetAwaiter().GetResult()) {
                        if (reply.IsSuccessStatusCode) {
                            responseBytes = reply.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        } else {
                            ErrorLog.LogWithoutConsole(GetType().Name + ": HTTP " + (int)reply.StatusCode + " for " + packet.GetCommand());
                        }
                    }
                }
            } catch (Exception e) {
                ErrorLog.LogWithoutConsole(GetType().Name + ": could not reach " + serverSettings.ServerURL + " - " + e.Message);
            }
            if (responseBytes == null || responseBytes.Length < 3) {
                status = ServerConnectionStatus.OFFLINE;
                return null;
            }
            status = ServerConnectionStatus.ONLINE;
            try {
                return new GraphoResponsePacket(responseBytes, packet.GetCommand(), ProtocolVersion);
            } catch (Exception e) {
                Debug.LogError(GetType().Name + ": could not read the reply to " + packet.GetCommand() + " - " + e.Message);
                return null;
            }
        }

        public delegate void ResponseCallback(GraphoResponsePacket response, GraphoStatusCode serverResult);

        public delegate void ServerTimeCallback(GraphoStatusCode result, DateTime serverTime);

        public delegate void SendLogsCallback(GraphoStatusCode result, User user, Player player);

        private class QueuedCall {
            public Action call;
            public DateTime queuedAt;
            public double maxWaitSeconds;
        }

        private class PendingSend {
            public User user;
            public GraphoRequestPacket packet;
            public ResponseCallback callback;
            public float timeoutSeconds;
            public int retries;
            public bool important;
            public bool authRenewed;
        }

        /// <summary>
        /// A connection that sends a player's log files and downloads them back. Logs are sent with
        /// the player token, not the user's auth token.
        /// </summary>
        public abstract class ILogServer : GraphoServerConnection {

            public delegate void GetLogsCallback(GraphoStatusCode result, Player player, string cursor);

            public abstract void GetLogs(Player player, string cursor, GetLogsCallback callback, BoolDelegate logDownloadUpdate = null);

            /// <summary>
            /// Sends the files in batches of at most batchBytes (a bigger file goes alone). A batch
            /// is [player token, player ID, file count, then name and content of each file]. Each
            /// sent file is moved from the player's unsynched folder to the synched one, or deleted
            /// when deleteSentFiles is set. The callback runs on the main thread with OK when every
            /// batch was sent, else with the first failure.
            /// </summary>
            protected void SendLogs(GraphoServerCommands command, HashSet<FileInfo> files, SendLogsCallback callback, Player player, string unsynchedFolder, string synchedFolder, bool deleteSentFiles, User user, User.PlayerToken playerToken, int batchBytes) {
                List<FileInfo> toSend = new List<FileInfo>(files);
                toSend.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
                QueueNetworkCall(() => {
                    GraphoStatusCode result = GraphoStatusCode.OK;
                    int next = 0;
                    while (next < toSend.Count && result == GraphoStatusCode.OK) {
                        List<FileInfo> batch = new List<FileInfo>();
                        long batchSize = 0;
                        while (next < toSend.Count && (batch.Count == 0 || batchSize + toSend[next].Length <= batchBytes)) {
                            batchSize += toSend[next].Length;
                            batch.Add(toSend[next]);
                            next++;
                        }
                        GraphoRequestPacket packet = new GraphoRequestPacket(command);
                        packet.AddParameter(playerToken != null ? playerToken.GetToken() : null);
                        packet.AddParameter(player.playerID);
                        packet.AddParameter(batch.Count);
                        foreach (FileInfo file in batch) {
                            packet.AddParameter(file.Name);
                            packet.AddParameter(File.ReadAllBytes(file.FullName));
                        }
                        GraphoStatusCode batchResult = GraphoStatusCode.NoConnection;
                        Send(null, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                            batchResult = response == null ? GraphoStatusCode.NoConnection : serverResult;
                        }, 100f, 1, true);
                        result = batchResult;
                        if (result == GraphoStatusCode.OK) {
                            DirectoryInfo synchedDir = DataStorage.Instance.GetPlayerGameDir(player.playerID, synchedFolder);
                            if (synchedDir != null && !deleteSentFiles && !synchedDir.Exists) {
                                synchedDir.Create();
                            }
                            foreach (FileInfo file in batch) {
                                if (deleteSentFiles || synchedDir == null) {
                                    file.Delete();
                                } else {
                                    string target = Path.Combine(synchedDir.FullName, file.Name);
                                    if (File.Exists(target)) {
                                        File.Delete(target);
                                    }
                                    file.MoveTo(target);
                                }
                            }
                        } else {
                            Debug.LogWarning("Sending logs of player " + player.playerID + " failed: " + result);
                            // A refused player token is dropped, so the next send fetches a new one.
                            if ((result == GraphoStatusCode.ExpiredPlayerToken || result == GraphoStatusCode.InvalidPlayerToken) && user != null && user.playerToken == playerToken) {
                                user.playerToken = null;
                            }
                        }
                    }
                    if (callback != null) {
                        Loom.QueueOnMainThread(() => callback(result, user, player));
                    }
                }, 10d);
            }

            /// <summary>
            /// Downloads one page of the player's logs after the cursor into the folder:
            /// [player token, player ID, cursor, limit] is answered with [count, then name and
            /// content of each log, the time of the player's latest log on the server, the next
            /// cursor]. An empty next cursor ends the download; otherwise the next page is asked
            /// for, up to maxRequests pages. The callback runs on the main thread.
            /// </summary>
            protected void GetLogsInternal(Player player, List<FileInfo> downloadedLogs, string cursor, GetLogsCallback callback, BoolDelegate logDownloadUpdate, int limit, GraphoServerCommands command, bool overwriteExisting, DirectoryInfo downloadDir, User.PlayerToken playerToken, int requestCount, int maxRequests) {
                GraphoRequestPacket packet = new GraphoRequestPacket(command);
                packet.AddParameter(playerToken != null ? playerToken.GetToken() : null);
                packet.AddParameter(player.playerID);
                packet.AddParameter(cursor);
                packet.AddParameter(limit);
                Send(null, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                    if (response == null || serverResult != GraphoStatusCode.OK) {
                        GraphoStatusCode result = response == null ? GraphoStatusCode.NoConnection : serverResult;
                        Loom.QueueOnMainThread(() => callback(result, player, cursor));
                        return;
                    }
                    if (!downloadDir.Exists) {
                        downloadDir.Create();
                    }
                    int count = response.GetNextParameter<int>();
                    for (int i = 0; i < count; i++) {
                        string name = Path.GetFileName(response.GetNextParameter<string>());
                        byte[] content = response.GetNextParameter<byte[]>();
                        FileInfo file = new FileInfo(Path.Combine(downloadDir.FullName, name));
                        if (overwriteExisting || !file.Exists) {
                            File.WriteAllBytes(file.FullName, content);
                        }
                        downloadedLogs.Add(file);
                    }
                    DateTime latestOnServer = response.GetNextParameter<DateTime>();
                    string nextCursor = response.GetNextParameter<string>();
                    player.LatestLogOnServer = latestOnServer;
                    if (logDownloadUpdate != null) {
                        Loom.QueueOnMainThread(() => logDownloadUpdate(true));
                    }
                    if (!string.IsNullOrEmpty(nextCursor) && requestCount + 1 < maxRequests) {
                        GetLogsInternal(player, downloadedLogs, nextCursor, callback, logDownloadUpdate, limit, command, overwriteExisting, downloadDir, playerToken, requestCount + 1, maxRequests);
                        return;
                    }
                    if (string.IsNullOrEmpty(nextCursor)) {
                        player.LatestDownloadedLog = latestOnServer;
                    }
                    Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, player, nextCursor));
                }, 100f, 1, false);
            }
        }
    }
}
