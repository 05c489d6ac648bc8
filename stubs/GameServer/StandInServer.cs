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
            { "gameclient", new[] { Command.GetTime, Command.RegisterPlayer, Command.GetPlayerToken } },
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
        private readonly Dictionary<long, List<StoredLog>> logs = new Dictionary<long, List<StoredLog>>();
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
                        case Command.SendLogsV2: return SendLogs(request);
                        case Command.GetLogsV2: return GetLogs(request);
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
            request.Next<string>();
            request.Next<bool>();
            int groups = request.Next<int>();
            for (int i = 0; i < groups; i++)
            {
                request.Next<long>();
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
            Packet reply = Reply(Status.OK).Add(value).Add(account.playerIDs.Count);
            foreach (long id in account.playerIDs)
            {
                reply.Add(id);
            }
            return reply;
        }

        // SEND_LOGS_V2: player token, player ID, count, then name and content of each file
        private Packet SendLogs(Packet request)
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

        // GET_LOGS_V2: player token, player ID, cursor, limit
        //   -> count, then name and content of each, latest log time, next cursor ("" at the end)
        private Packet GetLogs(Packet request)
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
            if (!token.account.playerIDs.Contains(playerID))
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
