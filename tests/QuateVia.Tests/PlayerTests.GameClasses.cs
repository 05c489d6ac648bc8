// The jobs of the player classes (Player, PlayerHandler, PlayerGroup, the creation forms,
// PlayerDataSaver, UserSettings).
using System;
using System.IO;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using QuateVia.playercreation;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using QuateVia.ValtaNix.serialization;
using QuateVia.user;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public partial class PlayerTests
    {
        /// <summary>
        /// The game's settings for Ekapeli Alku, the local user and the saver, in a new data folder.
        /// </summary>
        private static User StartGame()
        {
            StartEngine();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            PlayerHandler.ClearCacheForTesting();
            PlayerGroup.ClearCacheForTesting();
            UserHandler.CreateInstance();
            Loom.Initialize();
            PlayerDataSaver.CreateInstance();
            return UserHandler.Instance.CurrentUser;
        }

        /// <summary>
        /// A player made and registered as the avatar step after the creation form does it.
        /// </summary>
        private static Player CreateLocalPlayer(string name, Gender gender)
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.gender = gender;
            bool registered = false;
            PlayerHandler.RegisterNewPlayer(player, new System.Collections.Generic.List<long>(), (result, p, oldID, newID) => registered = result == QuateVia.connection.GraphoStatusCode.OK);
            Engine.Step(2);
            Assert.True(registered);
            return player;
        }

        private static BasePlayerCreationForm MakeResearchForm()
        {
            GameObject formObject = new GameObject("NewPlayerForm");
            formObject.SetActive(false);
            NewPlayerFormResearch form = formObject.AddComponent<NewPlayerFormResearch>();
            form.playerNameField = new GameObject("Name").AddComponent<InputField>();
            form.playerNameField.textComponent = new GameObject("NameText").AddComponent<Text>();
            form.createButton = new GameObject("Create").AddComponent<Button>();
            form.boyToggle = new GameObject("Boy").AddComponent<Toggle>();
            form.girlToggle = new GameObject("Girl").AddComponent<Toggle>();
            form.excludeFromAnalysisToggle = new GameObject("Exclude").AddComponent<Toggle>();
            form.additionalInfoObject = new GameObject("ResearchCode");
            formObject.SetActive(true);
            return form;
        }

        [Theory]
        [InlineData("Aino", true)]
        [InlineData("Al", false)]
        [InlineData("", false)]
        [InlineData("<>[]{}", false)]
        [InlineData("Pekka", false)]
        public void TheCreationFormRefusesAShortBadOrTakenName(string typed, bool accepted)
        {
            StartGame();
            CreateLocalPlayer("Pekka", Gender.boy);
            BasePlayerCreationForm form = MakeResearchForm();

            form.playerNameField.text = typed;
            form.CleanAndValidate();

            Assert.Equal(accepted, form.createButton.interactable);
            // A refused name that is not empty is shown in red: the form's own message.
            Color expected = !accepted && form.playerNameField.text.Length > 0 ? Color.red : Color.black;
            Assert.Equal(expected, form.playerNameField.textComponent.color);
        }

        [Fact]
        public void APlayerIsCreatedSavedInTheGroupAndLoadsBack()
        {
            User user = StartGame();
            Player player = CreateLocalPlayer("Aino", Gender.girl);

            Assert.True(user.CurrentGroup.ContainsPlayerID(player.playerID));
            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            Assert.Equal("Aino", loaded.playerName);
            Assert.Equal(Gender.girl, loaded.gender);
            Assert.True(player.Equals(loaded));
        }

        [Fact]
        public void PlayersAreSelectedSwitchedAndDeleted()
        {
            User user = StartGame();
            Player aino = CreateLocalPlayer("Aino", Gender.girl);
            Player pekka = CreateLocalPlayer("Pekka", Gender.boy);
            int changes = 0;
            PlayerHandler.PlayerChangedEvent = () => changes++;
            Player deleted = null;
            PlayerHandler.PlayerDeletedEvent = p => deleted = p;

            PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(aino.playerID);
            Assert.Equal("Aino", PlayerHandler.CurrentPlayer.playerName);
            PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(pekka.playerID);
            Assert.Equal("Pekka", PlayerHandler.CurrentPlayer.playerName);
            Assert.Equal(2, changes);

            PlayerHandler.DeletePlayer(aino);
            Assert.Same(aino, deleted);
            Assert.False(DataStorage.Instance.GetPlayerDir(aino.playerID).Exists);
            // The default group is kept under its name: the user maps its ID back to it, read from the file.
            PlayerGroup.ClearCacheForTesting();
            Assert.False(user.LoadPlayerGroup(user.CurrentGroup.groupID).ContainsPlayerID(aino.playerID));
            Assert.DoesNotContain(aino.playerID, PlayerHandler.GetAllLocalPlayerIDs());
            Assert.Contains(pekka.playerID, PlayerHandler.GetAllLocalPlayerIDs());
        }

        [Fact]
        public void APlayersProgressIsSavedByTheSaverAndReadsBackEqual()
        {
            StartGame();
            Player player = CreateLocalPlayer("Aino", Gender.girl);
            PlayerHandler.CurrentPlayer = player;
            long pointsBefore = player.LocalGraphoPoints;

            player.progress.SetSetting(ProgressID.hasPlayed, true);
            player.progress.AddAdaptationTrigger("firstLetters");
            PlayerDataSaver.Instance.SaveToDisk();

            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            loaded.LoadLocalData();
            Assert.True(loaded.progress.GetSetting(ProgressID.hasPlayed, false));
            Assert.True(loaded.progress.CheckAdaptationTriggers("firstLetters"));
            // Changes counted as points: one normal (1) and one critical (10).
            Assert.Equal(pointsBefore + 11, loaded.LocalGraphoPoints);

            // The files are the save format's records, as the save serializer reads them.
            var serializer = new SaveDataSerializer.SaveDataSerializer();
            byte[] playerBytes = FileOperations.ReadBinaryFileBytesAuto(PlayerHandler.GetPlayerFile(player.playerID));
            using (MemoryStream stream = new MemoryStream(playerBytes))
            {
                var record = (ProtoPlayer)serializer.Deserialize(stream, null, typeof(ProtoPlayer));
                Assert.Equal(player.playerID, record.playerID);
                Assert.Equal("Aino", record.playerName);
            }
            byte[] progressBytes = FileOperations.ReadBinaryFileBytesAuto(DataStorage.Instance.GetPlayerGameFile(player.playerID, PlayerProgress.PROGRESS_FILE_NAME));
            using (MemoryStream stream = new MemoryStream(progressBytes))
            {
                var record = (ProtoPlayerProgress)serializer.Deserialize(stream, null, typeof(ProtoPlayerProgress));
                Assert.Equal(player.playerID, record.playerID);
                Assert.Equal(player.progress.Serialize(), progressBytes);
            }
        }

        [Fact]
        public void AReadOnlyPlayersChangesAreNotSaved()
        {
            StartGame();
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.readOnly = true;
            PlayerHandler.CachePlayer(player);

            player.progress.SetSetting(ProgressID.hasPlayed, true);
            PlayerDataSaver.Instance.SaveToDisk();

            Assert.False(DataStorage.Instance.GetPlayerGameFile(player.playerID, PlayerProgress.PROGRESS_FILE_NAME).Exists);
        }

        [Fact]
        public void AUsersSettingsAreKeptOnTheDevice()
        {
            StartGame();
            User teacher = new User(5, "teacher@school.example");
            UserHandler.Instance.AddUser(teacher);
            UserHandler.Instance.CurrentUser = teacher;
            Assert.False(teacher.settings.askForPlayerManagerPassword);

            teacher.settings.askForPlayerManagerPassword = true;

            User again = new User(5, "teacher@school.example");
            again.UserSelected();
            Assert.True(again.settings.askForPlayerManagerPassword);
        }

        [Fact]
        public void APlayersStatsAreMadeFromTheirMinilogs()
        {
            StartGame();
            Player player = CreateLocalPlayer("Aino", Gender.girl);
            PlayerHandler.CurrentPlayer = player;
            long day1 = new DateTimeOffset(2026, 12, 1, 10, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            long day2 = new DateTimeOffset(2026, 12, 3, 10, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            foreach (long start in new[] { day1, day2 })
            {
                ProtoMiniLog log = new ProtoMiniLog { levelName = "Stream 1:Level 1", startDate = start, levelTime = 120 };
                for (int i = 0; i < 4; i++)
                    log.trials.Add(new ProtoMiniLogTrial { target = "kala", answer = "kala", answerWasCorrect = i != 0 || start == day2, trialTime = 5, trialSelectableTime = 4 });
                player.MiniLogs.SaveMiniLog(log);
            }

            PlayerDataProcessor processor = new PlayerDataProcessor();
            processor.AddListener(new ReadingLevelGraph(), false);
            processor.ProcessPlayerData(player);

            GraphData reading = ReadingLevelGraph.GetReadingGraphDataFromPlayer(player);
            Assert.Equal(new[] { 75f, 100f }, reading.graphPoints.ConvertAll(p => p.y).ToArray());
            Assert.Equal("3/4", reading.graphPoints[0].extraInfo);
            GraphData times = ReadingLevelGraph.GetTimesGraphDataFromPlayer(player);
            Assert.Equal(new[] { 2f, 2f }, times.graphPoints.ConvertAll(p => p.y).ToArray());
        }

        [Fact]
        public void ALoggedInUserIsRememberedEncryptedUntilLoggedOut()
        {
            StartGame();
            User teacher = new User(5, "teacher@school.example");
            UserHandler.Instance.AddUser(teacher);
            UserHandler.Instance.SaveToFile();
            UserHandler.Instance.SaveAutoLogin(teacher);

            // The saved login is written through the encryption: not the plain record.
            FileInfo file = DataStorage.Instance.GetCommonFile("autologin_" + (long)LaunchConfig.Instance.gameID + ".proto");
            byte[] raw = File.ReadAllBytes(file.FullName);
            Assert.Equal((byte)FileFlags.Encryption, raw[0]);
            byte[] plain = ProtoSerializer.SerializeProtoObject(new ProtoUserAutoLogin { gameID = (long)LaunchConfig.Instance.gameID, userID = 5 });
            Assert.NotEqual(plain, raw[1..]);
            Assert.Equal(plain, FileOperations.ReadBinaryFileBytesAuto(file));

            UserHandler.CreateInstance();
            Assert.Equal(5, UserHandler.Instance.CurrentUser.UserID);

            UserHandler.Instance.RemoveAutoLogin(false);
            UserHandler.CreateInstance();
            Assert.True(UserHandler.Instance.CurrentUser.isLocal);
        }

        [Fact]
        public void ALoginSavedForAnotherGameIsDropped()
        {
            StartGame();
            new AutoLoginManager().SaveAutoLogin(new ProtoUserAutoLogin { gameID = (long)GameID.Monilukutaito, userID = 5 });

            Assert.Null(new AutoLoginManager().GetAutoLogin());
            Assert.False(DataStorage.Instance.GetCommonFile("autologin_" + (long)LaunchConfig.Instance.gameID + ".proto").Exists);
        }

        [Theory]
        [InlineData(30, 40, 3, null, PlayerAlertLevel.NoAlert, null)]
        [InlineData(28, 40, 3, "correctPercentage", PlayerAlertLevel.LowAlert, "70.0")]
        [InlineData(24, 40, 3, "correctPercentage", PlayerAlertLevel.MediumAlert, "60.0")]
        [InlineData(16, 40, 3, "correctPercentage", PlayerAlertLevel.HighAlert, "40.0")]
        [InlineData(0, 0, 10, "lastPlayed", PlayerAlertLevel.LowAlert, "10")]
        [InlineData(0, 0, 20, "lastPlayed", PlayerAlertLevel.MediumAlert, "20")]
        public void APlayersAlertsComeFromTheirResultsAndLastPlay(int correct, int total, int daysAgo, string alertKey, PlayerAlertLevel level, string info)
        {
            StartGame();
            Player player = CreateLocalPlayer("Aino", Gender.girl);
            player.progressOverview.SetVaryingInt(ProgressOverview.KEY_CORRECT_TRIALS, correct);
            player.progressOverview.SetVaryingInt(ProgressOverview.KEY_TOTAL_TRIALS, total);
            player.progressOverview.lastPlayedTimeStamp = DateTime.UtcNow.AddDays(-daysAgo).AddHours(-1);

            PlayerDataProcessor processor = new PlayerDataProcessor();
            processor.AddListener(new OverallPercentageAlertProcessor(), true);
            processor.AddListener(new LastPlayedAlertProcessor(), true);
            processor.ProcessPlayerData(player);

            string key;
            Alert alert = player.Alerts.GetHighestLevelAlert(out key);
            Assert.Equal(alertKey, key);
            Assert.Equal(level, alert == null ? PlayerAlertLevel.NoAlert : alert.AlertLevel);
            // The alerts are kept in the overview and read back with it.
            PlayerAlerts kept = PlayerAlerts.DeserializeFrom(player.progressOverview);
            Assert.Equal(info, alertKey == null ? null : ((DetailedAlert)kept.GetAlert(alertKey)).AdditionalInfo);
        }
    }
}
