/*
 * A Unity debug panel that drives the auth, game and log servers from UI fields. Each public
 * method is a button handler: it reads input fields, usually finds the user whose address is in
 * emailField through UserHandler, and hands a lambda to a server singleton's QueueNetworkCall with
 * the argument 10. The matching private callback logs the outcome and sometimes writes a value
 * back into a field, such as a refresh token, auth token or player ID. Some handlers also set
 * UserHandler.Instance.CurrentUser, which later handlers and callbacks read.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.connection;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.user;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using static QuateVia.connection.GraphoServerConnection.ILogServer;

/// <summary>
/// Public fields are serialized by Unity, so the UI objects they reference can be wired up in the
/// inspector.
/// </summary>
public class ConnectionTest : MonoBehaviour
{
    /// <summary>
    /// RegisterUser and GetMiniLogLinks turn this group's interactable flag off, and their
    /// callbacks turn it back on, so the panel can't be used while those requests are pending.
    /// </summary>
    public CanvasGroup canvasGroup;
    public InputField emailField;
    public InputField passwordField;
    public InputField deviceNameField;
    public InputField refreshTokenField;
    public InputField authTokenField;

    /// <summary>
    /// These fields feed RegisterPlayer. newPlayerIDField is also overwritten with the server's ID
    /// after registration, and GetMiniLogLinks reads it to pick a player.
    /// </summary>
    public InputField newPlayerNameField;
    public InputField newPlayerIDField;
    public Toggle newPlayerGenderGirl;
    public InputField newPlayerCodeField;

    // Start is called before the first frame update
    void Start()
    {
        // If a stored user matches the email field and has a refresh token, its token and device
        // name are prefilled. Otherwise only the default device name from Ekapeli is filled in.
        var user = UserHandler.Instance.FindUser(emailField.text);
        if (user != null && user.RefreshToken != null)
        {
            refreshTokenField.text = user.RefreshToken;
            deviceNameField.text = user.deviceName;
        } else
        {
            deviceNameField.text = Ekapeli.deviceName;
        }
    }

    public void RegisterUser()
    {
        Debug.Log("Registering " + emailField.text);
        // The group is disabled here and re-enabled at the start of RegisterUserCallback.
        canvasGroup.interactable = false;
        // The lambda reads the field texts when the queued call runs, not when the button is
        // pressed, so edits made in between are what get sent.
        AuthServer.Instance.QueueNetworkCall(() => { AuthServer.Instance.RegisterUser(emailField.text, passwordField.text, RegisterUserCallback); }, 10);
    }

    private void RegisterUserCallback(AuthServer.RegisterUserResult result)
    {
        canvasGroup.interactable = true;
        Debug.Log("register user result: " + result);
        // The user is looked up again by email after registration so its name and ID can be
        // logged.
        var user = UserHandler.Instance.FindUser(emailField.text);
        Debug.Log("Username " + user.UserName + ", ID " + user.UserID);
    }

    public void LoginUser()
    {
        Debug.Log("Logging in " + emailField.text);
        AuthServer.Instance.QueueNetworkCall(() => { AuthServer.Instance.LoginWithPassword(emailField.text, passwordField.text, deviceNameField.text, true, LoginWithPasswordCallback); }, 10);
    }

    private void LoginWithPasswordCallback(GraphoStatusCode result, long loginAgainTimer)
    {
        if (result == GraphoStatusCode.OK)
        {
            // On success the refresh token comes from UserHandler's CurrentUser, not from the
            // callback arguments. Assigning CurrentUser back writes the same object again.
            var user = UserHandler.Instance.CurrentUser;
            Debug.Log("Login successful, refresh token received");
            string tempToken = user.RefreshToken;
            refreshTokenField.text = tempToken;
            UserHandler.Instance.CurrentUser = user;
        }
        else
        {
            Debug.Log("Login failed: " + result);
            // The token field is cleared on failure so an earlier token isn't left on screen.
            refreshTokenField.text = string.Empty;
        }
    }

    private void getAuthTokenCallback(GraphoStatusCode result, User user)
    {
        // UI changes are marshalled onto the main thread through Loom, because Unity UI objects
        // may only be touched from the main thread.
        Loom.QueueOnMainThread(() => {
            canvasGroup.interactable = true;
            if (result == GraphoStatusCode.OK)
            {
                string tempToken = user.AuthToken;
                Debug.Log("Auth token received");
                authTokenField.text = tempToken;
            }
            else
            {
                Debug.LogError("Get auth token result: " + result);
            }
        });
    }

    private void ChangePasswordCallback(AuthServer.ChangePasswordResult result)
    {
        Debug.Log("change password result: " + result);
    }

    private void RequestPasswordCallback(AuthServer.RequestPasswordResult result)
    {
        Debug.Log("request password result: " + result);
    }

    public void RegisterPlayer()
    {
        // int.Parse throws a FormatException on empty or non-numeric text, so the ID field must
        // hold a number first; "42" gives Player(42). The gender toggle maps on to girl and off to
        // boy.
        Player newPlayer = new Player(int.Parse(newPlayerIDField.text));
        newPlayer.playerName = newPlayerNameField.text;
        newPlayer.gender = newPlayerGenderGirl.isOn ? Gender.girl : Gender.boy;
        newPlayer.excludedFromAnalysis = false;
        newPlayer.ResearchCode = newPlayerCodeField.text;
        Debug.Log("Registering player " + newPlayer.playerName + " for user " + UserHandler.Instance.CurrentUser.UserName);
        // An empty list is passed as the second argument, along with the player built above.
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.RegisterPlayer(newPlayer, new List<long>(), RegisterPlayerCallback); }, 10);
    }
    private void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long playerid)
    {
        Debug.Log("register player result: " + result + " player id " + playerid);
        // The server-assigned ID replaces the typed one, so GetMiniLogLinks can use it afterwards.
        newPlayerIDField.text = playerid.ToString();
    }
    public void GetPlayers()
    {
        // The user found here is used only in the log line; the request itself passes a null first
        // argument and true.
        var user = UserHandler.Instance.FindUser(emailField.text);
        Debug.Log("Getting players of user " + user.UserName);
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.GetPlayersOfGroup(null, true, GetPlayersCallback); }, 10);
    }

    private void GetPlayersCallback(GraphoStatusCode result, List<long> playerIDs, List<DateTime> serverTimeStamps)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log("Players fetched:");
            // Only the IDs are logged; the serverTimeStamps list is received but not printed.
            foreach (var playerid in playerIDs)
            {
                Debug.Log("Player " + playerid);
            }
            return;
        }
        else
        {
            Debug.LogError("Could not fetch players - " + result);
        }

    }

    public void GetPlayerProfiles()
    {
        var user = UserHandler.Instance.FindUser(emailField.text);
        // CurrentUser is set before the request so GetPlayerProfilesCallback logs this user's
        // name.
        UserHandler.Instance.CurrentUser = user;
        List<Player> players = new List<Player>();
        Debug.Log("Getting player profiles of user " + user.UserName);
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.UpdatePlayerProfiles(players, GetPlayerProfilesCallback); }, 10);
    }
    private void GetPlayerProfilesCallback(GraphoStatusCode result, List<Player> updatedPlayers)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log("Updated player profiles fetched for user: " + UserHandler.Instance.CurrentUser.UserName);
            foreach (var p in updatedPlayers)
            {
                Debug.Log("" + p.playerID + " - " + p.playerName);
            }
            return;
        }
        else
        {
            Debug.LogError("Could not fetch player profiles - " + result);
        }
    }

    public void SendGameData()
    {
        var user = UserHandler.Instance.FindUser(emailField.text);
        // The first player in the group's iteration order is the one that gets changed and sent.
        var iter = user.CurrentGroup.iterablePlayers.GetEnumerator();
        iter.MoveNext();
        var player = iter.Current;
        // Fixed test values are applied locally before sending: ChangeCoinCount(100), one AddTimes
        // entry for "Stream 1:Level 1", and ChangeGraphoPointsCount(5).
        player.progress.ChangeCoinCount(100);
        player.progress.playedLevels.AddTimes("Stream 1:Level 1", 1, 1);
        player.ChangeGraphoPointsCount(5);
        Debug.Log("Updating game data for player " + player.playerName);
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.SetGameState(player, SetGameDataCallback, false); }, 10);
    }
    private void SetGameDataCallback(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
    {
        if (result == GraphoStatusCode.OK)
        {
            // Only the server time stamp is printed; the local and server versions and point
            // counts are also available to this callback.
            Debug.Log("Game data sent, new time stamp:" + serverDataTimeStamp);
            return;
        }
        else
        {
            Debug.LogError("Failed! " + result);
        }
    }

    public void SendLogs()
    {
        var user = UserHandler.Instance.FindUser(emailField.text);
        // A fake log is built and ended for each player in the user's current group; ending it is
        // the only step taken after creating it.
        foreach (var player in user.CurrentGroup.iterablePlayers)
        {
            var log = CreateTestLog(user, player);

            log.EndLog();
        }

        Debug.Log("Created fake logs, sending now");
    }

    /// <summary>
    /// Builds a level log for one player: a scene start, a level start, ten fake trials, a level
    /// end marked Quit, and a scene end. Each 5 ms Thread.Sleep blocks the calling thread. A trial
    /// sleeps five or six times, so one log takes at least 1+50 sleeps, about 255 ms, and at most
    /// 1+60, about 305 ms.
    /// </summary>
    private GameLog CreateTestLog(User user, Player player)
    {
        var log = GameLog.StartLog(GameLogType.Level, LaunchConfig.Instance.gameID, user.UserID, player.playerID, player.ResearchCode);
        log.LogEvent(GameLogEventType.SceneStart);

        var level = new GameLevel("Generic-PseudoRandom");
        level.FullName = "TestStream: Fake Test Level 1";
        log.StartLevel(level);
        Thread.Sleep(5);

        // The fixed seed 123456 makes the sequence of correct and wrong trials the same on every
        // run.
        var rnd = new System.Random(123456);
        var fakeLevel = new QuateVia.UnitTest.FakeLevelHelper(0);

        const int numTrials = 10;
        for (int i = 0; i < numTrials; i++)
        {
            var trial = fakeLevel.CreateFakeTrial();
            log.StartTrial();
            log.LogTrialValues(trial, trial.Items);
            Thread.Sleep(5);
            log.LogTrialEvent(GameLogEventType.TrialSoundStart);
            Thread.Sleep(5);
            log.LogTrialEvent(GameLogEventType.TrialSoundEnd);
            Thread.Sleep(5);
            log.LogTrialEvent(GameLogEventType.TrialItemsSelectable);
            Thread.Sleep(5);

            TrialResult result = TrialResult.Undetermined;
            // Next(0, 2) returns only 0 or 1. A 0 logs a correct first pick; a 1 logs a wrong pick
            // followed by the correct one.
            int pick = rnd.Next(0, 2);
            if ( pick <= 0)
            {
                log.ItemSelected(trial.firstTarget.loggingName, true);
                result = TrialResult.CorrectOnFirst;
            } else
            {
                // The wrong pick is always the first distractor. All distractor names are then
                // joined with commas, for example "a,b", into the unselectable-items event, and
                // finally the target is picked. That event uses name, while the selections use
                // loggingName.
                log.ItemSelected(trial.GetDistractors()[0].loggingName, false);
                result = TrialResult.Wrong;

                StringBuilder sb = new StringBuilder();
                foreach (var d in trial.GetDistractors())
                {
                    if (sb.Length > 0) { sb.Append(','); }
                    sb.Append(d.name);
                }
                log.LogTrialEvent(GameLogEventType.TrialItemsUnselectable, new LogEventParameter("items", sb.ToString()));
                Thread.Sleep(5);
                log.ItemSelected(trial.firstTarget.loggingName, true);
            }

            log.EndTrial(result);
            log.TrialFinished();
            Thread.Sleep(5);
        }

        // The level always ends with the Quit result, whatever the trial results were.
        log.EndLevel(new List<LogEventParameter>() { new LogEventParameter("result", LevelResult.Quit.ToString()) });
        log.LogEvent(GameLogEventType.SceneEnd);

        return log;
    }

    private void SendLogsCallback(GraphoStatusCode result, User user, Player player)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log("Logs sent for player " + player.playerID);
        }
        else
        {
            Debug.LogError("Log sending failed for player " + player.playerID + " - " + result);
        }
    }

    public void GetLogs()
    {
        // Only writes a debug message; fetching minilogs goes through GetMiniLogLinks.
        Debug.Log("Using download links now");
    }

    /// <summary>
    /// Picks one player: a player typed into the ID field takes priority; otherwise the first
    /// registered player that has played levels and more than one minilog is chosen.
    /// </summary>
    public void GetMiniLogLinks()
    {
        var user = UserHandler.Instance.FindUser(emailField.text);
        Player chosen = null;
        

        Debug.Log("Checking " + user.CurrentGroup.count + " players");

        if (!string.IsNullOrEmpty(newPlayerIDField.text))
        {
            // long.Parse throws on non-numeric text, and LoadLocalData is called on whatever
            // LoadPlayer returns.
            chosen = PlayerHandler.LoadPlayer(long.Parse(newPlayerIDField.text));
            chosen.LoadLocalData();
        }

        if (chosen == null)
        {
            foreach (var player in user.CurrentGroup.iterablePlayers)
            {
                // Players that aren't registered are skipped with a debug line.
                if (!player.IsRegistered)
                {
                    Debug.Log("Player " + player.playerID + " is local");
                    continue;
                }

                player.LoadLocalData();
                // Count > 1 requires at least two minilogs, so a player with exactly one is passed
                // over.
                if (player.progress != null && player.playedLevels != null && player.playedLevels.GetTimesTriedAllLevels() > 0 && player.MiniLogs.miniLogs.Count > 1)
                {
                    chosen = player;
                    break;
                }
            }
        }

        
        if (chosen == null)
        {
            Debug.LogError("no suitable player");
            return;
        }

        // Disabled until GetMiniLogLinksCallback re-enables it, including when the request fails.
        canvasGroup.interactable = false;

        // The second argument is null; the cursor passed to the callback is received but not
        // logged.
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.GetLogs(chosen,null, GetMiniLogLinksCallback); }, 10);
    }

    private void GetMiniLogLinksCallback(GraphoStatusCode result, Player player, string cursor)
    {
        canvasGroup.interactable = true;
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log("Got minilogs!");
        }
        else
        {
            Debug.LogError("Failed to get minilog links: " + result);
        }
    }

    public void SendMiniLogs()
    {
        var user = UserHandler.Instance.FindUser(emailField.text);

        Debug.Log("Checking " + user.CurrentGroup.count + " players for minilogs");

        // One request is queued per registered player with at least one tried level. Unlike
        // GetMiniLogLinks, the minilog count isn't checked here.
        foreach (var player in user.CurrentGroup.iterablePlayers)
        {
            if (!player.IsRegistered)
            {
                continue;
            }

            player.LoadLocalData();
            if (player.progress != null && player.playedLevels != null && player.playedLevels.GetTimesTriedAllLevels() > 0)
            {
                SendPlayerMiniLogs(user, player);
            }
        }
    }

    private void SendPlayerMiniLogs(User user, Player player)
    {
        Debug.Log("Player " + player.playerID + " has logs, queuing");
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.SendMinilogs(player, SendMiniLogsCallbackMethod); }, 10);
    }

    private void SendMiniLogsCallbackMethod(GraphoStatusCode result, User user, Player player)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log("Sent minilogs for player " + player.playerID);
        }
        else
        {
            Debug.LogError("Minilog sending failed: " + result);
        }
    }

    public void ValidateResearchCode()
    {
        // CurrentUser and the code field are read when the queued call runs, not when the button
        // is pressed.
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.ValidatePlayerCode(UserHandler.Instance.CurrentUser, newPlayerCodeField.text, result =>
        {
            Debug.Log("Validation result: " + result);
        }); }, 10);
    }

    /// <summary>
    /// The three ping handlers share one flow against different servers: they request the server
    /// time and log it on OK, or log the status code otherwise.
    /// </summary>
    public void PingAuth()
    {
        Debug.Log("Pinging auth server...");
        AuthServer.Instance.QueueNetworkCall(() => { AuthServer.Instance.GetServerTime((result, serverTime) =>
        { if (result == GraphoStatusCode.OK)
            {
                Debug.Log("Auth server time is " + serverTime);
            }
            else
            {
                Debug.LogError("Failed to get auth server time: " + result);
            }
        }); }, 10);
    }

    public void PingLog()
    {
        Debug.Log("Pinging log server...");
        LogServer.Instance.QueueNetworkCall(() => { LogServer.Instance.GetServerTime((result, serverTime) =>
        {
            if (result == GraphoStatusCode.OK)
            {
                Debug.Log("Log server time is " + serverTime);
            }
            else
            {
                Debug.LogError("Failed to get log server time: " + result);
            }
        }); }, 10);
    }

    public void PingGame()
    {
        Debug.Log("Pinging game server...");
        GameServer.Instance.QueueNetworkCall(() => { GameServer.Instance.GetServerTime((result, serverTime) =>
        {
            if (result == GraphoStatusCode.OK)
            {
                Debug.Log("Game server time is " + serverTime);
            }
            else
            {
                Debug.LogError("Failed to get game server time: " + result);
            }
        }); }, 10);
    }
}
