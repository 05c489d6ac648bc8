using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.shared.Script.GBClient.Connection;
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.login;
using QuateVia.player;
using QuateVia.playerregistration;
using QuateVia.Protobuf.Logging;
using QuateVia.user;
using QuateVia.ui.menus;
using QuateVia.ValtaNix.serialization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The jobs of the game's connection classes (AuthServer, GameServer, LogServer,
    /// FeedbackSender, LicenseScreen) and of the screens that use them (the login screen's
    /// UserLogin and UserRegistration, PlayerAdopter, ForceSync, AnalyseMinilogs) against the
    /// server stand-in started on a free port. The game's server settings reach it through
    /// QUATEVIA_SERVER_ADDRESS, as in a run.
    /// </summary>
    public partial class ConnectionTests
    {
        /// <summary>
        /// The launch config singleton, read after the settings have loaded, so it holds their
        /// values. All three connections are created with it, and the player code test reads its
        /// gameID.
        /// </summary>
        private LaunchConfig config;
        /// <summary>
        /// Field initializers run once for each test-class instance, and xUnit makes a new instance
        /// for each test. This value is therefore the address from before StartGameConnections
        /// replaced it, and DisposeGameClasses restores it.
        /// </summary>
        private string addressBefore = Environment.GetEnvironmentVariable(ServerSettings.SERVER_ADDRESS_VARIABLE);
        /// <summary>
        /// Saved in the same way as the server address, so the redirected application data folder
        /// is undone after each test.
        /// </summary>
        private string configBefore = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        /// <summary>
        /// Starts the game's connections to the stand-in and waits until they have heard from it.
        /// </summary>
        private void StartGameConnections()
        {
            // The engine is reset before anything for this test is set on it. The data root, the
            // console setting and the settings loaded below all belong to this test only.
            Engine.Reset();
            Engine.LogToConsole = false;
            // A new GUID in "N" form (32 hex digits, no dashes) names a fresh folder under the
            // temp path. Users, players, logs and settings that one test writes are never found by
            // the next.
            Engine.DataRoot = Path.Combine(Path.GetTempPath(), "quatevia-connection-" + Guid.NewGuid().ToString("N"));
            // The game keeps its data in the user's application data folder: this test's one. Its
            // settings (with the launch config and data storage) load before it connects, and
            // their server settings take the stand-in's address; the users are read afresh.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Engine.DataRoot, "config")).FullName);
            Environment.SetEnvironmentVariable(ServerSettings.SERVER_ADDRESS_VARIABLE, server.Address);
            // Both environment variables are set before this call. Loaded earlier, the settings
            // would keep the previous test's folder and address.
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            // Static caches on PlayerHandler and PlayerGroup live as long as the process. Clearing
            // them stops players or groups that an earlier test made from answering lookups here.
            PlayerHandler.ClearCacheForTesting();
            PlayerGroup.ClearCacheForTesting();
            config = LaunchConfig.Instance;
            UserHandler.CreateInstance();
            Loom.Initialize();
            AuthServer.CreateNewInstance(config);
            GameServer.CreateNewInstance(config);
            LogServer.CreateNewInstance(config);
            // A connection that never comes up makes RunFramesUntil return false after ten
            // seconds. The test then fails here, not later inside an unrelated call.
            Assert.True(RunFramesUntil(() => AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable && LogServer.ConnectionAvailable));
        }

        partial void DisposeGameClasses()
        {
            // Passing null, when the variable was unset before the test, removes it again, as
            // Environment.SetEnvironmentVariable does.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configBefore);
            Environment.SetEnvironmentVariable(ServerSettings.SERVER_ADDRESS_VARIABLE, addressBefore);
            // Each shutdown is guarded because a test can stop before StartGameConnections has
            // created all three connections.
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
            // A Stopwatch measures real time, not the engine's frame time, so the ten-second limit
            // holds however many frames are stepped.
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is tested before the first frame, so one that already holds returns
            // true without stepping the engine.
            while (!condition())
            {
                // The limit is checked before each frame. With at least 5 ms of sleep per loop,
                // the condition is checked at most about 2000 times before the method gives up
                // with false.
                if (watch.Elapsed.TotalSeconds > 10)
                {
                    return false;
                }
                // Each step gives the game's per-frame code its turn. The sleep after it leaves
                // the worker threads time to answer before the condition is checked again.
                Engine.Step();
                Thread.Sleep(5);
            }
            return true;
        }

        private AuthServer.RegisterUserResult RegisterThroughGame(string email, string password)
        {
            // Nullable, so "not answered yet" can be told apart from every enum value, including
            // the one equal to zero.
            AuthServer.RegisterUserResult? result = null;
            // The call runs on AuthServer's worker, as the game queues it, and its callback only
            // stores the result for the frame loop to see.
            AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.RegisterUser(email, password, r => result = r), 10);
            // If no answer comes within ten seconds, the assertion throws before result.Value is
            // read on a null value.
            Assert.True(RunFramesUntil(() => result != null));
            return result.Value;
        }

        /// <summary>
        /// Runs a call of a connection on its worker, as the game queues them, and waits for the
        /// answer that the call gives its callback.
        /// </summary>
        private static T Answer<T>(GraphoServerConnection connection, Action<Action<T>> call)
        {
            // A separate flag is needed because a call may answer with default(T) itself, such as
            // null or a zero status. The answer alone could not show that the callback ran.
            bool answered = false;
            T answer = default(T);
            // The caller's call lambda maps the connection's callback, which has several
            // arguments, onto one value, often a Tuple. That value is passed to the callback made
            // here.
            connection.QueueNetworkCall(() => call(a => {
                answer = a;
                answered = true;
            }), 10);
            Assert.True(RunFramesUntil(() => answered));
            return answer;
        }

        /// <summary>The current user's new player on the server, in the user's default group.</summary>
        private static Player RegisterPlayerThroughGame(string name)
        {
            // The new player starts with -1L as its ID. The ID the server gives it comes back as
            // newID in the RegisterPlayer callback.
            Player player = new Player(-1L);
            player.playerName = name;
            // Of the callback's four arguments, only the status and the new ID are kept, packed in
            // a Tuple for Answer.
            System.Tuple<GraphoStatusCode, long> registered = Answer<System.Tuple<GraphoStatusCode, long>>(GameServer.Instance, done =>
                GameServer.Instance.RegisterPlayer(player, new List<long> { PlayerGroup.DEFAULT_GROUP_ID }, (result, p, oldID, newID) => done(System.Tuple.Create(result, newID))));
            Assert.Equal(GraphoStatusCode.OK, registered.Item1);
            // A new Player is built from the returned ID rather than reusing the first object. The
            // player returned always carries the server's ID together with the same name.
            Player registeredPlayer = new Player(registered.Item2);
            registeredPlayer.playerName = name;
            return registeredPlayer;
        }

        private GraphoStatusCode LoginThroughGame(string email, string password)
        {
            GraphoStatusCode? result = null;
            // The status is the only answer kept; the callback's secondsLeft argument is ignored.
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
            // A successful login must leave both tokens on the game's current user, not only
            // return OK.
            Assert.False(string.IsNullOrEmpty(user.RefreshToken));
            Assert.False(string.IsNullOrEmpty(user.AuthToken));
        }

        [Fact]
        public void RegisteringAnExistingUserIsRefused()
        {
            StartGameConnections();
            Assert.Equal(AuthServer.RegisterUserResult.succeeded, RegisterThroughGame("reader@school.example", "kissa123"));
            // The same address again is refused as userexists, even with a different password.
            Assert.Equal(AuthServer.RegisterUserResult.userexists, RegisterThroughGame("reader@school.example", "koira456"));
            // A fresh address makes sure that this refusal is about the password alone.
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
            // GetServerTime is called directly, without QueueNetworkCall. Its status both answers
            // the test and updates ConnectionAvailable.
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

            // Restarted on the same port, so the address that the connections were built with is
            // valid again. The next answer turns ConnectionAvailable back to true.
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
            // The test's listener replaces the logout listener, so a forced logout only sets the
            // flag.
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
            // The client's refresh token is cleared as well. With the server logins revoked, the
            // client has no token left to renew with, and it must log the user out.
            UserHandler.Instance.CurrentUser.RefreshToken = null;
            verified = null;
            AuthServer.Instance.VerifyPassword(UserHandler.Instance.CurrentUser, "kissa123", r => verified = r);
            // The wait is for both the verification answer and the logout. Either one alone could
            // come without the other.
            Assert.True(RunFramesUntil(() => verified != null && loggedOut));
        }

        /// <summary>
        /// A password verified by one user is not reused for the next user on the computer, even
        /// after that user has cancelled the prompt once.
        /// </summary>
        [Fact]
        public void APasswordVerifiedForOneUserIsAskedAgainFromTheNextUser()
        {
            StartGameConnections();
            // The password check opens a dialog through MenuManager, so the game objects that
            // StartGame makes are needed.
            StartGame();
            RegisterThroughGame("reader@school.example", "kissa123");
            RegisterThroughGame("teacher@school.example", "hevonen789");
            LoginThroughGame("reader@school.example", "kissa123");
            PasswordChecker.PasswordResult? result = null;
            PasswordChecker.PasswordCheck(r => result = r);
            // The password is typed into the dialog's "Input" field before its OK button is
            // pressed.
            TopMenu<TextFieldDialog>().transform.Find("Input").GetComponent<TMP_InputField>().text = "kissa123";
            Click(MenuManager.Instance.GetTopmostMenu(), "OkButton");
            // The wait also covers the progress dialog being hidden again, so the next check does
            // not start while the first one's dialog is still up.
            Assert.True(RunFramesUntil(() => result != null && !ProgressDialogUI.progressDialogVisible));
            Assert.Equal(PasswordChecker.PasswordResult.OK, result);

            LoginThroughGame("teacher@school.example", "hevonen789");
            result = null;
            PasswordChecker.PasswordCheck(r => result = r);
            // Cancel answers at once, within the click, so no frames are run before the assertion.
            Click(MenuManager.Instance.GetTopmostMenu(), "CancelButton");
            Assert.Equal(PasswordChecker.PasswordResult.CANCELED, result);

            result = null;
            PasswordChecker.PasswordCheck(r => result = r);
            // After the cancel, a new check still waits for input. Neither the earlier user's
            // verified password nor the cancel answers it in advance.
            Assert.Null(result);
            Assert.NotNull(TopMenu<TextFieldDialog>());
        }

        [Fact]
        public void APlayersLogsArriveAtTheServer()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            Player player = RegisterPlayerThroughGame("Pekka");
            long playerID = player.playerID;

            DirectoryInfo unsynched = DataStorage.Instance.GetUnsynchedLogsDir(playerID);
            unsynched.Create();
            // A single log file with a minimal JSON body is written into the player's unsynched
            // log folder before sending.
            File.WriteAllText(Path.Combine(unsynched.FullName, "Level_2026-12-13.json"), "{\"level\":\"Stream 1:Level 1\"}");
            GraphoStatusCode? sent = null;
            LogServer.Instance.QueueNetworkCall(() => LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, player, (result, u, p) => sent = result, false), 10);
            Assert.True(RunFramesUntil(() => sent != null));
            Assert.Equal(GraphoStatusCode.OK, sent);
            // The server must receive exactly that file name for the player.
            Assert.Equal(new[] { "Level_2026-12-13.json" }, server.LogNames(playerID));
            // After a successful send, the unsynched folder is left with no files.
            Assert.Empty(unsynched.GetFiles());
        }

        /// <summary>
        /// The user menu changes the password only with the old one right; its logins button asks
        /// the password and opens the saved logins, where the selected ones are revoked.
        /// </summary>
        [Fact]
        public void TheUserMenuChangesThePasswordAndRevokesSavedLogins()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            GameObject menu = MenuManager.Instance.SwitchMenu(MenuManager.USER_MENU);
            // Two rounds on the same form: first a wrong old password, then the right one. Each
            // must show its message key as the dialog's text.
            foreach ((string old, string answer) in new[] { ("koira456", "changePasswordPasswordFailed"), ("kissa123", "changePasswordSucceeded") })
            {
                menu.transform.Find("OldPassword").GetComponent<InputField>().text = old;
                menu.transform.Find("NewPassword").GetComponent<InputField>().text = "hevonen789";
                menu.transform.Find("NewPassword2").GetComponent<InputField>().text = "hevonen789";
                // One frame lets the menu take in the typed fields before its submit button is
                // pressed.
                Engine.Step();
                Click(menu, "SubmitButton");
                Assert.True(RunFramesUntil(() => TopMenu<MessageDialogUI>() != null));
                Assert.Equal(answer, TopMenu<MessageDialogUI>().message.text);
                Click(MenuManager.Instance.GetTopmostMenu(), "CloseButton");
            }
            // After the successful change and the closed message, no menu is left open.
            Assert.False(MenuManager.Instance.InMenus());
            // The password really changed on the server: the old one is refused, the new one
            // accepted.
            Assert.Equal(GraphoStatusCode.InvalidLogin, LoginThroughGame("reader@school.example", "kissa123"));
            Assert.Equal(GraphoStatusCode.OK, LoginThroughGame("reader@school.example", "hevonen789"));

            MenuManager.Instance.SwitchMenu(MenuManager.USER_MENU);
            // The click goes to the object returned by the first SwitchMenu, so the user menu
            // shown again must be that same object.
            Click(menu, "ManageLoginsButton");
            GameObject password = MenuManager.Instance.GetTopmostMenu();
            password.transform.Find("Input").GetComponent<TMP_InputField>().text = "hevonen789";
            Click(password, "OkButton");
            // Until the dialog is topmost, the ?. gives null. The lifted comparison null > 0 is
            // false, so the loop goes on waiting instead of throwing.
            Assert.True(RunFramesUntil(() => TopMenu<ManageLoginsDialog>()?.transform.Find("Logins/List").childCount > 0));
            GameObject logins = MenuManager.Instance.GetTopmostMenu();
            Click(logins, "SelectAllButton");
            Click(logins, "ApplyButton");
            // The list is shown again, now empty, once the revocation of all selected logins has
            // been answered.
            Assert.True(RunFramesUntil(() => logins.transform.Find("Logins").gameObject.activeSelf && logins.transform.Find("Logins/List").childCount == 0));
            // The server's own list of saved logins confirms that nothing is left.
            Assert.Empty(Answer<List<AuthServer.SavedLogin>>(AuthServer.Instance, done =>
                AuthServer.Instance.ListLogins(UserHandler.Instance.CurrentUser, (user, result, saved) => done(saved))));
        }

        [Fact]
        public void APlayersGameStateIsSavedAndLoadedBackAndStaleDataIsRefused()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            Player player = RegisterPlayerThroughGame("Pekka");
            player.LoadLocalData();
            player.progress.SetSetting(ProgressID.letterCase, ItemCase.UpperCase);
            player.LocalGraphoPoints = 120;
            // The first save of the player's state makes the server's data version 1 and its
            // points 120. The next two assertions check that the client recorded both.
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.SetGameState(player, (result, p, lv, lt, lp, sv, st, sp) => done(result))));
            Assert.Equal(1, player.CurrentKnownServerDataVersion);
            Assert.Equal(120, player.ServerGraphoPoints);

            // Another device's copy, loaded from the server into an empty data folder.
            DataStorage.Instance.GetPlayerDir(player.playerID).Delete(true);
            Player loaded = new Player(player.playerID);
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.GetGameState(loaded, (result, p) => done(result))));
            Assert.Equal("Pekka", loaded.playerName);
            Assert.Equal(ItemCase.UpperCase, loaded.progress.GetSetting(ProgressID.letterCase, ItemCase.LowerCase));
            Assert.Equal(120, loaded.LocalGraphoPoints);

            // Data built on an older server version is refused with the server's version.
            loaded.LocalGraphoPoints = 90;
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.SetGameState(loaded, (result, p, lv, lt, lp, sv, st, sp) => done(result))));
            // The first player object still builds on version 1. Its save is refused as a
            // conflict, carrying the server's version 2 and points 90, and its own known version
            // stays at 1.
            System.Tuple<GraphoStatusCode, int, long> stale = Answer<System.Tuple<GraphoStatusCode, int, long>>(GameServer.Instance, done =>
                GameServer.Instance.SetGameState(player, (result, p, lv, lt, lp, sv, st, sp) => done(System.Tuple.Create(result, sv, sp))));
            Assert.Equal(System.Tuple.Create(GraphoStatusCode.GameStateConflict, 2, 90L), stale);
            Assert.Equal(1, player.CurrentKnownServerDataVersion);
        }

        [Fact]
        public void PlayerGroupsAndProfilesComeFromTheServer()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            Player player = RegisterPlayerThroughGame("Pekka");
            // The player's game state is saved before its group and profile are asked for.
            Answer<GraphoStatusCode>(GameServer.Instance, done => GameServer.Instance.SetGameState(player, (result, p, lv, lt, lp, sv, st, sp) => done(result)));

            System.Tuple<GraphoStatusCode, List<Player>, List<string>> groups = Answer<System.Tuple<GraphoStatusCode, List<Player>, List<string>>>(GameServer.Instance, done =>
                GameServer.Instance.GetGroupsAndPlayers((result, statusByte, players, names) => done(System.Tuple.Create(result, players, names))));
            Assert.Equal(GraphoStatusCode.OK, groups.Item1);
            // The user's only group is named from the user's ID followed by "_default".
            Assert.Equal(new[] { UserHandler.Instance.CurrentUser.UserID + "_default" }, groups.Item3);
            Assert.Equal(new[] { player.playerID }, groups.Item2.ConvertAll(p => p.playerID));

            // Profiles are refreshed for the players just listed, and the single one must keep its
            // name.
            List<Player> updated = Answer<List<Player>>(GameServer.Instance, done =>
                GameServer.Instance.UpdatePlayerProfiles(groups.Item2, (result, players) => done(players)));
            Assert.Equal("Pekka", Assert.Single(updated).playerName);
        }

        [Fact]
        public void SharedPlayersReachTheOtherUserWhenConfirmed()
        {
            StartGameConnections();
            StartGame();
            RegisterThroughGame("teacher@school.example", "kissa123");
            LoginThroughGame("teacher@school.example", "kissa123");
            Player player = RegisterPlayerThroughGame("Pekka");
            // The teacher's share dialog shares the player to the parent's address; its Done button closes it.
            GameObject share = MenuManager.Instance.SwitchMenu(MenuManager.SHARE_PLAYERS_DIALOG, shown => shown.GetComponent<SharePlayersDialog>().SelectedIDs = new List<long> { player.playerID });
            share.transform.Find("Email/Field").GetComponent<TMP_InputField>().text = "parent@home.example";
            Click(share, "Share");
            // The Done button becomes active only after the share has been answered, so the test
            // waits for it.
            Assert.True(RunFramesUntil(() => share.transform.Find("Done").gameObject.activeSelf));
            Click(share, "Done");
            Assert.False(MenuManager.Instance.InMenus());
            // The parent registers and logs in after the share, under the address it was sent to.
            RegisterThroughGame("parent@home.example", "koira456");
            LoginThroughGame("parent@home.example", "koira456");
            User parent = UserHandler.Instance.CurrentUser;

            List<PendingShare> pending = Answer<List<PendingShare>>(GameServer.Instance, done =>
                GameServer.Instance.ListPendingShares(parent, null, (result, shares) => done(shares)));
            // Exactly one share is pending. Its code is kept for entering in the sharing menu
            // below.
            string code = Assert.Single(pending).authCode;
            Assert.Equal(new[] { "Pekka" }, pending[0].playerNames);
            // Until the code is accepted, the shared player is not yet in the parent's group.
            Assert.DoesNotContain(player.playerID, Answer<List<long>>(GameServer.Instance, done =>
                GameServer.Instance.GetPlayersOfGroup(null, false, (result, ids, stamps) => done(ids))));

            // The parent's sharing menu (after the password) lists the share; its code, entered, is accepted.
            new GameObject("Sharing").AddComponent<SharingButton>().OnClick();
            GameObject password = MenuManager.Instance.GetTopmostMenu();
            password.transform.Find("Input").GetComponent<TMP_InputField>().text = "koira456";
            Click(password, "OkButton");
            Assert.True(RunFramesUntil(() => TopMenu<SharingSubmenu>() != null));
            GameObject sharing = MenuManager.Instance.GetTopmostMenu();
            Click(sharing, "PendingSharesButton");
            // The pending shares dialog counts as filled once its "Shares" object has two
            // children.
            Assert.True(RunFramesUntil(() => TopMenu<PendingSharesDialog>()?.transform.Find("Shares").childCount == 2));
            Click(MenuManager.Instance.GetTopmostMenu(), "DoneButton");
            Click(sharing, "EnterCodeButton");
            GameObject enter = MenuManager.Instance.GetTopmostMenu();
            enter.transform.Find("Code").GetComponent<TMP_InputField>().text = code;
            Click(enter, "AcceptButton");
            Assert.True(RunFramesUntil(() => TopMenu<ConfirmShareDialog>() != null));
            // The confirm dialog names the players of the code before the share is accepted.
            Assert.Equal("Pekka", MenuManager.Instance.GetTopmostMenu().transform.Find("Names").GetComponent<TMP_Text>().text);
            Click(MenuManager.Instance.GetTopmostMenu(), "AcceptButton");
            Assert.True(RunFramesUntil(() => TopMenu<SharingSubmenu>() != null));
            // After acceptance, the player's ID is among the parent's group players.
            Assert.Contains(player.playerID, Answer<List<long>>(GameServer.Instance, done =>
                GameServer.Instance.GetPlayersOfGroup(null, false, (result, ids, stamps) => done(ids))));
        }

        [Fact]
        public void MinilogsGoToTheServerAndComeBack()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            Player player = RegisterPlayerThroughGame("Pekka");
            // The minilog's startDate also names its file, so the same value finds the log again
            // after the round trip.
            ProtoMiniLog log = new ProtoMiniLog { levelName = "Stream 1:Level 1", startDate = 1765600000000L, levelTime = 42f };
            FileInfo file = DataStorage.Instance.GetPlayerGameFile(player.playerID, MiniLogs.UNSYNCHED_MINILOGS_DIR + "/" + log.startDate + ".minilog");
            file.Directory.Create();
            // The log is written serialized into the unsynched minilogs folder, where SendMinilogs
            // looks for it.
            FileOperations.WriteBinaryFileAuto(ProtoSerializer.SerializeProtoObject(log), file);
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.SendMinilogs(player, (result, u, p) => done(result))));
            // A successful send removes the file from the unsynched folder.
            Assert.False(File.Exists(file.FullName));

            // The synched minilogs folder is deleted, so only the server can supply the log to the
            // new Player object.
            DataStorage.Instance.GetPlayerGameDir(player.playerID, MiniLogs.SYNCHED_MINILOGS_DIR).Delete(true);
            Player other = new Player(player.playerID);
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.GetLogs(other, null, (result, p, cursor) => done(result))));
            // The log fetched with a null cursor is found again by its startDate, with its level
            // name.
            Assert.Equal("Stream 1:Level 1", other.MiniLogs.FindMiniLog(log.startDate).levelName);
        }

        [Fact]
        public void UserSettingsAreKeptOnTheServer()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            User user = UserHandler.Instance.CurrentUser;
            byte[] settings = { 1, 0, 0, 0, 3, 0, 0, 0, 0 };
            // Arbitrary bytes are stored as the user's settings, and the same nine bytes must come
            // back unchanged.
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done => GameServer.Instance.setUserSettings(user, settings, r => done(r))));
            Assert.Equal(settings, Answer<byte[]>(GameServer.Instance, done => GameServer.Instance.getUserSettings(user, (result, data) => done(data))));
        }

        [Fact]
        public void APlayerCodeIsValidOnlyWhenTheServerKnowsIt()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            User user = UserHandler.Instance.CurrentUser;
            Assert.Equal(GraphoStatusCode.InvalidAuthCode, Answer<GraphoStatusCode>(GameServer.Instance, done => GameServer.Instance.ValidatePlayerCode(user, "KOULU-7", r => done(r))));
            server.AddResearchCode((long)config.gameID, "KOULU-7");
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done => GameServer.Instance.ValidatePlayerCode(user, "KOULU-7", r => done(r))));
        }

        /// <summary>
        /// The feedback form, opened by a menu's feedback button, refuses a blank text and sends a
        /// written one with the typed address to the server; the thanks close it.
        /// </summary>
        [Fact]
        public void TheFeedbackFormRefusesABlankTextAndSendsAWrittenOne()
        {
            StartGameConnections();
            // Menus need the game's instance, so it is created before the exit menu is switched
            // to.
            Ekapeli.CreateInstance();
            GameObject menu = MenuManager.Instance.SwitchMenu(MenuManager.PLAYER_SELECTOR_EXIT_MENU);
            Click(menu, "FeedbackButton");
            Assert.True(RunFramesUntil(() => TopMenu<FeedbackScreen>() != null));
            GameObject form = MenuManager.Instance.GetTopmostMenu();

            // A text of spaces only counts as blank. Five frames later, nothing must have reached
            // the server.
            form.transform.Find("Feedback").GetComponent<TMP_InputField>().text = "  ";
            Click(form, "SubmitButton");
            Engine.Step(5);
            Assert.Empty(server.Feedback);

            form.transform.Find("Feedback").GetComponent<TMP_InputField>().text = "The letters are too small";
            form.transform.Find("Email").GetComponent<TMP_InputField>().text = "teacher@school.example";
            Click(form, "SubmitButton");
            Assert.True(RunFramesUntil(() => TopMenu<MessageDialogUI>() != null));
            // The server's first feedback entry holds both the text and the typed address.
            Assert.Equal("The letters are too small", server.Feedback[0]["feedback"]);
            Assert.Equal("teacher@school.example", server.Feedback[0]["email"]);
            Click(MenuManager.Instance.GetTopmostMenu(), "CloseButton");
            // Closing the thanks leaves the menu that opened the form on top.
            Assert.Same(menu, MenuManager.Instance.GetTopmostMenu());
        }

        [Fact]
        public void ALicenceKeyIsRefused()
        {
            StartGameConnections();
            // The screen is put together by hand: its input field and OK button fields are set
            // before OKPressed is called.
            GameObject screenObject = new GameObject("LicenseScreen");
            LicenseScreen screen = screenObject.AddComponent<LicenseScreen>();
            screen.input = screenObject.AddComponent<InputField>();
            screen.okButton = new GameObject("OK").AddComponent<Button>();
            screen.input.text = "ABCD-1234";
            screen.OKPressed();
            // The key must reach the server before the answer is checked.
            Assert.True(RunFramesUntil(() => server.LicenceKeys.Count == 1));
            // Ten more frames give the screen time to handle the server's answer before the
            // assertions.
            Engine.Step(10);
            Assert.Equal("ABCD-1234", server.LicenceKeys[0]);
            Assert.False(LicenseScreen.LicenseCodeSet());
            // A refused key leaves nothing saved under LicenseKey; null is the default asked for
            // when it is missing.
            Assert.True(string.IsNullOrEmpty(PlayerPrefs.GetString("LicenseKey", null)));
        }

        /// <summary>The game as its start leaves it: the game object, its sound engine and saver.</summary>
        private static void StartGame()
        {
            // Later steps, such as menus and the password dialog, use the three objects made here.
            Ekapeli.CreateInstance();
            QuateVia.sound.SoundEngine.CreateInstance();
            PlayerDataSaver.CreateInstance();
        }

        /// <summary>The login screen, as the game opens it.</summary>
        private static LoginScreen OpenLoginScreen()
        {
            StartGame();
            Game.Instance.ActivateModule(SceneName.LoginScreen);
            // The screen is returned only once its module can be found and game input is enabled,
            // so clicks are not lost while it opens.
            Assert.True(RunFramesUntil(() => GameModule.FindModule<LoginScreen>() != null && GInput.inputEnabled));
            return GameModule.FindModule<LoginScreen>();
        }

        private static void Click(Button button)
        {
            // The click is delivered straight to the button with a fresh PointerEventData, needing
            // no layout or raycast. The refused-form test presses a button that is not
            // interactable and expects nothing to reach the server.
            button.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        private static void Click(GameObject menu, string button)
        {
            // The button name is a path below the menu, found with Transform.Find, so nested names
            // such as "Email/Field" also work.
            Click(menu.transform.Find(button).GetComponent<Button>());
        }

        private static T TopMenu<T>() where T : Component
        {
            GameObject menu = MenuManager.Instance.GetTopmostMenu();
            // Null both when no menu is open and when the top menu lacks the component, so the
            // waits can poll it safely.
            return menu != null ? menu.GetComponent<T>() : null;
        }

        [Fact]
        public void AUserLogsInFromTheLoginScreen()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginScreen screen = OpenLoginScreen();
            UserLogin login = screen.loginUserGroup.GetComponent<UserLogin>();
            Assert.True(screen.loginUserGroup.activeSelf);
            Assert.False(screen.registerUserGroup.activeSelf);

            login.loginEmailInput.text = "reader@school.example";
            login.loginPasswordInput.text = "kissa123";
            // The stay-logged toggle is turned off before the submit.
            login.stayLoggedToggle.isOn = false;
            // One frame lets the form take in the typed fields before the submit button is
            // pressed.
            Engine.Step();
            Click(login.loginSubmitButton);

            // A successful login is seen as the PlayerSelector scene becoming the active scene.
            Assert.True(RunFramesUntil(() => SceneManager.GetActiveScene().name == SceneName.PlayerSelector.ToString()));
            Assert.Equal("reader@school.example", UserHandler.Instance.CurrentUser.UserName);
            Assert.False(ProgressDialogUI.progressDialogVisible);
        }

        [Fact]
        public void ThePlayerSelectorSendsALocalUserToTheLoginScreenWhereLocalModeIsOffWithThePhysicsStepKept()
        {
            StartGameConnections();
            StartGame();
            // With local mode off, a user who is only local cannot stay in the player selector.
            GameSettings.onlineSettings.AllowLocalMode = false;
            Game.Instance.ActivateModule(SceneName.PlayerSelector);

            Assert.True(RunFramesUntil(() => GameModule.FindModule<LoginScreen>() != null));
            // Going through the player selector must leave the physics step at 0.02 seconds.
            Assert.Equal(0.02f, Time.fixedDeltaTime);
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithTheLoginScreensMessage()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginScreen screen = OpenLoginScreen();
            UserLogin login = screen.loginUserGroup.GetComponent<UserLogin>();
            // With "ab" as the email, the form leaves its submit button not interactable after a
            // frame.
            login.loginEmailInput.text = "ab";
            login.loginPasswordInput.text = "koira456";
            Engine.Step();
            Assert.False(login.loginSubmitButton.interactable);

            login.loginEmailInput.text = "reader@school.example";
            Engine.Step();
            Click(login.loginSubmitButton);

            Assert.True(RunFramesUntil(() => TopMenu<LoginFailDialog>() != null));
            Assert.Equal(Localization.Language.Get("loginscreen_usernameOrPasswordFailed", "Servers"), TopMenu<LoginFailDialog>().message.text);
            // After the refused login, the current user is still the local one.
            Assert.True(UserHandler.Instance.CurrentUser.isLocal);
            // The dialog's way on: the screen's forgotten password group.
            TopMenu<LoginFailDialog>().ForgotPassword();
            Assert.True(screen.forgottenPasswordGroup.activeSelf);
            Assert.False(screen.loginUserGroup.activeSelf);
        }

        private static UserRegistration FillRegistration(LoginScreen screen, string email, string password)
        {
            // The register screen is shown, and both password fields get the same password, so
            // only the email or the password itself can be refused.
            screen.ShowScreen(LoginScreens.RegisterUser);
            UserRegistration registration = screen.registerUserGroup.GetComponent<UserRegistration>();
            registration.newUserEmailInput.text = email;
            registration.newUserPasswordInput.text = password;
            registration.newUserPasswordInput2.text = password;
            // One frame lets the form check its fields and set its submit button and its Invalid
            // markers.
            Engine.Step();
            return registration;
        }

        [Fact]
        public void ANewUserRegistersFromTheLoginScreen()
        {
            StartGameConnections();
            LoginScreen screen = OpenLoginScreen();
            UserRegistration registration = FillRegistration(screen, "reader@school.example", "kissa123");
            Assert.True(registration.newUserSubmitButton.interactable);
            Click(registration.newUserSubmitButton);

            Assert.True(RunFramesUntil(() => TopMenu<MessageDialogUI>() != null));
            Assert.True(server.HasUser("reader@school.example"));
            Assert.Equal(Localization.Language.Get("registration_successInfo", "Servers"), TopMenu<MessageDialogUI>().message.text);
            // Closing the message clears the form and leads to the login.
            TopMenu<MessageDialogUI>().CloseDialog();
            // Two frames let the dialog's closing clear the form and switch the screen to the
            // login group.
            Engine.Step(2);
            Assert.Equal(string.Empty, registration.newUserEmailInput.text);
            Assert.True(screen.loginUserGroup.activeSelf);
            Assert.False(screen.registerUserGroup.activeSelf);
        }

        [Theory]
        [InlineData("reader@school", "kissa123", "Email")]
        [InlineData("reader@school.example", "kissakoira", "Password")]
        public void ABadEmailOrWeakPasswordIsRefusedByTheRegistrationForm(string email, string password, string badField)
        {
            StartGameConnections();
            LoginScreen screen = OpenLoginScreen();
            UserRegistration registration = FillRegistration(screen, email, password);
            Assert.False(registration.newUserSubmitButton.interactable);
            // Each case must show the Invalid marker under the field named by badField.
            Assert.True(screen.registerUserGroup.transform.Find(badField + "/Invalid").gameObject.activeSelf);
            Click(registration.newUserSubmitButton);
            // The click goes to a button that is not interactable. Ten frames later, the server
            // must still have no such user.
            Engine.Step(10);
            Assert.False(server.HasUser(email));
        }

        [Fact]
        public void RegisteringAnExistingUserIsRefusedWithTheFormsMessage()
        {
            StartGameConnections();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginScreen screen = OpenLoginScreen();
            Click(FillRegistration(screen, "reader@school.example", "hevonen789").newUserSubmitButton);

            Assert.True(RunFramesUntil(() => TopMenu<LoginFailDialog>() != null));
            Assert.Equal(Localization.Language.Get("registrationFailedUserAlreadyExists", "Servers"), TopMenu<LoginFailDialog>().message.text);
        }

        /// <summary>A player made by the current user as the creation form makes it, with progress.</summary>
        private static Player CreatePlayerWithProgress(string name, List<long> groups)
        {
            // The player starts with a temporary ID from PlayerHandler and is registered the way
            // the creation form does it.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            Player made = null;
            // Only an OK result keeps the returned player. Any other result leaves made null, so
            // the wait times out and the test fails.
            PlayerHandler.RegisterNewPlayer(player, groups, (result, p, oldID, newID) => made = result == GraphoStatusCode.OK ? p : null);
            Assert.True(RunFramesUntil(() => made != null));
            // The progress setting is saved locally. The points are set after that save, and the
            // later server loads still expect the 120.
            made.progress.SetSetting(ProgressID.letterCase, ItemCase.UpperCase);
            made.SaveLocalData();
            made.LocalGraphoPoints = 120;
            return made;
        }

        /// <summary>The player's data as another device loads it from the server.</summary>
        private static Player LoadedFromServer(long playerID)
        {
            Player loaded = new Player(playerID);
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.GetGameState(loaded, (result, p) => done(result))));
            return loaded;
        }

        [Fact]
        public void PlayersMadeWithoutAnAccountAreAdoptedByTheUserWhoLogsIn()
        {
            StartGameConnections();
            StartGame();
            // An empty group list, with nobody logged in, gives a player that is not registered
            // with any account.
            Player local = CreatePlayerWithProgress("Aino", new List<long>());
            Assert.False(local.IsRegistered);
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");

            // After the login, the adopter menu opens because an adoptable local player exists.
            PlayerAdopter.OpenPlayerAdopterIfRequired(0);
            PlayerAdopter adopter = TopMenu<PlayerAdopter>();
            AdoptablePlayerEntry entry = Assert.Single(adopter.GetComponentsInChildren<AdoptablePlayerEntry>());
            Assert.Equal("Aino", entry.playerName.text);
            // The adoptable entry is listed already selected.
            Assert.True(entry.toggle.isOn);
            adopter.AdoptSelected();

            // The group holding one player and the game server being idle mark that the adoption
            // has finished.
            Assert.True(RunFramesUntil(() => UserHandler.Instance.CurrentUser.CurrentGroup.count == 1 && !GameServer.Instance.IsProcessing));
            Player adopted = Assert.Single(UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers);
            Assert.True(adopted.IsRegistered);
            // The adopted player is no longer offered for adoption.
            Assert.Empty(PlayerAdopter.GetAdoptablePlayers());
            Player loaded = LoadedFromServer(adopted.playerID);
            Assert.Equal("Aino", loaded.playerName);
            Assert.Equal(ItemCase.UpperCase, loaded.progress.GetSetting(ProgressID.letterCase, ItemCase.LowerCase));
            Assert.Equal(120, loaded.LocalGraphoPoints);
        }

        [Fact]
        public void ForceSyncSendsAPlayersDataAndDropsTheLocalCopyToLoadItAgain()
        {
            StartGameConnections();
            StartGame();
            RegisterThroughGame("reader@school.example", "kissa123");
            LoginThroughGame("reader@school.example", "kissa123");
            // The player goes into the current user's group, so the player selector lists it.
            Player player = CreatePlayerWithProgress("Pekka", new List<long> { UserHandler.Instance.CurrentUser.CurrentGroup.groupID });
            Game.Instance.ActivateModule(SceneName.PlayerSelector);
            Assert.True(RunFramesUntil(() => SceneManager.GetActiveScene().name == SceneName.PlayerSelector.ToString()));

            // The force sync dialog lists the group's single player, and its toggle selects it for
            // upload.
            ForceSync sync = MenuManager.Instance.SwitchMenu(MenuManager.FORCE_SYNC_DIALOG).GetComponent<ForceSync>();
            AdoptablePlayerEntry entry = Assert.Single(sync.GetComponentsInChildren<AdoptablePlayerEntry>());
            Assert.Equal(player.playerID, entry.PlayerID);
            entry.toggle.isOn = true;
            sync.ForceUploadSelected();
            // The selector may send the new player's pending data too, before or after.
            Assert.True(RunFramesUntil(() => player.CurrentKnownServerDataVersion >= 1 && !GameServer.Instance.IsProcessing));
            Assert.Equal(120, LoadedFromServer(player.playerID).LocalGraphoPoints);

            string started = null;
            // The listener is added before the download, so the scene start that the download
            // causes is not missed.
            Game.Instance.SceneStartedEvent += name => started = name;
            sync.GetComponentInChildren<AdoptablePlayerEntry>().toggle.isOn = true;
            sync.ForceDownloadSelected();
            // The download deletes the local player file at once and closes the menus before any
            // frame runs.
            Assert.False(PlayerHandler.GetPlayerFile(player.playerID).Exists);
            Assert.False(MenuManager.Instance.InMenus());
            // The player selector starts again, to load the player from the server.
            Assert.True(RunFramesUntil(() => started == SceneName.PlayerSelector.ToString()));
        }

        [Fact]
        public void TheMinilogAnalysisLoadsThePlayersDataFromTheServer()
        {
            StartGameConnections();
            StartGame();
            RegisterThroughGame("researcher@school.example", "kissa123");
            LoginThroughGame("researcher@school.example", "kissa123");
            Player player = CreatePlayerWithProgress("Pekka", new List<long> { UserHandler.Instance.CurrentUser.CurrentGroup.groupID });
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.SetGameState(player, (result, p, lv, lt, lp, sv, st, sp) => done(result))));
            long playerID = player.playerID;
            // The computer knows the player's data on the server but has lost its own copy.
            DataStorage.Instance.GetPlayerGameFile(playerID, PlayerProgress.PROGRESS_FILE_NAME).Delete();
            // The cache is cleared, so PlayerHandler reads the player from disk and finds its data
            // missing.
            PlayerHandler.ClearCacheForTesting();

            GameObject tool = new GameObject("AnalyseMinilogs");
            AnalyseMinilogs analysis = tool.AddComponent<AnalyseMinilogs>();
            analysis.label = new GameObject("Label").AddComponent<Text>();
            analysis.label2 = new GameObject("Label2").AddComponent<Text>();
            analysis.Analyse();
            // The analysis has loaded the data once the progress file exists again and the game
            // server is idle.
            Assert.True(RunFramesUntil(() => DataStorage.Instance.GetPlayerGameFile(playerID, PlayerProgress.PROGRESS_FILE_NAME).Exists && !GameServer.Instance.IsProcessing));

            // The cache is cleared again, so LoadPlayer reads the files that the analysis just
            // wrote.
            PlayerHandler.ClearCacheForTesting();
            Player analysed = PlayerHandler.LoadPlayer(playerID);
            analysed.LoadLocalData();
            Assert.Equal("Pekka", analysed.playerName);
            Assert.Equal(ItemCase.UpperCase, analysed.progress.GetSetting(ProgressID.letterCase, ItemCase.LowerCase));
            Assert.Equal(120, analysed.LocalGraphoPoints);
        }

        [Fact]
        public void TheMinilogAnalysisLoadsThePlayersThatThisComputerHasNeverHad()
        {
            StartGameConnections();
            StartGame();
            RegisterThroughGame("researcher@school.example", "kissa123");
            LoginThroughGame("researcher@school.example", "kissa123");
            Player player = CreatePlayerWithProgress("Pekka", new List<long> { UserHandler.Instance.CurrentUser.CurrentGroup.groupID });
            Assert.Equal(GraphoStatusCode.OK, Answer<GraphoStatusCode>(GameServer.Instance, done =>
                GameServer.Instance.SetGameState(player, (result, p, lv, lt, lp, sv, st, sp) => done(result))));
            long playerID = player.playerID;
            // The player was made on another computer: this one has neither the player nor its data.
            DataStorage.Instance.GetPlayerGameFile(playerID, PlayerProgress.PROGRESS_FILE_NAME).Delete();
            // The player file is deleted too, so the computer has neither the player nor its data
            // before the analysis.
            PlayerHandler.GetPlayerFile(playerID).Delete();
            PlayerHandler.ClearCacheForTesting();

            GameObject tool = new GameObject("AnalyseMinilogs");
            AnalyseMinilogs analysis = tool.AddComponent<AnalyseMinilogs>();
            analysis.label = new GameObject("Label").AddComponent<Text>();
            analysis.label2 = new GameObject("Label2").AddComponent<Text>();
            analysis.Analyse();
            // The progress file appearing again shows that the analysis fetched a player this
            // computer had no file for.
            Assert.True(RunFramesUntil(() => DataStorage.Instance.GetPlayerGameFile(playerID, PlayerProgress.PROGRESS_FILE_NAME).Exists && !GameServer.Instance.IsProcessing));

            PlayerHandler.ClearCacheForTesting();
            Player analysed = PlayerHandler.LoadPlayer(playerID);
            analysed.LoadLocalData();
            Assert.Equal("Pekka", analysed.playerName);
            Assert.Equal(120, analysed.LocalGraphoPoints);
        }
    }
}
