using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using GameServerStandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The server stand-in (stubs/GameServer) answers in the packets' format from what it has been
    /// sent. These tests speak to it over HTTP on a free port; ConnectionTests.GameClasses.cs holds
    /// the tests that go through the game's own connection classes.
    /// </summary>
    public partial class ConnectionTests : IDisposable
    {
        private const byte AuthVersion = 4;
        private const byte GameVersion = 3;
        private const byte LogVersion = 2;

        private readonly StandInServer server = new StandInServer();
        private readonly HttpClient http = new HttpClient();
        private readonly int port;

        public ConnectionTests()
        {
            port = StandInServer.FreePort();
            server.Start(port);
        }

        public void Dispose()
        {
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
                request.Add(parameter);
            }
            ByteArrayContent content = new ByteArrayContent(request.ToBytes());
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
            return Call("authclient", AuthVersion, Command.LoginUser, email, password, "device", true, 1L, "Ekapeli-Alku");
        }

        [Fact]
        public void StandInRegistersAndLogsInAUserItWasSent()
        {
            Packet registered = Register("reader@school.example", "kissa123");
            Assert.Equal((byte)Status.OK, registered.Code);
            long userID = registered.Next<long>();

            Packet login = Login("reader@school.example", "kissa123");
            Assert.Equal((byte)Status.OK, login.Code);
            Assert.Equal(userID, login.Next<long>());
            string refreshToken = login.Next<string>();
            string authToken = login.Next<string>();
            Assert.NotEqual(refreshToken, authToken);

            Packet valid = Call("authclient", AuthVersion, Command.ValidatePassword, authToken, "kissa123");
            Assert.Equal((byte)Status.OK, valid.Code);
            Packet renewed = Call("authclient", AuthVersion, Command.GetAuthToken, refreshToken, 1L);
            Assert.Equal((byte)Status.OK, renewed.Code);
            Assert.NotEqual(authToken, renewed.Next<string>());
        }

        [Fact]
        public void StandInRefusesWhatItWasNotSent()
        {
            Assert.Equal((byte)Status.OK, Register("reader@school.example", "kissa123").Code);
            Assert.Equal((byte)Status.UserAlreadyExists, Register("reader@school.example", "koira456").Code);
            Assert.Equal((byte)Status.PasswordNotGoodEnough, Register("other@school.example", "short").Code);
            Assert.Equal((byte)Status.InvalidLogin, Register("not-an-address", "kissa123").Code);
            Assert.Equal((byte)Status.InvalidLogin, Login("reader@school.example", "koira456").Code);
            Assert.Equal((byte)Status.InvalidLogin, Login("nobody@school.example", "kissa123").Code);
            Assert.Equal((byte)Status.InvalidRefreshToken, Call("authclient", AuthVersion, Command.GetAuthToken, "made-up", 1L).Code);
            Assert.Equal((byte)Status.InvalidProtocolVersion, Call("authclient", 1, Command.GetTime).Code);
            Assert.Equal((byte)Status.InvalidCommand, Call("logclient", LogVersion, Command.LoginUser, "a", "b").Code);
        }

        [Fact]
        public void StandInLocksAUserAfterRepeatedBadPasswords()
        {
            Register("reader@school.example", "kissa123");
            for (int i = 1; i < StandInServer.FailedLoginsBeforeLock; i++)
            {
                Assert.Equal((byte)Status.InvalidLogin, Login("reader@school.example", "wrong" + i).Code);
            }
            Assert.Equal((byte)Status.BruteForceUser, Login("reader@school.example", "wrong").Code);
            Assert.Equal((byte)Status.BruteForceUser, Login("reader@school.example", "kissa123").Code);
        }

        [Fact]
        public void StandInKeepsTheLogsOfAPlayerThatTheTokenCovers()
        {
            Register("reader@school.example", "kissa123");
            Packet login = Login("reader@school.example", "kissa123");
            login.Next<long>();
            login.Next<string>();
            string authToken = login.Next<string>();
            Packet player = Call("gameclient", GameVersion, Command.RegisterPlayer, authToken, -1L, "Pekka", 1, "", false, 0);
            Assert.Equal((byte)Status.OK, player.Code);
            long playerID = player.Next<long>();
            Packet token = Call("gameclient", GameVersion, Command.GetPlayerToken, authToken, 1L);
            string playerToken = token.Next<string>();
            Assert.Equal(1, token.Next<int>());
            Assert.Equal(playerID, token.Next<long>());

            byte[] log = Encoding.UTF8.GetBytes("{\"events\":[1,2,3]}");
            Assert.Equal((byte)Status.InvalidPlayerToken, Call("logclient", LogVersion, Command.SendLogsV2, "made-up", playerID, 1, "Level_1.json", log).Code);
            Assert.Equal((byte)Status.InvalidPlayerID, Call("logclient", LogVersion, Command.SendLogsV2, playerToken, playerID + 1, 1, "Level_1.json", log).Code);
            Assert.Equal((byte)Status.OK, Call("logclient", LogVersion, Command.SendLogsV2, playerToken, playerID, 1, "Level_1.json", log).Code);
            Assert.Equal(new[] { "Level_1.json" }, server.LogNames(playerID));
            Assert.Equal(log, server.LogContent(playerID, "Level_1.json"));

            Packet back = Call("logclient", LogVersion, Command.GetLogsV2, playerToken, playerID, "", 10);
            Assert.Equal(1, back.Next<int>());
            Assert.Equal("Level_1.json", back.Next<string>());
            Assert.Equal(log, back.Next<byte[]>());

            server.ExpireTokens();
            Assert.Equal((byte)Status.ExpiredPlayerToken, Call("logclient", LogVersion, Command.SendLogsV2, playerToken, playerID, 1, "Level_2.json", log).Code);
        }

        [Fact]
        public void StandInLicenceServerRefusesEveryKey()
        {
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "key", "ABCD-1234" } });
            string answer = http.PostAsync(server.Address + "/activate", form).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("<result>0</result>", answer);
            Assert.Equal(new[] { "ABCD-1234" }, server.LicenceKeys);
        }

        [Fact]
        public void StandInKeepsFeedbackFormsAndRefusesAnEmptyOne()
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent("The letters are too small"), "feedback");
            form.Add(new StringContent("teacher@school.example"), "email");
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("log line")), "log", "log.txt");
            Assert.True(http.PostAsync(server.Address + "/feedback", form).Result.IsSuccessStatusCode);
            Assert.Equal("The letters are too small", server.Feedback[0]["feedback"]);
            Assert.Equal("log line", server.Feedback[0]["log"]);

            MultipartFormDataContent empty = new MultipartFormDataContent();
            empty.Add(new StringContent(""), "feedback");
            Assert.False(http.PostAsync(server.Address + "/feedback", empty).Result.IsSuccessStatusCode);
            Assert.Single(server.Feedback);
        }
    }
}
