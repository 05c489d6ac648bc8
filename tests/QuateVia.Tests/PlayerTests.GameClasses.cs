// The jobs of the player classes (Player, PlayerHandler, PlayerGroup, the creation forms and the
// PIN form, the player selector and manager screens, PlayerDataSaver, the remembered login,
// UserSettings, alerts and stats). The screens are built as their scenes hold them.
using System;
using System.IO;
using QuateVia.files;
using QuateVia.game;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using QuateVia.playercreation;
using QuateVia.playerselector;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using QuateVia.ui.menus;
using QuateVia.ValtaNix.serialization;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public partial class PlayerTests
    {
        /// <summary>
        /// The game's settings (Ekapeli Alku unless named), the local user and the saver, in a new
        /// data folder.
        /// </summary>
        private static User StartGame(GameID gameID = GameID.Ekapeli_Alku)
        {
            // Every call here is static, so the settings, the cached players and groups, the user
            // handler and the saver outlive a test instance. The caches are cleared so one test's
            // players and groups do not leak into the next. The user handler is created before the
            // saver, and the user returned is whichever user the handler made current.
            StartEngine();
            GameSettings.LoadSettings(gameID);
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
            // The ID comes from the handler's temporary range, so players made one after another
            // in a test never share an ID.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.gender = gender;
            bool registered = false;
            // The callback sets the flag only when the status is OK, so a failed registration
            // leaves it false. The empty list is passed as the second argument.
            PlayerHandler.RegisterNewPlayer(player, new System.Collections.Generic.List<long>(), (result, p, oldID, newID) => registered = result == QuateVia.connection.GraphoStatusCode.OK);
            // The callback is not assumed to run at once: two frames are stepped before the flag
            // is checked, and the assert fails if it never came or was not OK.
            Engine.Step(2);
            Assert.True(registered);
            return player;
        }

        private static BasePlayerCreationForm MakeResearchForm()
        {
            // The object starts inactive so that every reference below is set before the form's
            // components first run when it is activated at the end.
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
            // The code field is a child of the additional-info object because the research test
            // finds it there with GetComponentInChildren.
            new GameObject("CodeField").AddComponent<InputField>().transform.SetParent(form.additionalInfoObject.transform);
            // Activating only now lets the form start with all its fields, buttons and toggles
            // already wired.
            formObject.SetActive(true);
            return form;
        }

        /// <summary>
        /// The cases cover a four-letter name that is accepted, a two-letter name refused as too
        /// short, a name made only of brackets, and a name already taken by the player registered
        /// first.
        /// </summary>
        [Theory]
        [InlineData("Aino", true)]
        [InlineData("Al", false)]
        [InlineData("<>[]{}", false)]
        [InlineData("Pekka", false)]
        public void TheCreationFormRefusesAShortBadOrTakenName(string typed, bool accepted)
        {
            StartGame();
            // A registered player makes "Pekka" a taken name for the last case.
            CreateLocalPlayer("Pekka", Gender.boy);
            BasePlayerCreationForm form = MakeResearchForm();

            form.playerNameField.text = typed;
            // Validation sets both the create button's interactability and the name's text colour,
            // and may rewrite the field's text.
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

            // Registration alone puts the player into the user's current group, with no separate
            // group call.
            Assert.True(user.CurrentGroup.ContainsPlayerID(player.playerID));
            // With the cache cleared, LoadPlayer has to read the player back from its saved file
            // rather than return the same object.
            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            Assert.Equal("Aino", loaded.playerName);
            Assert.Equal(Gender.girl, loaded.gender);
            // Equality is checked across the saved and re-read copies, not by reference.
            Assert.True(player.Equals(loaded));
        }

        [Fact]
        public void PlayersAreSelectedSwitchedAndDeleted()
        {
            User user = StartGame();
            Player aino = CreateLocalPlayer("Aino", Gender.girl);
            Player pekka = CreateLocalPlayer("Pekka", Gender.boy);
            int changes = 0;
            // The events are assigned, not added to, so only these two handlers count.
            PlayerHandler.PlayerChangedEvent = () => changes++;
            Player deleted = null;
            PlayerHandler.PlayerDeletedEvent = p => deleted = p;

            PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(aino.playerID);
            Assert.Equal("Aino", PlayerHandler.CurrentPlayer.playerName);
            PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(pekka.playerID);
            Assert.Equal("Pekka", PlayerHandler.CurrentPlayer.playerName);
            // Each assignment of CurrentPlayer raises the change event once: two switches give a
            // count of 2.
            Assert.Equal(2, changes);

            PlayerHandler.DeletePlayer(aino);
            // The delete event hands back the same instance that was passed in, not a reloaded
            // copy.
            Assert.Same(aino, deleted);
            // Deleting removes the player's whole folder from the data storage.
            Assert.False(DataStorage.Instance.GetPlayerDir(aino.playerID).Exists);
            // The default group is kept under its name: the user maps its ID back to it, read from the file.
            PlayerGroup.ClearCacheForTesting();
            // The group is read from its file after the group cache is cleared, so this proves the
            // deleted player was also removed from the saved group.
            Assert.False(user.LoadPlayerGroup(user.CurrentGroup.groupID).ContainsPlayerID(aino.playerID));
            // The deleted player no longer appears among the local IDs, while the other player is
            // still listed.
            Assert.DoesNotContain(aino.playerID, PlayerHandler.GetAllLocalPlayerIDs());
            Assert.Contains(pekka.playerID, PlayerHandler.GetAllLocalPlayerIDs());
        }

        [Fact]
        public void APlayersProgressIsSavedByTheSaverAndReadsBackEqual()
        {
            StartGame();
            Player player = CreateLocalPlayer("Aino", Gender.girl);
            // The player has to be current, with its points read before any change, for the saved
            // difference to be counted.
            PlayerHandler.CurrentPlayer = player;
            long pointsBefore = player.LocalGraphoPoints;

            player.progress.SetSetting(ProgressID.hasPlayed, true);
            player.progress.AddAdaptationTrigger("firstLetters");
            // One explicit save writes both the player file and the progress file.
            PlayerDataSaver.Instance.SaveToDisk();

            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            // Progress is not part of LoadPlayer: LoadLocalData has to be called before the
            // settings and triggers can be read.
            loaded.LoadLocalData();
            Assert.True(loaded.progress.GetSetting(ProgressID.hasPlayed, false));
            Assert.True(loaded.progress.CheckAdaptationTriggers("firstLetters"));
            // Changes counted as points: one normal (1) and one critical (10).
            Assert.Equal(pointsBefore + 11, loaded.LocalGraphoPoints);

            // The files are the save format's records, as the save serializer reads them.
            var serializer = new SaveDataSerializer.SaveDataSerializer();
            // The auto reader handles the file's flag byte, so the bytes it returns are the record
            // itself.
            byte[] playerBytes = FileOperations.ReadBinaryFileBytesAuto(PlayerHandler.GetPlayerFile(player.playerID));
            using (MemoryStream stream = new MemoryStream(playerBytes))
            {
                // The player file deserializes as a player record with the ID and name it was
                // saved with.
                var record = (ProtoPlayer)serializer.Deserialize(stream, null, typeof(ProtoPlayer));
                Assert.Equal(player.playerID, record.playerID);
                Assert.Equal("Aino", record.playerName);
            }
            // The progress file lives in the player's game folder under the progress class's own
            // file name.
            byte[] progressBytes = FileOperations.ReadBinaryFileBytesAuto(DataStorage.Instance.GetPlayerGameFile(player.playerID, PlayerProgress.PROGRESS_FILE_NAME));
            using (MemoryStream stream = new MemoryStream(progressBytes))
            {
                var record = (ProtoPlayerProgress)serializer.Deserialize(stream, null, typeof(ProtoPlayerProgress));
                Assert.Equal(player.playerID, record.playerID);
                // The progress bytes read back equal a fresh Serialize of the in-memory progress,
                // so the file carries the record with nothing added around it.
                Assert.Equal(player.progress.Serialize(), progressBytes);
            }
        }

        [Fact]
        public void AReadOnlyPlayersChangesAreNotSaved()
        {
            StartGame();
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            // Marking the player read-only before caching it is what keeps the saver away from it.
            player.readOnly = true;
            // The player is only cached, never registered, so the saver can only find it through
            // the cache.
            PlayerHandler.CachePlayer(player);

            player.progress.SetSetting(ProgressID.hasPlayed, true);
            PlayerDataSaver.Instance.SaveToDisk();

            // Even after an explicit save with a changed setting, no progress file is written for
            // a read-only player.
            Assert.False(DataStorage.Instance.GetPlayerGameFile(player.playerID, PlayerProgress.PROGRESS_FILE_NAME).Exists);
        }

        [Fact]
        public void AUsersSettingsAreKeptOnTheDevice()
        {
            StartGame();
            User teacher = new User(5, "teacher@school.example");
            // The user is added and made current before its settings are used, so the settings
            // belong to a known user on this device.
            UserHandler.Instance.AddUser(teacher);
            UserHandler.Instance.CurrentUser = teacher;
            Assert.False(teacher.settings.askForPlayerManagerPassword);

            // No save is called: assigning the setting alone is enough for a new User with the
            // same ID to read it back.
            teacher.settings.askForPlayerManagerPassword = true;

            User again = new User(5, "teacher@school.example");
            // Selecting the second object is what loads the stored settings into it.
            again.UserSelected();
            Assert.True(again.settings.askForPlayerManagerPassword);
        }

        [Fact]
        public void APlayersStatsAreMadeFromTheirMinilogs()
        {
            StartGame();
            Player player = CreateLocalPlayer("Aino", Gender.girl);
            PlayerHandler.CurrentPlayer = player;
            // The two logs start two days apart, so they fall on separate days of the graphs.
            long day1 = new DateTimeOffset(2026, 12, 1, 10, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            long day2 = new DateTimeOffset(2026, 12, 3, 10, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            foreach (long start in new[] { day1, day2 })
            {
                ProtoMiniLog log = new ProtoMiniLog { levelName = "Stream 1:Level 1", startDate = start, levelTime = 120 };
                // Each log has four trials. Only the first trial of the first day is wrong, since
                // the condition is false only when i is 0 and the start is not the second day.
                for (int i = 0; i < 4; i++)
                    log.trials.Add(new ProtoMiniLogTrial { target = "kala", answer = "kala", answerWasCorrect = i != 0 || start == day2, trialTime = 5, trialSelectableTime = 4 });
                player.MiniLogs.SaveMiniLog(log);
            }

            PlayerDataProcessor processor = new PlayerDataProcessor();
            // Only the reading graph listener is added, so the processor builds just that graph's
            // data.
            processor.AddListener(new ReadingLevelGraph(), false);
            processor.ProcessPlayerData(player);

            GraphData reading = ReadingLevelGraph.GetReadingGraphDataFromPlayer(player);
            // The first day has 3 right of 4, which is 75, and the second day has 4 of 4, which is
            // 100; the first point also keeps the raw "3/4" as extra info.
            Assert.Equal(new[] { 75f, 100f }, reading.graphPoints.ConvertAll(p => p.y).ToArray());
            Assert.Equal("3/4", reading.graphPoints[0].extraInfo);
            GraphData times = ReadingLevelGraph.GetTimesGraphDataFromPlayer(player);
            // Each log's levelTime of 120 appears as 2 on the times graph, one point for each day.
            Assert.Equal(new[] { 2f, 2f }, times.graphPoints.ConvertAll(p => p.y).ToArray());
        }

        [Fact]
        public void ALoggedInUserIsRememberedEncryptedUntilLoggedOut()
        {
            StartGame();
            User teacher = new User(5, "teacher@school.example");
            UserHandler.Instance.AddUser(teacher);
            // The users are saved before the login is remembered, so a new handler can find the
            // user that the remembered ID names.
            UserHandler.Instance.SaveToFile();
            UserHandler.Instance.SaveAutoLogin(teacher);

            // The saved login is written through the encryption: not the plain record.
            FileInfo file = DataStorage.Instance.GetCommonFile("autologin_" + (long)LaunchConfig.Instance.gameID + ".proto");
            byte[] raw = File.ReadAllBytes(file.FullName);
            // The first byte is the encryption flag, and the rest of the file differs from the
            // plain serialized record.
            Assert.Equal((byte)FileFlags.Encryption, raw[0]);
            byte[] plain = ProtoSerializer.SerializeProtoObject(new ProtoUserAutoLogin { gameID = (long)LaunchConfig.Instance.gameID, userID = 5 });
            Assert.NotEqual(plain, raw[1..]);
            // Reading through the auto reader undoes the encryption and gives back exactly the
            // plain record.
            Assert.Equal(plain, FileOperations.ReadBinaryFileBytesAuto(file));

            // A fresh handler makes the remembered user current, user ID 5, instead of the local
            // user.
            UserHandler.CreateInstance();
            Assert.Equal(5, UserHandler.Instance.CurrentUser.UserID);

            // After the login is removed, a fresh handler falls back to the local user.
            UserHandler.Instance.RemoveAutoLogin(false);
            UserHandler.CreateInstance();
            Assert.True(UserHandler.Instance.CurrentUser.isLocal);
        }

        [Fact]
        public void ALoginSavedForAnotherGameIsDropped()
        {
            StartGame();
            // The record names another game than the one running, while the file is written for
            // the running game.
            new AutoLoginManager().SaveAutoLogin(new ProtoUserAutoLogin { gameID = (long)GameID.Monilukutaito, userID = 5 });

            // Reading a record made for another game gives null, and the file is no longer there
            // afterwards.
            Assert.Null(new AutoLoginManager().GetAutoLogin());
            Assert.False(DataStorage.Instance.GetCommonFile("autologin_" + (long)LaunchConfig.Instance.gameID + ".proto").Exists);
        }

        /// <summary>
        /// With 40 trials, 30 right is 75% and gives no alert, 28 is 70% (low), 24 is 60% (medium)
        /// and 16 is 40% (high); the info is the percentage with one decimal. With no trials at
        /// all, only the last-played alert can fire: 10 days is low and 20 is medium, and the info
        /// is the day count.
        /// </summary>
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
            // One hour more than the whole days puts the elapsed time just past the day count,
            // never short of it.
            player.progressOverview.lastPlayedTimeStamp = DateTime.UtcNow.AddDays(-daysAgo).AddHours(-1);

            PlayerDataProcessor processor = new PlayerDataProcessor();
            // Both processors are added with true as the second argument, which the reading graph
            // test above passes as false.
            processor.AddListener(new OverallPercentageAlertProcessor(), true);
            processor.AddListener(new LastPlayedAlertProcessor(), true);
            processor.ProcessPlayerData(player);

            string key;
            // Only the highest alert is read; the key is null when there is none, as in the first
            // case.
            Alert alert = player.Alerts.GetHighestLevelAlert(out key);
            Assert.Equal(alertKey, key);
            Assert.Equal(level, alert == null ? PlayerAlertLevel.NoAlert : alert.AlertLevel);
            // The alerts are kept in the overview and read back with it.
            PlayerAlerts kept = PlayerAlerts.DeserializeFrom(player.progressOverview);
            // The info is checked only when an alert is expected, read back from the overview
            // where the alerts were kept.
            Assert.Equal(info, alertKey == null ? null : ((DetailedAlert)kept.GetAlert(alertKey)).AdditionalInfo);
        }

        /// <summary>The new player form, opened with no player begun.</summary>
        private static NewPlayerForm OpenNewPlayerForm()
        {
            // A game whose players get their PIN from the creation form.
            StartGame(GameID.SPELLO_LAPSET);
            // Scenes and prefabs are loaded from the game's own Resources folder.
            Engine.ResourcesRoot = GameResources();
            Ekapeli.CreateInstance();
            // The creation form's new player is static, so it is cleared to keep a player made in
            // an earlier test out of this form.
            BasePlayerCreationForm.newPlayer = null;
            Game.Instance.ActivateModule(SceneName.NewPlayerForm);
            // The wait ends only when the form exists and input is enabled again; the test fails
            // if that never happens within the limit.
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<NewPlayerForm>() != null && GInput.inputEnabled, 600));
            return GameModule.FindModule<NewPlayerForm>();
        }

        /// <summary>The game's Resources folder, QuateVia/Resources in the repository.</summary>
        private static string GameResources()
        {
            // The search starts at the test binaries and climbs parent folders until one holds
            // QuateVia/Resources.
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "QuateVia", "Resources")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "QuateVia", "Resources");
        }

        /// <summary>Picks pictures on the PIN dialog with the number keys, then presses Enter.</summary>
        private static void TypePIN(params KeyCode[] keys)
        {
            // Two frames after each key let the dialog take that picture before the next one.
            foreach (KeyCode key in keys)
            {
                InputDriver.TapKey(key);
                Engine.Step(2);
            }
            // Return confirms the dialog once all the pictures are typed.
            InputDriver.TapKey(KeyCode.Return);
            Engine.Step(2);
        }

        [Fact]
        public void ANewPlayerIsMadeThroughTheFormWithNameGenderAndPIN()
        {
            NewPlayerForm form = OpenNewPlayerForm();
            PlayerPINForm pinForm = form.GetComponentInChildren<PlayerPINForm>();
            // Before any name or PIN is given, create cannot be pressed.
            Assert.False(form.createButton.interactable);

            // The spaces around the name are trimmed by validation; the made player's name is the
            // bare word.
            form.playerNameField.text = "  Aino ";
            form.CleanAndValidate();
            form.girlToggle.isOn = true;
            pinForm.SetPIN();
            TypePIN(KeyCode.Alpha3, KeyCode.Alpha1, KeyCode.Alpha4, KeyCode.Alpha1);

            // Picking 3, 1, 4 and 1 gives the stored code "0_3141", which the label shows as "PIN:
            // 3141".
            Assert.Equal("0_3141", pinForm.playerPIN);
            Assert.Equal("PIN: 3141", pinForm.GetComponentInChildren<TMP_Text>(true).text);
            Assert.True(form.createButton.interactable);

            // Create leads first to the new player's settings.
            form.CreatePlayerButtonClicked();
            Assert.True(form.transform.Find("Settings").gameObject.activeSelf);
            Assert.False(form.transform.Find("NameAndGender").gameObject.activeSelf);

            form.CreatePlayerButtonClicked();
            Player made = BasePlayerCreationForm.newPlayer;
            Assert.Equal("Aino", made.playerName);
            Assert.Equal(Gender.girl, made.gender);
            Assert.Equal("0_3141", made.passCode);
            // A player made through the form has a negative ID until it is registered.
            Assert.True(made.playerID < 0);
            Assert.Equal(SceneName.PlayerAvatarCustomization, Game.Instance.CurrentSceneName);
            // The wait confirms that the avatar customization scene really loaded and took input.
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PlayerAvatarCustomization" && GInput.inputEnabled, 60));
        }

        [Theory]
        [InlineData(0, null, false)]
        [InlineData(2, "0_1234", true)]
        public void AHalfPINIsRefusedAndNoPictureClearsIt(int pictures, string pinAfter, bool dialogStaysOpen)
        {
            NewPlayerForm form = OpenNewPlayerForm();
            PlayerPINForm pinForm = form.GetComponentInChildren<PlayerPINForm>();
            pinForm.SetPIN();
            // A full four-picture PIN is set first, so the second round starts from a PIN that
            // already exists.
            TypePIN(KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4);

            pinForm.SetPIN();
            PlayerCodeDialog dialog = MenuManager.Instance.GetTopmostMenu().GetComponent<PlayerCodeDialog>();
            // The slice takes the first 0 or 2 keys, so Return is pressed on an empty dialog or on
            // a half-filled one.
            TypePIN(new[] { KeyCode.Alpha5, KeyCode.Alpha6 }[..pictures]);

            // No pictures clears the PIN and closes the dialog; two pictures keep the old PIN,
            // with Done disabled and the dialog still on top.
            Assert.Equal(pinAfter, pinForm.playerPIN);
            Assert.Equal(!dialogStaysOpen, dialog.transform.Find("Done").GetComponent<Button>().interactable);
            Assert.Equal(dialogStaysOpen, MenuManager.Instance.GetTopmostMenu() == dialog.gameObject);
            // Without a PIN the form offers to set one.
            Assert.Equal(pinAfter == null, pinForm.transform.Find("Set").gameObject.activeSelf);
        }

        private static string[] CardNames(PlayerManager manager)
        {
            // The names are read in the container's child order, which is the order on screen.
            Transform cards = manager.cardContainer;
            string[] names = new string[cards.childCount];
            for (int i = 0; i < names.Length; i++)
                names[i] = cards.GetChild(i).GetComponent<PlayerManagerElement>().playerName;
            return names;
        }

        /// <summary>A pointer click through the event system on the object at the path.</summary>
        private static void Click(Component screen, string path)
        {
            // The click goes through the event system's pointer-click handler, as a real tap
            // would, not straight to a method.
            ExecuteEvents.Execute(screen.transform.Find(path).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        [Fact]
        public void ThePlayerManagerShowsTheGroupsPlayersButNotArchivedOnesSortedSelectableAndExpanded()
        {
            User user = StartGame();
            Engine.ResourcesRoot = GameResources();
            Ekapeli.CreateInstance();
            CreateLocalPlayer("Aino", Gender.girl);
            Player veera = CreateLocalPlayer("Veera", Gender.girl);
            CreateLocalPlayer("Pekka", Gender.boy);
            // A player moved into the archived group stays registered but must not appear in the
            // manager.
            PlayerGroup archived = user.LoadArchivedGroup();
            archived.AddPlayer(veera);
            archived.SaveToFile();

            // The held form, as the player selector's button opens it.
            Game.Instance.ActivateModule(SceneName.PlayerManager);
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<PlayerManager>() != null && GInput.inputEnabled, 600));
            PlayerManager manager = GameModule.FindModule<PlayerManager>();
            string[] shown = CardNames(manager);
            // The first order is not tested; sorting makes the check depend only on which cards
            // are shown.
            Array.Sort(shown);
            Assert.Equal(new[] { "Aino", "Pekka" }, shown);

            // The name header sorts up first, then down.
            Click(manager, "SortButtons/SortByName");
            Assert.Equal(new[] { "Aino", "Pekka" }, CardNames(manager));
            // The second click on the same header flips the order and turns on its down arrow.
            Click(manager, "SortButtons/SortByName");
            Assert.Equal(new[] { "Pekka", "Aino" }, CardNames(manager));
            Assert.True(manager.sortButtons[0].down.gameObject.activeSelf);

            // A card's selection toggle starts the selection mode, where its stats button still
            // expands it and a click on the card takes the selection back, ending the mode.
            Transform pekkasCard = manager.cardContainer.GetChild(0);
            Click(pekkasCard, "Select");
            Assert.True(manager.selectionButtons.activeSelf);
            Assert.Equal("Pekka", Assert.Single(manager.GetSelectedPlayers()).playerName);
            Click(pekkasCard, "Stats");
            Assert.Equal("Pekka", manager.expandedCard.playerName);
            Engine.RunFor(0.5f);
            // A click on the expanded card closes it.
            Click(manager, "ExpandedCard");
            Engine.RunFor(0.5f);
            Assert.False(manager.expandedCard.gameObject.activeSelf);
            // With selection mode on, clicking the card takes its selection back, and that ends
            // the mode.
            Click(pekkasCard, "");
            Assert.False(manager.selectionButtons.activeSelf);
            // Out of the selection mode, a click on the card expands it.
            Click(pekkasCard, "");
            Assert.True(manager.expandedCard.gameObject.activeSelf);

            // New group names its group in a dialog, which Escape closes; then Escape asks
            // whether to leave.
            Click(manager, "NewGroup");
            Assert.NotNull(MenuManager.Instance.GetTopmostMenu().GetComponent<TextFieldDialog>());
            // The first Escape closes the name dialog; the second opens the exit menu.
            for (int i = 0; i < 2; i++)
            {
                InputDriver.TapKey(KeyCode.Escape);
                Engine.Step(2);
            }
            Assert.NotNull(MenuManager.Instance.GetTopmostMenu().GetComponent<PlayerManagerExitMenu>());
        }

        [Fact]
        public void TheResearchFormWaitsForTheResearchCodeAndGivesItToThePlayer()
        {
            // A research game played locally: the code is asked but not checked on the server.
            StartGame(GameID.SPELLO_LAPSET_LOCAL);
            NewPlayerFormResearch form = (NewPlayerFormResearch)MakeResearchForm();
            InputField codeField = form.additionalInfoObject.GetComponentInChildren<InputField>();
            // The research code's object is active on this form, so a code is asked for.
            Assert.True(form.additionalInfoObject.activeSelf);

            form.playerNameField.text = "Aino";
            form.CleanAndValidate();
            // A valid name alone is not enough: create stays disabled until a code is typed.
            Assert.False(form.createButton.interactable);
            codeField.text = "R-17";
            form.CleanAndValidate();
            Assert.True(form.createButton.interactable);

            // The game instance is made only after validation, before the click that switches
            // scenes.
            Ekapeli.CreateInstance();
            form.CreatePlayerButtonClicked();
            // The typed code is copied to the new player as its research code.
            Assert.Equal("R-17", BasePlayerCreationForm.newPlayer.ResearchCode);
            Assert.Equal("Aino", BasePlayerCreationForm.newPlayer.playerName);
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PlayerAvatarCustomization" && GInput.inputEnabled, 60));
        }

        private static PlayerSelector OpenPlayerSelector()
        {
            // The selector prefab is built from Resources as in its scene. With two players it
            // shows three tiles, the first of which has no player name.
            PlayerSelector selector = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/PlayerSelector")).GetComponent<PlayerSelector>();
            Assert.True(Engine.RunUntil(() => selector.visibleSelectablePlayers != null && selector.visibleSelectablePlayers.Count == 3, 60));
            return selector;
        }

        private static string[] TileNames(PlayerSelector selector)
        {
            return selector.visibleSelectablePlayers.ConvertAll(p => p.PlayerData.playerName).ToArray();
        }

        [Fact]
        public void APlayerChosenOnTheSelectorPlaysAndComesFirstNextTime()
        {
            StartGame(GameID.SPELLO_EKAPELI);
            Engine.ResourcesRoot = GameResources();
            Ekapeli.CreateInstance();
            Player aino = CreateLocalPlayer("Aino", Gender.girl);
            Player pekka = CreateLocalPlayer("Pekka", Gender.boy);

            PlayerSelector selector = OpenPlayerSelector();
            SelectablePlayer pekkasTile = selector.visibleSelectablePlayers.Find(p => p.PlayerData.playerID == pekka.playerID);
            // Choosing a tile makes that player current and then loads the default level
            // selector's scene.
            selector.PlayerSelected(pekkasTile, false);

            Assert.Equal(pekka.playerID, PlayerHandler.CurrentPlayer.playerID);
            string levelSelector = BaseLevelSelector.DefaultLevelSelectorType.ToString();
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == levelSelector, 600));

            UnityEngine.Object.Destroy(selector.gameObject);
            // A frame is stepped so the destroyed selector is gone before a new one opens.
            Engine.Step();
            selector = OpenPlayerSelector();
            // A fresh selector clears the current player, and the player chosen last comes first
            // after the nameless tile.
            Assert.Null(PlayerHandler.CurrentPlayer);
            Assert.Equal(new[] { null, "Pekka", "Aino" }, TileNames(selector));
        }

        [Fact]
        public void ADeletedPlayersTileLeavesTheSelector()
        {
            StartGame(GameID.SPELLO_EKAPELI);
            Engine.ResourcesRoot = GameResources();
            Ekapeli.CreateInstance();
            CreateLocalPlayer("Aino", Gender.girl);
            Player pekka = CreateLocalPlayer("Pekka", Gender.boy);
            CreateLocalPlayer("Ville", Gender.boy);
            PlayerSelector selector = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/PlayerSelector")).GetComponent<PlayerSelector>();
            // Three players give four tiles, the first without a player.
            Assert.True(Engine.RunUntil(() => selector.visibleSelectablePlayers?.Count == 4, 60));
            // In newest-first order the third tile belongs to the middle player, the one deleted
            // below.
            SelectablePlayer pekkasTile = selector.visibleSelectablePlayers[2];

            PlayerHandler.DeletePlayer(pekka);
            Engine.Step();
            Assert.Equal(new[] { null, "Ville", "Aino" }, TileNames(selector));
            // Unity's == reports a destroyed object as null, so this proves the tile itself was
            // destroyed.
            Assert.True(pekkasTile == null);
        }

        private static bool SavedAsPlayed(long playerID)
        {
            // The cache is cleared so the check reads what is on disk, not the object in memory.
            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(playerID);
            loaded.LoadLocalData();
            return loaded.progress.GetSetting(ProgressID.hasPlayed, false);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void APlayersChangesAreSavedWhenTheGamePausesOrLosesFocus(bool pause)
        {
            StartGame();
            // The saver as the start makes it: once the game's persistent object stands.
            Ekapeli.CreateInstance();
            // The saver's Instance setter is not public, so it is found and invoked by reflection
            // to null the saver made by StartGame. That lets CreateInstance build a new one now
            // that the game's persistent object exists.
            typeof(PlayerDataSaver).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
            PlayerDataSaver.CreateInstance();
            Player player = CreateLocalPlayer("Aino", Gender.girl);
            PlayerHandler.CurrentPlayer = player;
            player.progress.SetSetting(ProgressID.hasPlayed, true);
            // Resuming and getting the focus back save nothing.
            Engine.SendApplicationPause(false);
            Engine.SendApplicationFocus(true);
            Assert.False(SavedAsPlayed(player.playerID));

            // Pausing or losing focus, each in its own case, writes the unsaved change to disk.
            if (pause)
                Engine.SendApplicationPause(true);
            else
                Engine.SendApplicationFocus(false);

            Assert.True(SavedAsPlayed(player.playerID));
        }
    }
}
