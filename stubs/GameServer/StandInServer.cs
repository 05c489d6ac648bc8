// Stand-in for the game's server: not its code. It answers the game's connection classes from
// what they have sent it, kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServerStandIn
{
    /// <summary>
    /// Listens on http://127.0.0.1:port. POST /authclient, /gameclient and /logclient take the
    /// game's binary packets; POST /feedback and /error take the game's forms; POST /activate is
    /// the licence server, which refuses every key. Start(port) and Stop() run it in-process.
    /// </summary>
    public class StandInServer
    {
        /// <summary>The protocol version of each packet path, as the game's connections send it.</summary>
        private static readonly Dictionary<string, byte> ProtocolVersions = new Dictionary<string, byte>
        {
            { "authclient", 4 },
            { "gameclient", 3 },
            { "logclient", 2 },
        };

        private static readonly Dictionary<string, Command[]> PathCommands = new Dictionary<string, Command[]>
        {
            { "authclient", new[] { Command.GetTime, Command.RegisterUser, Command.LoginUser, Command.GetAuthToken, Command.RemoveRefreshToken,
                Command.ChangePassword, Command.RequestPasswordEmail, Command.ValidatePassword, Command.ListLogins, Command.RemoveLogins } },
            { "gameclient", new[] { Command.GetTime, Command.RegisterPlayer, Command.GetPlayerToken, Command.GetPlayersOfGroup, Command.GetPlayerIDsResearch,
                Command.UpdatePlayerGroup, Command.SharePlayers, Command.SharePlayerGroup, Command.ListPendingShares, Command.ListCreatedShares, Command.ConfirmShare,
                Command.SetGameState, Command.GetGameState, Command.GetPlayerGroupsAndPlayers, Command.GetPlayerProfiles, Command.SendMinilogs, Command.GetMinilogs,
                Command.ValidatePlayerCode, Command.GetGameSettings, Command.SetGameSettings } },
            { "logclient", new[] { Command.GetTime, Command.SendLogsV2, Command.GetLogsV2 } },
        };

        public const int MinPasswordLength = 8;
        public const int FailedLoginsBeforeLock = 5;
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);
        /// <summary>The largest log batch accepted, in bytes of file content.</summary>
        public const int MaxLogBatchBytes = 4 * 1024 * 1024;

        private readonly object stateLock = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Login> refreshTokens = new Dictionary<string, Login>();
        private readonly Dictionary<string, Token> authTokens = new Dictionary<string, Token>();
        private readonly Dictionary<string, Token> playerTokens = new Dictionary<string, Token>();
        private readonly Dictionary<long, StoredPlayer> players = new Dictionary<long, StoredPlayer>();
        private readonly Dictionary<string, Group> groups = new Dictionary<string, Group>();
        private readonly List<Share> shares = new List<Share>();
        private readonly Dictionary<long, List<StoredLog>> logs = new Dictionary<long, List<StoredLog>>();
        private readonly Dictionary<long, List<StoredLog>> minilogs = new Dictionary<long, List<StoredLog>>();
        /// <summary>The research codes of each game ID, which a researcher gives the server (AddResearchCode).</summary>
        private readonly Dictionary<long, HashSet<string>> researchCodes = new Dictionary<long, HashSet<string>>();
        private readonly List<Dictionary<string, string>> feedback = new List<Dictionary<string, string>>();
        private readonly List<Dictionary<string, string>> errorReports = new List<Dictionary<string, string>>();
        private readonly List<string> licenceKeys = new List<string>();
        private readonly List<string> passwordEmails = new List<string>();
        private long nextUserID = 1000;
        private long nextPlayerID = 50000;

        private WebApplication app;

        public int Port { get; private set; }

        /// <summary>The address to give QUATEVIA_SERVER_ADDRESS, e.g. "http://127.0.0.1:8080".</summary>
        public string Address => "http://127.0.0.1:" + Port;

        public void Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, port);
                options.Limits.MaxRequestBodySize = 64 * 1024 * 1024;
            });
            app = builder.Build();
            app.MapPost("/{path}", Handle);
            app.StartAsync().GetAwaiter().GetResult();
            Port = port;
        }

        public void Stop()
        {
            if (app != null)
            {
                app.StopAsync().GetAwaiter().GetResult();
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
                app = null;
            }
        }

        /// <summary>Blocks until the process is told to stop (Ctrl+C or SIGTERM), then stops.</summary>
        public void WaitForShutdown()
        {
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
            Stop();
        }

        /// <summary>A free port on 127.0.0.1, for tests.</summary>
        public static int FreePort()
        {
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // What the server has been sent, for tests and the console.

        public bool HasUser(string email)
        {
            lock (stateLock)
            {
                return accounts.ContainsKey(email);
            }
        }

        public IReadOnlyList<string> LogNames(long playerID)
        {
            lock (stateLock)
            {
                return logs.TryGetValue(playerID, out List<StoredLog> list) ? list.Select(l => l.name).ToList() : new List<string>();
            }
        }

        public byte[] LogContent(long playerID, string name)
        {
            lock (stateLock)
            {
                return logs.TryGetValue(playerID, out List<StoredLog> list) ? list.Where(l => l.name == name).Select(l => l.content).LastOrDefault() : null;
            }
        }

        public IReadOnlyList<Dictionary<string, string>> Feedback
        {
            get { lock (stateLock) { return feedback.ToList(); } }
        }

        public IReadOnlyList<Dictionary<string, string>> ErrorReports
        {
            get { lock (stateLock) { return errorReports.ToList(); } }
        }

        public IReadOnlyList<string> LicenceKeys
        {
            get { lock (stateLock) { return licenceKeys.ToList(); } }
        }

        public IReadOnlyList<string> PasswordEmails
        {
            get { lock (stateLock) { return passwordEmails.ToList(); } }
        }

        /// <summary>
        /// Gives the server a research code of a game, as a researcher does on the real server (the
        /// game itself never sends one); VALIDATE_PLAYER_CODE accepts only such codes.
        /// </summary>
        public void AddResearchCode(long gameID, string code)
        {
            lock (stateLock)
            {
                if (!researchCodes.TryGetValue(gameID, out HashSet<string> codes))
                {
                    codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    researchCodes[gameID] = codes;
                }
                codes.Add(code.Trim());
            }
        }

        /// <summary>Ends every auth and player token at once, as if their hour had passed.</summary>
        public void ExpireTokens()
        {
            lock (stateLock)
            {
                foreach (Token token in authTokens.Values.Concat(playerTokens.Values))
                {
                    token.expires = DateTime.UtcNow.AddSeconds(-1);
                }
            }
        }

        /// <summary>Forgets a user's logins, as when the refresh tokens are revoked on the server.</summary>
        public void RevokeLogins(string email)
        {
            lock (stateLock)
            {
                foreach (string key in refreshTokens.Where(p => string.Equals(p.Value.account.email, email, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).ToList())
                {
                    refreshTokens.Remove(key);
                }
                foreach (string key in authTokens.Where(p => string.Equals(p.Value.account.email, email, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).ToList())
                {
                    authTokens.Remove(key);
                }
            }
        }

        private async Task Handle(HttpContext context, string path)
        {
            path = path.ToLowerInvariant();
            if (path == "feedback" || path == "error")
            {
                await HandleForm(context, path);
                return;
            }
            if (path == "activate")
            {
                await HandleLicence(context);
                return;
            }
            if (!ProtocolVersions.ContainsKey(path))
            {
                context.Response.StatusCode = 404;
                return;
            }
            MemoryStream body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            Packet request;
            try
            {
                request = Packet.Parse(body.ToArray());
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("Bad packet: " + e.Message);
                return;
            }
            Packet reply = Answer(path, request);
            reply.ProtocolVersion = ProtocolVersions[path];
            byte[] bytes = reply.ToBytes();
            context.Response.ContentType = "application/octet-stream";
            await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        private Packet Answer(string path, Packet request)
        {
            if (request.ProtocolVersion != ProtocolVersions[path])
            {
                return Reply(Status.InvalidProtocolVersion);
            }
            Command command = (Command)request.Code;
            if (!Enum.IsDefined(typeof(Command), command) || !PathCommands[path].Contains(command))
            {
                return Reply(Status.InvalidCommand);
            }
            try
            {
                lock (stateLock)
                {
                    switch (command)
                    {
                        case Command.GetTime: return Reply(Status.OK).Add(DateTime.UtcNow);
                        case Command.RegisterUser: return RegisterUser(request);
                        case Command.LoginUser: return LoginUser(request);
                        case Command.GetAuthToken: return GetAuthToken(request);
                        case Command.RemoveRefreshToken: return RemoveRefreshToken(request);
                        case Command.ChangePassword: return ChangePassword(request);
                        case Command.RequestPasswordEmail: return RequestPasswordEmail(request);
                        case Command.ValidatePassword: return ValidatePassword(request);
                        case Command.ListLogins: return ListLogins(request);
                        case Command.RemoveLogins: return RemoveLogins(request);
                        case Command.RegisterPlayer: return RegisterPlayer(request);
                        case Command.GetPlayerToken: return GetPlayerToken(request);
                        case Command.GetPlayersOfGroup: return GetPlayersOfGroup(request);
                        case Command.GetPlayerIDsResearch: return GetPlayerIDsResearch(request);
                        case Command.UpdatePlayerGroup: return UpdatePlayerGroup(request);
                        case Command.SharePlayers: return SharePlayers(request);
                        case Command.SharePlayerGroup: return SharePlayerGroup(request);
                        case Command.ListPendingShares: return ListPendingShares(request);
                        case Command.ListCreatedShares: return ListCreatedShares(request);
                        case Command.ConfirmShare: return ConfirmShare(request);
                        case Command.SendLogsV2: return SendLogs(request, logs);
                        case Command.GetLogsV2: return GetLogs(request, logs);
                        case Command.SendMinilogs: return SendLogs(request, minilogs);
                        case Command.GetMinilogs: return GetLogs(request, minilogs);
                        case Command.SetGameState: return SetGameState(request);
                        case Command.GetGameState: return GetGameState(request);
                        case Command.GetPlayerGroupsAndPlayers: return GetPlayerGroupsAndPlayers(request);
                        case Command.GetPlayerProfiles: return GetPlayerProfiles(request);
                        case Command.ValidatePlayerCode: return ValidatePlayerCode(request);
                        case Command.GetGameSettings: return GetGameSettings(request);
                        case Command.SetGameSettings: return SetGameSettings(request);
                    }
                }
            }
            catch (InvalidDataException e)
            {
                Console.Error.WriteLine(command + ": " + e.Message);
            }
            return Reply(Status.UnknownFailure);
        }

        // REGISTER_USER: email, password, registration key, locale -> user ID
        private Packet RegisterUser(Packet request)
        {
            string email = request.Next<string>().Trim();
            string password = request.Next<string>();
            request.Next<string>();
            request.Next<string>();
            if (!IsEmail(email))
            {
                return Reply(Status.InvalidLogin);
            }
            if (accounts.ContainsKey(email))
            {
                return Reply(Status.UserAlreadyExists);
            }
            if (!PasswordGoodEnough(password))
            {
                return Reply(Status.PasswordNotGoodEnough);
            }
            Account account = new Account();
            account.userID = nextUserID++;
            account.email = email;
            SetPassword(account, password);
            accounts[email] = account;
            return Reply(Status.OK).Add(account.userID);
        }

        // LOGIN_USER: email, password, device name, permanent, game ID, game name
        //   -> user ID, refresh token, auth token
        private Packet LoginUser(Packet request)
        {
            string email = request.Next<string>().Trim();
            string password = request.Next<string>();
            string deviceName = request.Next<string>();
            request.Next<bool>();
            request.Next<long>();
            string gameName = request.Next<string>();
            if (!accounts.TryGetValue(email, out Account account))
            {
                return Reply(Status.InvalidLogin);
            }
            if (account.failedLogins >= FailedLoginsBeforeLock)
            {
                return Reply(Status.BruteForceUser);
            }
            if (!PasswordMatches(account, password))
            {
                account.failedLogins++;
                return Reply(account.failedLogins >= FailedLoginsBeforeLock ? Status.BruteForceUser : Status.InvalidLogin);
            }
            account.failedLogins = 0;
            Login login = new Login();
            login.account = account;
            login.deviceName = deviceName;
            login.loginDate = DateTime.UtcNow;
            login.lastAccess = login.loginDate;
            login.loginInfo = gameName;
            login.location = "127.0.0.1";
            string refreshToken = NewToken();
            refreshTokens[refreshToken] = login;
            return Reply(Status.OK).Add(account.userID).Add(refreshToken).Add(NewAuthToken(account));
        }

        // GET_AUTH_TOKEN: refresh token, game ID -> auth token
        private Packet GetAuthToken(Packet request)
        {
            string refreshToken = request.Next<string>();
            request.Next<long>();
            if (!refreshTokens.TryGetValue(refreshToken, out Login login))
            {
                return Reply(Status.InvalidRefreshToken);
            }
            login.lastAccess = DateTime.UtcNow;
            return Reply(Status.OK).Add(NewAuthToken(login.account));
        }

        // REMOVE_REFRESH_TOKEN: auth token, refresh token
        private Packet RemoveRefreshToken(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            string refreshToken = request.Next<string>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (!refreshTokens.TryGetValue(refreshToken, out Login login) || login.account != account)
            {
                return Reply(Status.InvalidRefreshToken);
            }
            refreshTokens.Remove(refreshToken);
            return Reply(Status.OK);
        }

        // CHANGE_PASSWORD: auth token, new password, current password, log out other devices
        private Packet ChangePassword(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            string newPassword = request.Next<string>();
            string currentPassword = request.Next<string>();
            bool logOutDevices = request.Next<bool>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (!PasswordMatches(account, currentPassword))
            {
                return Reply(Status.InvalidLogin);
            }
            if (!PasswordGoodEnough(newPassword))
            {
                return Reply(Status.PasswordNotGoodEnough);
            }
            SetPassword(account, newPassword);
            if (logOutDevices)
            {
                foreach (string key in refreshTokens.Where(p => p.Value.account == account).Select(p => p.Key).ToList())
                {
                    refreshTokens.Remove(key);
                }
            }
            return Reply(Status.OK);
        }

        // REQUEST_PASSWORD_EMAIL: email, locale. The stand-in sends no mail; it records the request.
        private Packet RequestPasswordEmail(Packet request)
        {
            string email = request.Next<string>().Trim();
            request.Next<string>();
            if (!accounts.ContainsKey(email))
            {
                return Reply(Status.InvalidEmail);
            }
            passwordEmails.Add(email);
            return Reply(Status.OK);
        }

        // VALIDATE_PASSWORD: auth token, password
        private Packet ValidatePassword(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            string password = request.Next<string>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            return Reply(PasswordMatches(account, password) ? Status.OK : Status.InvalidLogin);
        }

        // LIST_LOGINS: auth token -> count, then device name, login date, last access, info, location
        private Packet ListLogins(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            List<Login> list = refreshTokens.Values.Where(l => l.account == account).OrderBy(l => l.loginDate).ToList();
            Packet reply = Reply(Status.OK).Add(list.Count);
            foreach (Login login in list)
            {
                reply.Add(login.deviceName ?? "").Add(login.loginDate).Add(login.lastAccess).Add(login.loginInfo ?? "").Add(login.location);
            }
            return reply;
        }

        // REMOVE_LOGINS: auth token, count, then device name and login date of each
        private Packet RemoveLogins(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            int count = request.Next<int>();
            List<Tuple<string, DateTime>> remove = new List<Tuple<string, DateTime>>();
            for (int i = 0; i < count; i++)
            {
                remove.Add(Tuple.Create(request.Next<string>(), request.Next<DateTime>()));
            }
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            foreach (string key in refreshTokens.Where(p => p.Value.account == account && remove.Any(r => r.Item1 == (p.Value.deviceName ?? "")
                && Math.Abs((r.Item2 - p.Value.loginDate).TotalMilliseconds) < 1)).Select(p => p.Key).ToList())
            {
                refreshTokens.Remove(key);
            }
            return Reply(Status.OK);
        }

        // REGISTER_PLAYER: auth token, local player ID, name, gender, research code, excluded from
        //   analysis, group count, group IDs -> the player's ID on the server
        private Packet RegisterPlayer(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            request.Next<long>();
            string name = request.Next<string>();
            request.Next<int>();
            string researchCode = request.Next<string>();
            request.Next<bool>();
            int groupCount = request.Next<int>();
            List<long> groupIDs = new List<long>();
            for (int i = 0; i < groupCount; i++)
            {
                groupIDs.Add(request.Next<long>());
            }
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                return Reply(Status.InvalidPlayerID);
            }
            long playerID = nextPlayerID++;
            account.playerIDs.Add(playerID);
            players[playerID] = new StoredPlayer { name = name, researchCode = researchCode, dataTimeStamp = DateTime.UtcNow };
            // The player joins the given groups that the user may change; others are left as they
            // are. The user's own default and archived groups are made when first named.
            foreach (long groupID in groupIDs)
            {
                if (groupID < 0 && !groups.ContainsKey(GroupKey(account, groupID)))
                {
                    Group reserved = new Group { id = groupID, name = account.userID + (groupID == -1 ? "_default" : "_archived") };
                    reserved.rights[account] = GroupRights.Owner;
                    groups[GroupKey(account, groupID)] = reserved;
                }
                if (groups.TryGetValue(GroupKey(account, groupID), out Group group) && CanModify(group, account))
                {
                    group.playerIDs.Add(playerID);
                }
            }
            return Reply(Status.OK).Add(playerID);
        }

        // GET_PLAYER_TOKEN: auth token, game ID -> player token, count, player IDs
        private Packet GetPlayerToken(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            request.Next<long>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            Token token = new Token { account = account, expires = DateTime.UtcNow + TokenLifetime };
            string value = NewToken();
            playerTokens[value] = token;
            List<long> ids = PlayersOf(account).ToList();
            Packet reply = Reply(Status.OK).Add(value).Add(ids.Count);
            foreach (long id in ids)
            {
                reply.Add(id);
            }
            return reply;
        }

        // GET_PLAYERS_OF_GROUP: auth token, group ID (0: all the user's players), own players only
        //   -> count, then ID and data time stamp of each player
        private Packet GetPlayersOfGroup(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            long groupID = request.Next<long>();
            bool ownPlayersOnly = request.Next<bool>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            IEnumerable<long> ids;
            if (groupID == 0)
            {
                ids = ownPlayersOnly ? account.playerIDs : PlayersOf(account);
            }
            else
            {
                if (!groups.TryGetValue(GroupKey(account, groupID), out Group group) || RightsOf(group, account) == GroupRights.None)
                {
                    return Reply(Status.InvalidGroupID);
                }
                ids = ownPlayersOnly ? group.playerIDs.Where(account.playerIDs.Contains) : group.playerIDs;
            }
            List<long> list = ids.Distinct().ToList();
            Packet reply = Reply(Status.OK).Add(list.Count);
            foreach (long id in list)
            {
                reply.Add(id).Add(players[id].dataTimeStamp);
            }
            return reply;
        }

        // GET_PLAYER_IDS_RESEARCH: auth token, game ID, research code ("" for all codes)
        //   -> own players only, count, player IDs. The stand-in has no research users, so every
        //   user gets the players it registered, with the flag set.
        private Packet GetPlayerIDsResearch(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            request.Next<long>();
            string researchCode = request.Next<string>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            List<long> ids = account.playerIDs.Where(id => researchCode.Length == 0 || string.Equals(players[id].researchCode, researchCode, StringComparison.OrdinalIgnoreCase)).ToList();
            Packet reply = Reply(Status.OK).Add(true).Add(ids.Count);
            foreach (long id in ids)
            {
                reply.Add(id);
            }
            return reply;
        }

        // UPDATE_PLAYERGROUP: auth token, group ID, group name, count, player IDs. A group that the
        //   server does not know yet is made, owned by the sender.
        private Packet UpdatePlayerGroup(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            long groupID = request.Next<long>();
            string name = request.Next<string>();
            int count = request.Next<int>();
            List<long> playerIDs = new List<long>();
            for (int i = 0; i < count; i++)
            {
                playerIDs.Add(request.Next<long>());
            }
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (groupID == 0)
            {
                return Reply(Status.InvalidGroupID);
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                return Reply(Status.InvalidGroupName);
            }
            HashSet<long> allowed = PlayersOf(account);
            if (!playerIDs.All(allowed.Contains))
            {
                return Reply(Status.InvalidPlayerID);
            }
            string key = GroupKey(account, groupID);
            if (!groups.TryGetValue(key, out Group group))
            {
                group = new Group { id = groupID };
                group.rights[account] = GroupRights.Owner;
                groups[key] = group;
            }
            else if (!CanModify(group, account))
            {
                return Reply(Status.InsufficientRights);
            }
            group.name = name;
            group.playerIDs = playerIDs.Distinct().ToList();
            return Reply(Status.OK);
        }

        // SHARE_PLAYERS: auth token, sharer name, target email ("" for a share taken by its code),
        //   count, player IDs -> auth code
        private Packet SharePlayers(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            string sharerName = request.Next<string>();
            string targetEmail = request.Next<string>().Trim();
            int count = request.Next<int>();
            List<long> playerIDs = new List<long>();
            for (int i = 0; i < count; i++)
            {
                playerIDs.Add(request.Next<long>());
            }
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (!ShareTargetValid(account, targetEmail))
            {
                return Reply(Status.InvalidEmail);
            }
            HashSet<long> allowed = PlayersOf(account);
            if (playerIDs.Count == 0 || !playerIDs.All(allowed.Contains))
            {
                return Reply(Status.InvalidPlayerID);
            }
            Share share = NewShare(account, sharerName, targetEmail);
            share.playerIDs.AddRange(playerIDs.Distinct());
            return Reply(Status.OK).Add(share.code);
        }

        // SHARE_PLAYERGROUP: auth token, sharer name, target email, count, then group ID and rights
        //   of each -> auth code. A user gives at most the rights it has.
        private Packet SharePlayerGroup(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            string sharerName = request.Next<string>();
            string targetEmail = request.Next<string>().Trim();
            int count = request.Next<int>();
            List<Tuple<long, GroupRights>> given = new List<Tuple<long, GroupRights>>();
            for (int i = 0; i < count; i++)
            {
                given.Add(Tuple.Create(request.Next<long>(), (GroupRights)request.Next<int>()));
            }
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (!ShareTargetValid(account, targetEmail))
            {
                return Reply(Status.InvalidEmail);
            }
            if (given.Count == 0)
            {
                return Reply(Status.InvalidGroupID);
            }
            List<Tuple<Group, GroupRights>> sharedGroups = new List<Tuple<Group, GroupRights>>();
            foreach (Tuple<long, GroupRights> entry in given)
            {
                if (!groups.TryGetValue(GroupKey(account, entry.Item1), out Group group) || RightsOf(group, account) == GroupRights.None)
                {
                    return Reply(Status.InvalidGroupID);
                }
                if (entry.Item2 < GroupRights.Owner || entry.Item2 > GroupRights.Play || entry.Item2 < RightsOf(group, account))
                {
                    return Reply(Status.InsufficientRights);
                }
                sharedGroups.Add(Tuple.Create(group, entry.Item2));
            }
            Share share = NewShare(account, sharerName, targetEmail);
            share.groups.AddRange(sharedGroups);
            return Reply(Status.OK).Add(share.code);
        }

        // LIST_PENDING_SHARES: auth token, auth code ("" for all shares sent to the user's email)
        //   -> a share list (WriteShares)
        private Packet ListPendingShares(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            string code = request.Next<string>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            List<Share> list;
            if (string.IsNullOrWhiteSpace(code))
            {
                list = shares.Where(s => string.Equals(s.targetEmail, account.email, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else
            {
                Share share = FindShare(code);
                if (share == null || !MayTake(share, account))
                {
                    return Reply(Status.InvalidAuthCode);
                }
                list = new List<Share> { share };
            }
            return WriteShares(Reply(Status.OK), list);
        }

        // LIST_CREATED_SHARES: auth token -> a share list (WriteShares) of the user's own shares
        //   that nobody has confirmed yet
        private Packet ListCreatedShares(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            return WriteShares(Reply(Status.OK), shares.Where(s => s.sharer == account).ToList());
        }

        // CONFIRM_SHARE: auth token, auth code, accept -> accepted. The sharer's confirm removes the
        //   share; the recipient's accept gives it the players and group rights, a decline drops it.
        private Packet ConfirmShare(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            string code = request.Next<string>();
            bool accept = request.Next<bool>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            Share share = FindShare(code);
            if (share == null)
            {
                return Reply(Status.InvalidAuthCode);
            }
            if (share.sharer == account)
            {
                shares.Remove(share);
                return Reply(Status.OK).Add(false);
            }
            if (!MayTake(share, account))
            {
                return Reply(Status.InsufficientRights);
            }
            shares.Remove(share);
            if (accept)
            {
                foreach (long id in share.playerIDs.Where(id => !account.playerIDs.Contains(id) && !account.sharedPlayerIDs.Contains(id)))
                {
                    account.sharedPlayerIDs.Add(id);
                }
                foreach (Tuple<Group, GroupRights> entry in share.groups)
                {
                    GroupRights current = RightsOf(entry.Item1, account);
                    if (current == GroupRights.None || entry.Item2 < current)
                    {
                        entry.Item1.rights[account] = entry.Item2;
                    }
                }
            }
            return Reply(Status.OK).Add(accept);
        }

        /// <summary>
        /// A share list: count, then per share the sharer name, target email, auth code, group name
        /// count, group names, player name count, player names.
        /// </summary>
        private Packet WriteShares(Packet reply, List<Share> list)
        {
            reply.Add(list.Count);
            foreach (Share share in list)
            {
                reply.Add(share.sharerName ?? "").Add(share.targetEmail).Add(share.code);
                reply.Add(share.groups.Count);
                foreach (Tuple<Group, GroupRights> entry in share.groups)
                {
                    reply.Add(entry.Item1.name);
                }
                reply.Add(share.playerIDs.Count);
                foreach (long id in share.playerIDs)
                {
                    reply.Add(players[id].name);
                }
            }
            return reply;
        }

        /// <summary>
        /// The players a user may see: those it registered, those shared to it, and those of the
        /// groups it has rights to.
        /// </summary>
        private HashSet<long> PlayersOf(Account account)
        {
            HashSet<long> ids = new HashSet<long>(account.playerIDs.Concat(account.sharedPlayerIDs));
            foreach (Group group in groups.Values.Where(g => RightsOf(g, account) != GroupRights.None))
            {
                ids.UnionWith(group.playerIDs);
            }
            return ids;
        }

        /// <summary>
        /// The reserved group IDs -1 and -2 are each user's own default and archived groups; other
        /// IDs name one group for all users.
        /// </summary>
        private static string GroupKey(Account account, long groupID)
        {
            return groupID < 0 ? account.userID + "/" + groupID : groupID.ToString();
        }

        private static GroupRights RightsOf(Group group, Account account)
        {
            return group.rights.TryGetValue(account, out GroupRights rights) ? rights : GroupRights.None;
        }

        private static bool CanModify(Group group, Account account)
        {
            GroupRights rights = RightsOf(group, account);
            return rights == GroupRights.Owner || rights == GroupRights.Modify;
        }

        /// <summary>A share goes to another user's address, or to nobody (taken by its code).</summary>
        private static bool ShareTargetValid(Account account, string targetEmail)
        {
            return targetEmail.Length == 0 || IsEmail(targetEmail) && !string.Equals(targetEmail, account.email, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A share made for an address is taken by that user only; one made for a code, by anyone but its sharer.</summary>
        private static bool MayTake(Share share, Account account)
        {
            return share.sharer != account && (share.targetEmail.Length == 0 || string.Equals(share.targetEmail, account.email, StringComparison.OrdinalIgnoreCase));
        }

        private Share NewShare(Account account, string sharerName, string targetEmail)
        {
            Share share = new Share { sharer = account, sharerName = sharerName, targetEmail = targetEmail };
            do
            {
                share.code = NewShareCode();
            }
            while (FindShare(share.code) != null);
            shares.Add(share);
            return share;
        }

        /// <summary>The share of a code, read as the game's code field takes it: spaces, hyphens and case do not count.</summary>
        private Share FindShare(string code)
        {
            string wanted = NormalizeShareCode(code);
            return shares.FirstOrDefault(s => NormalizeShareCode(s.code) == wanted);
        }

        private static string NormalizeShareCode(string code)
        {
            return (code ?? "").Trim().Replace("-", "").ToUpperInvariant();
        }

        /// <summary>Three groups of four letters and digits, e.g. "K7QM-2XPA-9DRT".</summary>
        private static string NewShareCode()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            StringBuilder code = new StringBuilder();
            for (int i = 0; i < 12; i++)
            {
                if (i > 0 && i % 4 == 0)
                {
                    code.Append('-');
                }
                code.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
            }
            return code.ToString();
        }

        // SEND_LOGS_V2 (logs) and SEND_MINILOGS (minilogs): player token, player ID, count, then
        //   name and content of each file
        private Packet SendLogs(Packet request, Dictionary<long, List<StoredLog>> logs)
        {
            string tokenValue = request.Next<string>();
            long playerID = request.Next<long>();
            int count = request.Next<int>();
            List<StoredLog> received = new List<StoredLog>();
            long size = 0;
            for (int i = 0; i < count; i++)
            {
                StoredLog log = new StoredLog { name = Path.GetFileName(request.Next<string>()), content = request.Next<byte[]>(), received = DateTime.UtcNow };
                size += log.content.Length;
                received.Add(log);
            }
            Status tokenStatus = CheckPlayerToken(tokenValue, playerID);
            if (tokenStatus != Status.OK)
            {
                return Reply(tokenStatus);
            }
            if (size > MaxLogBatchBytes)
            {
                return Reply(Status.TooMuchData);
            }
            if (!logs.TryGetValue(playerID, out List<StoredLog> list))
            {
                list = new List<StoredLog>();
                logs[playerID] = list;
            }
            foreach (StoredLog log in received)
            {
                list.RemoveAll(l => l.name == log.name);
                list.Add(log);
            }
            return Reply(Status.OK);
        }

        // GET_LOGS_V2 (logs) and GET_MINILOGS (minilogs): player token, player ID, cursor, limit
        //   -> count, then name and content of each, latest log time, next cursor ("" at the end)
        private Packet GetLogs(Packet request, Dictionary<long, List<StoredLog>> logs)
        {
            string tokenValue = request.Next<string>();
            long playerID = request.Next<long>();
            string cursor = request.Next<string>();
            int limit = request.Next<int>();
            Status tokenStatus = CheckPlayerToken(tokenValue, playerID);
            if (tokenStatus != Status.OK)
            {
                return Reply(tokenStatus);
            }
            List<StoredLog> list = logs.TryGetValue(playerID, out List<StoredLog> stored) ? stored : new List<StoredLog>();
            int start = 0;
            if (!string.IsNullOrEmpty(cursor) && (!int.TryParse(cursor, out start) || start < 0 || start > list.Count))
            {
                return Reply(Status.UnknownFailure);
            }
            List<StoredLog> page = list.Skip(start).Take(Math.Max(1, limit)).ToList();
            Packet reply = Reply(Status.OK).Add(page.Count);
            foreach (StoredLog log in page)
            {
                reply.Add(log.name).Add(log.content);
            }
            int next = start + page.Count;
            reply.Add(list.Count > 0 ? list.Max(l => l.received) : DateTime.UnixEpoch);
            reply.Add(next < list.Count ? next.ToString() : "");
            return reply;
        }

        // SET_GAME_STATE: auth token, player ID, force, the server data version and time stamp that
        //   the sender's data builds on, points, then the player, progress, analysis data and
        //   avatar settings (empty when not sent) -> data version, time stamp, points. Data built
        //   on another version than the server's is refused with GameStateConflict and the
        //   server's version, time stamp and points, unless forced.
        private Packet SetGameState(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            long playerID = request.Next<long>();
            bool force = request.Next<bool>();
            int baseVersion = request.Next<int>();
            request.Next<DateTime>();
            long points = request.Next<long>();
            byte[][] data = new byte[4][];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = request.Next<byte[]>();
            }
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (!PlayersOf(account).Contains(playerID))
            {
                return Reply(Status.InvalidPlayerID);
            }
            StoredPlayer player = players[playerID];
            if (!force && baseVersion != player.dataVersion)
            {
                return Reply(Status.GameStateConflict).Add(player.dataVersion).Add(player.dataTimeStamp).Add(player.points);
            }
            player.dataVersion++;
            player.dataTimeStamp = DateTime.UtcNow;
            player.points = points;
            player.profile = data[0];
            player.progress = data[1];
            player.analysisData = data[2];
            player.avatarSettings = data[3];
            return Reply(Status.OK).Add(player.dataVersion).Add(player.dataTimeStamp).Add(player.points);
        }

        // GET_GAME_STATE: auth token, player ID -> data version, time stamp, points, then the
        //   player, progress, analysis data and avatar settings last sent (empty when never sent)
        private Packet GetGameState(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            long playerID = request.Next<long>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            if (!PlayersOf(account).Contains(playerID))
            {
                return Reply(Status.InvalidPlayerID);
            }
            StoredPlayer player = players[playerID];
            return Reply(Status.OK).Add(player.dataVersion).Add(player.dataTimeStamp).Add(player.points)
                .Add(player.profile).Add(player.progress).Add(player.analysisData).Add(player.avatarSettings);
        }

        // GET_PLAYERGROUPS_AND_PLAYERS: auth token, game ID -> status byte (bit 0: shares wait for
        //   the user), group count, then per group its ID, name, shared flag (the user has it
        //   through a share), player count and player IDs
        private Packet GetPlayerGroupsAndPlayers(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            request.Next<long>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            bool sharesWaiting = shares.Any(s => string.Equals(s.targetEmail, account.email, StringComparison.OrdinalIgnoreCase));
            List<Group> list = groups.Values.Where(g => RightsOf(g, account) != GroupRights.None).OrderBy(g => g.id).ToList();
            Packet reply = Reply(Status.OK).Add((byte)(sharesWaiting ? 1 : 0)).Add(list.Count);
            foreach (Group group in list)
            {
                reply.Add(group.id).Add(group.name ?? "").Add(RightsOf(group, account) != GroupRights.Owner).Add(group.playerIDs.Count);
                foreach (long id in group.playerIDs)
                {
                    reply.Add(id);
                }
            }
            return reply;
        }

        // GET_PLAYER_PROFILES: auth token, count, player IDs -> count, then each player's profile as
        //   last sent with SET_GAME_STATE; players that have sent none are left out
        private Packet GetPlayerProfiles(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            int count = request.Next<int>();
            List<long> ids = new List<long>();
            for (int i = 0; i < count; i++)
            {
                ids.Add(request.Next<long>());
            }
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            HashSet<long> allowed = PlayersOf(account);
            if (!ids.All(allowed.Contains))
            {
                return Reply(Status.InvalidPlayerID);
            }
            List<byte[]> profiles = ids.Distinct().Select(id => players[id].profile).Where(p => p != null && p.Length > 0).ToList();
            Packet reply = Reply(Status.OK).Add(profiles.Count);
            foreach (byte[] profile in profiles)
            {
                reply.Add(profile);
            }
            return reply;
        }

        // VALIDATE_PLAYER_CODE: auth token, game ID, code -> OK for a research code of the game
        //   (AddResearchCode), else InvalidAuthCode
        private Packet ValidatePlayerCode(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            long gameID = request.Next<long>();
            string code = request.Next<string>().Trim();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            bool valid = researchCodes.TryGetValue(gameID, out HashSet<string> codes) && codes.Contains(code);
            return Reply(valid ? Status.OK : Status.InvalidAuthCode);
        }

        // GET_GAME_SETTINGS: auth token, game ID -> the user's settings bytes for the game, as last
        //   sent (empty when never sent)
        private Packet GetGameSettings(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            long gameID = request.Next<long>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            return Reply(Status.OK).Add(account.gameSettings.TryGetValue(gameID, out byte[] data) ? data : new byte[0]);
        }

        // SET_GAME_SETTINGS: auth token, game ID, settings bytes
        private Packet SetGameSettings(Packet request)
        {
            Account account = Authenticate(request.Next<string>());
            long gameID = request.Next<long>();
            byte[] data = request.Next<byte[]>();
            if (account == null)
            {
                return Reply(Status.InvalidAuthToken);
            }
            account.gameSettings[gameID] = data;
            return Reply(Status.OK);
        }

        private Status CheckPlayerToken(string tokenValue, long playerID)
        {
            if (tokenValue == null || !playerTokens.TryGetValue(tokenValue, out Token token))
            {
                return Status.InvalidPlayerToken;
            }
            if (token.expires < DateTime.UtcNow)
            {
                return Status.ExpiredPlayerToken;
            }
            if (!PlayersOf(token.account).Contains(playerID))
            {
                return Status.InvalidPlayerID;
            }
            return Status.OK;
        }

        private async Task HandleForm(HttpContext context, string path)
        {
            if (!context.Request.HasFormContentType)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("A form is expected");
                return;
            }
            IFormCollection form = await context.Request.ReadFormAsync();
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in form)
            {
                fields[field.Key] = field.Value.ToString();
            }
            foreach (IFormFile file in form.Files)
            {
                using (MemoryStream content = new MemoryStream())
                {
                    await file.CopyToAsync(content);
                    // Text parts (the log) are kept as text, others by their size.
                    fields[file.Name] = file.Name == "log" ? Encoding.UTF8.GetString(content.ToArray()) : content.Length + " bytes";
                }
            }
            if (path == "feedback" && (!fields.ContainsKey("feedback") || string.IsNullOrWhiteSpace(fields["feedback"])))
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("No feedback text");
                return;
            }
            lock (stateLock)
            {
                (path == "feedback" ? feedback : errorReports).Add(fields);
            }
            await context.Response.WriteAsync("OK");
        }

        /// <summary>
        /// The licence server's answer: result 0 (the key is not valid) for every key.
        /// </summary>
        private async Task HandleLicence(HttpContext context)
        {
            string key = null;
            if (context.Request.HasFormContentType)
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                key = form["key"].ToString();
            }
            lock (stateLock)
            {
                licenceKeys.Add(key ?? "");
            }
            context.Response.ContentType = "text/xml";
            await context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<response><result>0</result></response>\n");
        }

        private Account Authenticate(string authToken)
        {
            if (authToken != null && authTokens.TryGetValue(authToken, out Token token) && token.expires >= DateTime.UtcNow)
            {
                return token.account;
            }
            return null;
        }

        private string NewAuthToken(Account account)
        {
            string value = NewToken();
            authTokens[value] = new Token { account = account, expires = DateTime.UtcNow + TokenLifetime };
            return value;
        }

        private static Packet Reply(Status status)
        {
            return new Packet { Code = (byte)status };
        }

        private static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        private static bool IsEmail(string email)
        {
            int at = email.IndexOf('@');
            return at > 0 && at == email.LastIndexOf('@') && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".") && !email.Any(char.IsWhiteSpace);
        }

        private static bool PasswordGoodEnough(string password)
        {
            return password != null && password.Length >= MinPasswordLength && password.Any(char.IsLetter) && password.Any(c => !char.IsLetter(c));
        }

        private static void SetPassword(Account account, string password)
        {
            account.salt = RandomNumberGenerator.GetBytes(16);
            account.passwordHash = Rfc2898DeriveBytes.Pbkdf2(password, account.salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        private static bool PasswordMatches(Account account, string password)
        {
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password ?? "", account.salt, 10000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, account.passwordHash);
        }

        private class Account
        {
            public long userID;
            public string email;
            public byte[] salt;
            public byte[] passwordHash;
            public int failedLogins;
            public List<long> playerIDs = new List<long>();
            /// <summary>Players of other users, from the player shares this user accepted.</summary>
            public List<long> sharedPlayerIDs = new List<long>();
            /// <summary>The user's settings of each game ID, from SET_GAME_SETTINGS.</summary>
            public Dictionary<long, byte[]> gameSettings = new Dictionary<long, byte[]>();
        }

        private class StoredPlayer
        {
            public string name;
            public string researchCode;
            /// <summary>When the server's data of the player last changed: its registration or last game state.</summary>
            public DateTime dataTimeStamp;
            /// <summary>The game state last sent: its version (0 before any), points and serialized parts.</summary>
            public int dataVersion;
            public long points;
            public byte[] profile = new byte[0];
            public byte[] progress = new byte[0];
            public byte[] analysisData = new byte[0];
            public byte[] avatarSettings = new byte[0];
        }

        private class Group
        {
            /// <summary>The ID that the game names the group by (-1 and -2: its owner's default and archived group).</summary>
            public long id;
            public string name;
            public List<long> playerIDs = new List<long>();
            public Dictionary<Account, GroupRights> rights = new Dictionary<Account, GroupRights>();
        }

        private class Share
        {
            public string code;
            public Account sharer;
            public string sharerName;
            public string targetEmail;
            public List<long> playerIDs = new List<long>();
            public List<Tuple<Group, GroupRights>> groups = new List<Tuple<Group, GroupRights>>();
        }

        private class Login
        {
            public Account account;
            public string deviceName;
            public DateTime loginDate;
            public DateTime lastAccess;
            public string loginInfo;
            public string location;
        }

        private class Token
        {
            public Account account;
            public DateTime expires;
        }

        private class StoredLog
        {
            public string name;
            public byte[] content;
            public DateTime received;
        }
    }
}
