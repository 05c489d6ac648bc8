using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using GameServerStandIn;
using QuateVia.connection;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The game's GraphoRequestPacket and GraphoResponsePacket, sent over HTTP to the server
    /// stand-in (stubs/GameServer) on a free port, which answers in the packets' format from what
    /// it has been sent (its own packets only set up a user); ConnectionTests.GameClasses.cs holds
    /// the tests that go through the game's connection classes.
    /// </summary>
    public partial class ConnectionTests : IDisposable
    {
        /// <summary>
        /// Protocol version sent on every authclient call here; the gameclient and logclient calls
        /// below use versions 3 and 2.
        /// </summary>
        private const byte AuthVersion = 4;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh server with no users
        /// registered.
        /// </summary>
        private readonly StandInServer server = new StandInServer();
        private readonly HttpClient http = new HttpClient();
        private readonly int port;

        public ConnectionTests()
        {
            // FreePort picks the port, and Start listens on it before any test sends a request.
            port = StandInServer.FreePort();
            server.Start(port);
        }

        public void Dispose()
        {
            // The game classes are disposed before the server stops; if no part of this partial
            // class implements DisposeGameClasses, C# drops the call.
            DisposeGameClasses();
            server.Stop();
            http.Dispose();
        }

        partial void DisposeGameClasses();

        private Packet Call(string path, byte version, Command command, params object[] parameters)
        {
            Packet request = new Packet { ProtocolVersion = version, Code = (byte)command };
            foreach (object parameter in parameters)
            {
                // Parameters go into the packet in argument order, the order in which the server
                // reads them.
                request.Add(parameter);
            }
            ByteArrayContent content = new ByteArrayContent(request.ToBytes());
            // Result blocks until the reply arrives; a non-success HTTP status fails the test
            // before the body is parsed.
            HttpResponseMessage reply = http.PostAsync(server.Address + "/" + path, content).Result;
            Assert.True(reply.IsSuccessStatusCode);
            return Packet.Parse(reply.Content.ReadAsByteArrayAsync().Result);
        }

        private Packet Register(string email, string password)
        {
            return Call("authclient", AuthVersion, Command.RegisterUser, email, password, "REGISTRATION_KEY_PLACEHOLDER", "SHORT_CODE_FI");
        }

        private Packet Login(string email, string password)
        {
            // The 1L literal sends this parameter as a long, not an int; the first test sends the
            // same values through GameRequest.
            return Call("authclient", AuthVersion, Command.LoginUser, email, password, "device", true, 1L, "Ekapeli-Alku");
        }

        /// <summary>
        /// Sends the game's own request packet as the game's connections do and reads the reply
        /// with the game's own response packet.
        /// </summary>
        private GraphoResponsePacket Send(string path, int protocolVersion, GraphoRequestPacket request)
        {
            ByteArrayContent content = new ByteArrayContent(request.GetPacket(protocolVersion));
            HttpResponseMessage reply = http.PostAsync(server.Address + "/" + path, content).Result;
            Assert.True(reply.IsSuccessStatusCode);
            // The reply is decoded against the request's command and the version the request was
            // sent with.
            return new GraphoResponsePacket(reply.Content.ReadAsByteArrayAsync().Result, request.GetCommand(), protocolVersion);
        }

        private static GraphoRequestPacket GameRequest(GraphoServerCommands command, params object[] parameters)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(command);
            foreach (object parameter in parameters)
            {
                // The runtime type of each boxed argument picks the AddParameter overload: a
                // literal 1 goes as int and 1L as long, so callers write the suffix where a long
                // is expected; any other type throws with the type's name.
                switch (parameter)
                {
                    case string text: request.AddParameter(text); break;
                    case long number: request.AddParameter(number); break;
                    case int number: request.AddParameter(number); break;
                    case bool flag: request.AddParameter(flag); break;
                    case byte[] bytes: request.AddParameter(bytes); break;
                    default: throw new ArgumentException(parameter.GetType().Name);
                }
            }
            return request;
        }

        [Fact]
        public void TheGamesPacketsRegisterAndLogInAUserAtTheStandIn()
        {
            GraphoResponsePacket registered = Send("authclient", AuthVersion, GameRequest(GraphoServerCommands.REGISTER_USER, "reader@school.example", "kissa123", "REGISTRATION_KEY_PLACEHOLDER", "SHORT_CODE_FI"));
            Assert.True(registered.IsValid);
            Assert.Equal(GraphoStatusCode.OK, registered.serverResult);
            // The new user's ID is the first reply parameter; it is kept to compare with the login
            // reply.
            long userID = registered.GetNextParameter<long>();

            GraphoResponsePacket again = Send("authclient", AuthVersion, GameRequest(GraphoServerCommands.REGISTER_USER, "reader@school.example", "koira456", "REGISTRATION_KEY_PLACEHOLDER", "SHORT_CODE_FI"));
            // The same email with another password is still refused, so the check is on the email
            // alone.
            Assert.Equal(GraphoStatusCode.UserAlreadyExists, again.serverResult);

            GraphoResponsePacket refused = Send("authclient", AuthVersion, GameRequest(GraphoServerCommands.LOGIN_USER, "reader@school.example", "koira456", "classroom-pc", true, 1L, "Ekapeli-Alku"));
            Assert.Equal(GraphoStatusCode.InvalidLogin, refused.serverResult);
            // A refused login carries its status and no parameters.
            Assert.False(refused.HasMoreParameters);

            GraphoResponsePacket login = Send("authclient", AuthVersion, GameRequest(GraphoServerCommands.LOGIN_USER, "reader@school.example", "kissa123", "classroom-pc", true, 1L, "Ekapeli-Alku"));
            Assert.Equal(GraphoStatusCode.OK, login.serverResult);
            Assert.Equal(userID, login.GetNextParameter<long>());
            // The second login parameter is skipped: parameters are read in order, and the auth
            // token is the third.
            login.GetNextParameter<string>();
            string authToken = login.GetNextParameter<string>();

            // The reply to LIST_LOGINS is long enough to come gzipped, dates included.
            GraphoResponsePacket logins = Send("authclient", AuthVersion, GameRequest(GraphoServerCommands.LIST_LOGINS, authToken));
            Assert.Equal(GraphoStatusCode.OK, logins.serverResult);
            // One login so far, from the device name given at login, dated within a minute of now
            // either way.
            Assert.Equal(1, logins.GetNextParameter<int>());
            Assert.Equal("classroom-pc", logins.GetNextParameter<string>());
            DateTime loginDate = logins.GetNextParameter<DateTime>();
            Assert.InRange(loginDate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void TheGamesPacketsCarryAGzippedLogToTheStandIn()
        {
            Register("reader@school.example", "kissa123");
            Packet login = Login("reader@school.example", "kissa123");
            login.Next<long>();
            login.Next<string>();
            string authToken = login.Next<string>();
            // Player registration goes to gameclient at protocol version 3; the player ID it
            // returns and the player token identify the log sent below.
            long playerID = Send("gameclient", 3, GameRequest(GraphoServerCommands.REGISTER_PLAYER, authToken, -1L, "Pekka", 1, "", false, 0)).GetNextParameter<long>();
            string playerToken = Send("gameclient", 3, GameRequest(GraphoServerCommands.GET_PLAYER_TOKEN, authToken, 1L)).GetNextParameter<string>();

            // 5000 bytes of one letter; the log the server stores must match them byte for byte
            // after the round trip.
            byte[] log = Encoding.UTF8.GetBytes(new string('a', 5000));
            GraphoResponsePacket sent = Send("logclient", 2, GameRequest(GraphoServerCommands.SEND_LOGS_V2, playerToken, playerID, 1, "Level_1.json", log));
            Assert.Equal(GraphoStatusCode.OK, sent.serverResult);
            Assert.Equal(log, server.LogContent(playerID, "Level_1.json"));

            // GET_TIME sent on logclient with version 1 is refused with InvalidProtocolVersion,
            // while version 2 above was accepted.
            GraphoResponsePacket wrongVersion = Send("logclient", 1, GameRequest(GraphoServerCommands.GET_TIME));
            Assert.Equal(GraphoStatusCode.InvalidProtocolVersion, wrongVersion.serverResult);
        }

        [Fact]
        public void ServerSettingsFollowTheServerAddressSetting()
        {
            // The variable is process-wide, so its value is saved and restored in finally; tests
            // run one at a time (AssemblyInfo), so no other test sees the change.
            string before = Environment.GetEnvironmentVariable(ServerSettings.SERVER_ADDRESS_VARIABLE);
            try
            {
                Environment.SetEnvironmentVariable(ServerSettings.SERVER_ADDRESS_VARIABLE, null);
                ServerSettings unchanged = new ServerSettings("https", "auth-1.example", 443, "authclient");
                Assert.Equal("https://auth-1.example:443/authclient", unchanged.ServerURL);
                Environment.SetEnvironmentVariable(ServerSettings.SERVER_ADDRESS_VARIABLE, server.Address);
                ServerSettings pointed = new ServerSettings("https", "auth-1.example", 443, "authclient");
                // With the variable set, its value takes the place of scheme, host and port, and
                // only the path is kept.
                Assert.Equal(server.Address + "/authclient", pointed.ServerURL);
            }
            finally
            {
                Environment.SetEnvironmentVariable(ServerSettings.SERVER_ADDRESS_VARIABLE, before);
            }
        }

        [Fact]
        public void LoomRunsActionsQueuedFromOtherThreadsOnTheMainThread()
        {
            // This test runs a frame of the engine, which the class constructor does not reset.
            Engine.Reset();
            Loom.Initialize();
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            int ranOn = 0;
            // The other thread only queues the action; Join waits until it has done so.
            Thread other = Loom.RunAsync(() => Loom.QueueOnMainThread(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            other.Join();
            // Still 0: the queued action ran neither on the thread that queued it nor before a
            // frame.
            Assert.Equal(0, ranOn);
            // One frame runs the queue on the thread that steps the engine, the test's own thread
            // here.
            Engine.Step();
            Assert.Equal(mainThread, ranOn);
        }
    }
}
