using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.shared.Script.GBClient.Connection;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The jobs of the game's connection classes (AuthServer, GameServer, LogServer,
    /// FeedbackSender, LicenseScreen) against the server stand-in started on a free port. The
    /// game's server settings are pointed at it through their own setters.
    /// </summary>
    public partial class ConnectionTests
    {
        private LaunchConfig config;

        /// <summary>
        /// Starts the game's connections to the stand-in and waits until they have heard from it.
        /// </summary>
        private void StartGameConnections()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
            Engine.DataRoot = Path.Combine(Path.GetTempPath(), "quatevia-connection-" + Guid.NewGuid().ToString("N"));
            // The game loads its settings (with the launch config and data storage) before it
            // connects; the users are read afresh from this test's data folder.
            // The game keeps its data in the user's application data folder: this test's one.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Engine.DataRoot, "config"));
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            PlayerHandler.ClearCacheForTesting();
            PlayerGroup.ClearCacheForTesting();
            config = LaunchConfig.Instance;
            PointAtStandIn(config, port);
            UserHandler.CreateInstance();
            Loom.Initialize();
            AuthServer.CreateNewInstance(config);
            GameServer.CreateNewInstance(config);
            LogServer.CreateNewInstance(config);
            Assert.True(RunFramesUntil(() => AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable && LogServer.ConnectionAvailable));
        }

        private static void PointAtStandIn(LaunchConfig launchConfig, int standInPort)
        {
            foreach (ServerSettings settings in new[] { launchConfig.AuthServerSettings, launchConfig.GameServerSettings, launchConfig.LogServerSettings,
                launchConfig.FeedbackServerSettings, launchConfig.ErrorServerSettings })
            {
                settings.ServerProtocol = "http";
                settings.ServerName = "127.0.0.1";
                settings.ServerPort = standInPort;
            }
        }

        partial void DisposeGameClasses()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            if (AuthServer.hasInstance)
            {
                AuthServer.Instance.ShutDownAndWaitToFinish();
            }
            if (GameServer.hasInstance)
            {
                GameServer.Instance.ShutDownAndWaitToFinish();
            }
            if (LogServer.hasInstance)
            {
                LogServer.Instance.ShutDownAndWaitToFinish();
            }
        }

        /// <summary>
        /// Runs frames, in real time so the connections' worker threads get their answers, until the
        /// condition holds or ten seconds have passed.
        /// </summary>
        private static bool RunFramesUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > 10)
                {
                    return false;
                }
                Engine.Step();
                Thread.Sleep(5);
            }
            return true;
        }

        private AuthServer.RegisterUserResult RegisterThroughGame(string email, string password)
        {
            AuthServer.RegisterUserResult? result = null;
            AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.RegisterUser(email, password, r => result = r), 10);
            Assert.True(RunFramesUntil(() => result != null));
            return result.Value;
        }

        private GraphoStatusCode LoginThroughGame(string email, string password)
        {
            GraphoStatusCode? result = null;
            AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.LoginWithPassword(email, password, "classroom-pc", true, (r, secondsLeft) => result = r), 10);
            Assert.True(RunFramesUntil(() => result != null));
            return result.Value;
        }

        [Fact]
        public void AUserRegistersAndLogsIn()
        {
            StartGameConnections();
            Assert.Equal(AuthServer.RegisterUserResult.succeeded, RegisterThroughGame("reader@school.example", "kissa123"));
            Assert.True(server.HasUser("reader@school.example"));
            Assert.Equal(GraphoStatusCode.OK, LoginThroughGame("reader@school.example", "kissa123"));
            User user = UserHandler.Instance.CurrentUser;
            Assert.Equal("reader@school.example", user.UserName);
            Assert.False(string.IsNullOrEmpty(user.RefreshToken));
            Assert.False(string.IsNullOrEmpty(user.AuthToken));
        }

        [Fact]
        public void ALoginWithABadPasswordOrUnknownUserIsRefused()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            Assert.Equal(GraphoStatusCode.InvalidLogin, LoginThroughGame("reader@school.example", "koira456"));
            Assert.Equal(GraphoStatusCode.InvalidLogin, LoginThroughGame("nobody@school.example", "kissa123"));
        }

        [Fact]
        public void RegisteringAnExistingUserIsRefused()
        {
            StartGameConnections();
            Assert.Equal(AuthServer.RegisterUserResult.succeeded, RegisterThroughGame("reader@school.example", "kissa123"));
            Assert.Equal(AuthServer.RegisterUserResult.userexists, RegisterThroughGame("reader@school.example", "koira456"));
            Assert.Equal(AuthServer.RegisterUserResult.passwordbad, RegisterThroughGame("other@school.example", "short"));
        }

        [Fact]
        public void WithTheServerDownTheClientReportsNoConnection()
        {
            StartGameConnections();
            server.Stop();
            Assert.Equal(AuthServer.RegisterUserResult.connectiondown, RegisterThroughGame("reader@school.example", "kissa123"));
            Assert.Equal(GraphoStatusCode.NoConnection, LoginThroughGame("reader@school.example", "kissa123"));
        }

        [Fact]
        public void TheConnectionTellsWhetherTheServerAnswers()
        {
            StartGameConnections();
            GraphoStatusCode? answer = null;
            AuthServer.Instance.GetServerTime((result, serverTime) => answer = result);
            Assert.True(RunFramesUntil(() => answer != null));
            Assert.Equal(GraphoStatusCode.OK, answer);
            Assert.True(AuthServer.ConnectionAvailable);

            server.Stop();
            answer = null;
            AuthServer.Instance.GetServerTime((result, serverTime) => answer = result);
            Assert.True(RunFramesUntil(() => answer != null));
            Assert.Equal(GraphoStatusCode.NoConnection, answer);
            Assert.False(AuthServer.ConnectionAvailable);
            Assert.True(AuthServer.Instance.ServerUnReachable());

            server.Start(port);
            answer = null;
            AuthServer.Instance.GetServerTime((result, serverTime) => answer = result);
            Assert.True(RunFramesUntil(() => answer != null));
            Assert.True(AuthServer.ConnectionAvailable);
        }

        [Fact]
        public void AUserWhoseLoginIsGoneIsLoggedOut()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            bool loggedOut = false;
            AuthServer.Instance.logoutListener = () => loggedOut = true;

            // An expired auth token is renewed with the refresh token, and the request goes through.
            server.ExpireTokens();
            AuthServer.VerifyPasswordResult? verified = null;
            AuthServer.Instance.VerifyPassword(UserHandler.Instance.CurrentUser, "kissa123", r => verified = r);
            Assert.True(RunFramesUntil(() => verified != null));
            Assert.Equal(AuthServer.VerifyPasswordResult.passwordok, verified);
            Assert.False(loggedOut);

            // With its logins revoked on the server the user cannot be authenticated: logged out.
            server.RevokeLogins("reader@school.example");
            UserHandler.Instance.CurrentUser.RefreshToken = null;
            verified = null;
            AuthServer.Instance.VerifyPassword(UserHandler.Instance.CurrentUser, "kissa123", r => verified = r);
            Assert.True(RunFramesUntil(() => verified != null && loggedOut));
        }

        [Fact]
        public void APlayersLogsArriveAtTheServer()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            Player player = new Player(-1L);
            player.playerName = "Pekka";
            GraphoStatusCode? registered = null;
            long playerID = 0;
            GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.RegisterPlayer(player, new List<long>(), (result, p, oldID, newID) => {
                registered = result;
                playerID = newID;
            }), 10);
            Assert.True(RunFramesUntil(() => registered != null));
            Assert.Equal(GraphoStatusCode.OK, registered);
            player = new Player(playerID);

            DirectoryInfo unsynched = DataStorage.Instance.GetUnsynchedLogsDir(playerID);
            unsynched.Create();
            File.WriteAllText(Path.Combine(unsynched.FullName, "Level_2026-12-13.json"), "{\"level\":\"Stream 1:Level 1\"}");
            GraphoStatusCode? sent = null;
            LogServer.Instance.QueueNetworkCall(() => LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, player, (result, u, p) => sent = result, false), 10);
            Assert.True(RunFramesUntil(() => sent != null));
            Assert.Equal(GraphoStatusCode.OK, sent);
            Assert.Equal(new[] { "Level_2026-12-13.json" }, server.LogNames(playerID));
            Assert.Empty(unsynched.GetFiles());
        }

        [Fact]
        public void FeedbackArrivesAtTheServer()
        {
            StartGameConnections();
            WWW sender = FeedbackSender.SendFeedback("The letters are too small", "teacher@school.example", (byte[])null, "log line");
            Assert.True(RunFramesUntil(() => sender.isDone));
            Assert.True(string.IsNullOrEmpty(sender.error));
            Assert.Equal("The letters are too small", server.Feedback[0]["feedback"]);
            Assert.Equal("teacher@school.example", server.Feedback[0]["email"]);
        }

        [Fact]
        public void ALicenceKeyIsRefused()
        {
            StartGameConnections();
            GameObject screenObject = new GameObject("LicenseScreen");
            LicenseScreen screen = screenObject.AddComponent<LicenseScreen>();
            screen.input = screenObject.AddComponent<InputField>();
            screen.okButton = new GameObject("OK").AddComponent<Button>();
            screen.licenseServerSettings.ServerProtocol = "http";
            screen.licenseServerSettings.ServerName = "127.0.0.1";
            screen.licenseServerSettings.ServerPort = port;
            screen.input.text = "ABCD-1234";
            screen.OKPressed();
            Assert.True(RunFramesUntil(() => server.LicenceKeys.Count == 1));
            Engine.Step(10);
            Assert.Equal("ABCD-1234", server.LicenceKeys[0]);
            Assert.False(LicenseScreen.LicenseCodeSet());
            Assert.True(string.IsNullOrEmpty(PlayerPrefs.GetString("LicenseKey", null)));
        }
    }
}
