using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;
using QuateVia.playerselector;
using QuateVia.user;
using QuateVia.ui.menus;
using STA.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The start: the player program (stubs/UnityPlayer) opens the first scene, SponsorScreen, with
    /// EkapeliInitializer, runs frames and takes the user's input lines; the game keeps its
    /// settings under the data folder.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>The README's example: a new player from the start to its level selector.</summary>
        private const string NewPlayerLines = "click PlayerSelector/PlayersCanvas/Scroll/Players/NewPlayer\n"
            + "click NewPlayerForm/NameAndGender/Name\ntype Pekka\nkey Return\nclick NewPlayerForm/Create\nclick NewPlayerForm/Create\n"
            + "click PlayerAvatarCustomization/Apply\nclick LoginScreen/PlayOffline\nclick PlayerSelector/PlayersCanvas/Scroll/Players/Pekka\n";

        private readonly string root;
        private readonly List<string> errors = new List<string>();

        public StartTests()
        {
            Engine.Reset();
            root = Path.Combine(Path.GetTempPath(), "quatevia-start-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = root;
            Engine.LogToConsole = false;
            // A start in a new process finds the settings manager, the game logger, the users, the
            // players and the saver empty, with no current player and no listener of player
            // changes; ones made by an earlier test would still hold that test's files, logs,
            // players and changes.
            ResetSingletons();
            Application.logMessageReceived += (message, stack, type) => {
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                {
                    errors.Add(message + stack);
                }
            };
        }

        public void Dispose()
        {
            Engine.Reset();
            Engine.LogToConsole = true;
            ResetSingletons();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>The user's config folder under the data folder, as the player gives it.</summary>
        private void UseConfigFolderUnderRoot()
        {
            Directory.CreateDirectory(Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        }

        private static void ResetSingletons()
        {
            typeof(LocalSettingsManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(GameLogger).GetProperty("instance").SetValue(null, null);
            PlayerHandler.PlayerChangedEvent = null;
            typeof(UserHandler).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            PlayerGroup.ClearCacheForTesting();
            PlayerHandler.ClearCacheForTesting();
            typeof(PlayerHandler).GetField("_currentPlayer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(PlayerDataSaver).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        }

        [Fact]
        public void PlayerStartsTheGameAndWritesItsSettingsUnderTheDataFolder()
        {
            int exitCode = UnityPlayer.Program.Run(new[] { "120" }, TextReader.Null);

            Assert.Equal(0, exitCode);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            Assert.IsType<Ekapeli>(Game.Instance);
            // The sponsor screen goes on to the player selector, whose screen is the module.
            Assert.IsType<PlayerSelector>(GameModule.FindModule());
            FileInfo settings = DataStorage.Instance.GetCommonFile("settings.ini");
            Assert.StartsWith(Path.Combine(root, "config"), settings.FullName);
            Assert.True(settings.Exists);
            Assert.Equal(LocalSettingsManager.DefaultMusicVolume, (float)new INIFile(settings).GetValue("VolumeSettings", "musicVolume", -1.0));
        }

        [Fact]
        public void SecondStartReadsTheSettingsBack()
        {
            UnityPlayer.Program.Run(new[] { "30" }, TextReader.Null);
            LocalSettingsManager.Instance.MusicVolume = 0.2f;
            FileInfo settings = DataStorage.Instance.GetCommonFile("settings.ini");

            // A second run is a new process: the game's singletons start empty.
            string player = typeof(UnityPlayer.Program).Assembly.Location;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(player);
            start.ArgumentList.Add("30");
            start.Environment["UNITY_STANDIN_DATA"] = root;
            using (Process second = Process.Start(start))
            {
                string output = second.StandardOutput.ReadToEnd() + second.StandardError.ReadToEnd();
                second.WaitForExit();
                Assert.True(second.ExitCode == 0, output);
                Assert.DoesNotContain("Exception", output);
            }

            // A start that found no settings file would have written the defaults again.
            Assert.Equal(0.2f, (float)new INIFile(settings).GetValue("VolumeSettings", "musicVolume", -1.0), 3);
        }

        [Fact]
        public void InputLinesMakeANewPlayerFromTheStartListItInThePlayerManagerAndOpenItsLevelSelector()
        {
            // The selector's Menu button, and the Menu key, open the Exit Menu, whose Continue
            // closes it (each line waits for it). Then the README's example, with a short name
            // first: it is refused, so Create stays where it is until the name is typed again.
            // The selector's PlayerManager button opens the manager.
            UnityPlayer.Program.Run(new[] { "1500" }, new StringReader(
                "click PlayerSelector/ButtonsCanvas/ButtonsPanel/Menu\nclick Exit Menu(Clone)/ContinueButton\nkey Menu\nclick Exit Menu(Clone)/ContinueButton\n"
                + "click PlayerSelector/PlayersCanvas/Scroll/Players/NewPlayer\n"
                + "click NewPlayerForm/NameAndGender/Name\ntype Al\nkey Return\nclick NewPlayerForm/Create\n"
                + "click NewPlayerForm/NameAndGender/Name\ntype Pekka\nkey Return\nclick NewPlayerForm/Create\nclick NewPlayerForm/Create\n"
                + "click PlayerAvatarCustomization/Apply\nclick LoginScreen/PlayOffline\nclick PlayerSelector/ButtonsCanvas/ButtonsPanel/PlayerManager\n"));
            PlayerManager manager = GameModule.FindModule<PlayerManager>();
            Assert.Equal("Pekka", Assert.Single(manager.cardContainer.GetComponentsInChildren<PlayerManagerElement>()).playerName);

            // In a new start: the manager's exit menu goes back to the selector, where the player
            // is chosen.
            UnityPlayer.Program.Run(new[] { "600" }, new StringReader("click PlayerSelector/ButtonsCanvas/ButtonsPanel/PlayerManager\n"
                + "click PlayerManager/ExitButton\nclick PlayerManagerExitMenu(Clone)/ExitButton\nclick PlayerSelector/PlayersCanvas/Scroll/Players/Pekka\n"));
            Assert.Equal("Pekka", PlayerHandler.CurrentPlayer.playerName);
            // The player's data loads on another thread, which the frames don't wait for.
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString()));
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void InputLinesPlayTwoLevelsInARowFromTheMapsPawnsByClickingTheirItems()
        {
            // The README's example, then a pawn of the map and the level's items, clicked with the
            // mouse where the camera shows them. The seed gives the trials these items; each
            // answer waits for the next trial. Back on the map with coins, its camera has followed
            // the scroll to the second batch, whose pawn starts the second level.
            const string Item = "click ActiveTrialItems/ItemObject ";
            UnityPlayer.Program.Run(new[] { "3000", "--seed", "1" }, new StringReader(NewPlayerLines
                + "click MapLevelSelector/LevelCreator/LevelBatch(Clone) 0/LevelPawns(Clone)/Practice:1\n"
                + Item + "i\nwait 2\n" + Item + "o\nwait 2\n" + Item + "e\nwait 2\n" + Item + "a\n"
                + "click ClassicGame/Level uGUI Holder/Canvas/LevelSummaryCorrectAndWrong(Clone)/EndButton\n"
                + "click MapLevelSelector/LevelCreator/LevelBatch(Clone) 1/LevelPawns(Clone)/Practice:2\n"
                + Item + "s\nwait 3\n" + Item + "n\nwait 3\n" + Item + "m\nwait 3\n" + Item + "l\n"
                + "click LetterSoundTest/Level uGUI Holder/Canvas/LevelSummaryCorrectAndWrong(Clone)/EndButton\n"));

            Assert.True(PlayerHandler.CurrentPlayer.playedLevels.IsPassed("Practice:1"));
            Assert.True(PlayerHandler.CurrentPlayer.playedLevels.IsPassed("Practice:2"));
            Assert.Equal(SceneName.MapLevelSelector.ToString(), SceneManager.GetActiveScene().name);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void InputLinesOpenTheMapsPauseMenuByItsButtonAndEscapeAndLeaveALevelByItsExitButton()
        {
            // The level's exit button pauses the level, and the pause menu's Quit goes back to the
            // map. The map's buttons take clicks once its levels have appeared. Each click on the
            // pause menu's Continue waits for the menu to open.
            const string Continue = "click Pause Menu(Clone)/Buttons/ContinueButton\n";
            List<string> logs = new List<string>();
            Application.logMessageReceived += (message, stack, type) => logs.Add(message);
            UnityPlayer.Program.Run(new[] { "1300" }, new StringReader(NewPlayerLines
                + "click MapLevelSelector/LevelCreator/LevelBatch(Clone) 0/LevelPawns(Clone)/Practice:1\n"
                + "click LevelExitButton(Clone)\nclick Pause Menu(Clone)/Buttons/QuitButton\n"
                + "wait 5\nclick MapLevelSelector/Buttons/MenuButton\n" + Continue + "key Escape\n" + Continue));

            Assert.Contains("Level aborted, starting level selector", logs);
            Assert.Contains("ClickOnEsc", logs);
            Assert.Equal(SceneName.MapLevelSelector.ToString(), SceneManager.GetActiveScene().name);
            Assert.False(MenuManager.Instance.InMenus());
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void InputLinesChooseAPlayerByItsPINTypeIntoTheConsoleAndIdleSecondsInTheMapPauseTheGameUntilAKey()
        {
            UnityPlayer.Program.Run(new[] { "1" }, TextReader.Null);
            Player aino = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = "Aino", passCode = "0_3141" };
            PlayerHandler.RegisterNewPlayer(aino, new List<long>(), (result, player, oldID, newID) => { });
            const string Tile = "click PlayerSelector/PlayersCanvas/Scroll/Players/Aino\n";

            // A click on the player asks for the PIN, and a wrong one is refused. With cheats on,
            // Ctrl+D opens the console, which answers a typed command.
            Ekapeli.CheatsEnabled = true;
            UnityPlayer.Program.Run(new[] { "300" }, new StringReader(Tile + "key Alpha1\nkey Alpha2\nkey Alpha3\nkey Alpha4\nkey Return\n"
                + "key LeftControl D\nclick DebugConsole(Clone)/Console/Input\ntype FPS\nkey Return\n"));
            Ekapeli.CheatsEnabled = false;
            Assert.Equal(Localization.Language.Get("wrongPIN"), MenuManager.Instance.GetTopmostMenu().GetComponent<MessageDialogUI>().message.text);
            Assert.Null(PlayerHandler.CurrentPlayer);
            Assert.EndsWith("FPS info toggled", QuateVia.debug.DebugConsole.instance.text.text);
            // The console goes before the scene, whose event system its submit reads.
            UnityEngine.Object.Destroy(QuateVia.debug.DebugConsole.instance.transform.parent.gameObject);
            Engine.Step();

            // In a new start, the right PIN chooses the player, and the level selector opens.
            UnityPlayer.Program.Run(new[] { "300" }, new StringReader(Tile + "key Alpha3\nkey Alpha1\nkey Alpha4\nkey Alpha1\nkey Return\n"));
            Assert.Equal(aino.playerID, PlayerHandler.CurrentPlayer.playerID);
            // The player's data loads on another thread, which the frames don't wait for.
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == SceneName.MapLevelSelector.ToString()));

            // 60 idle seconds in the map pause the game; a key lifts the pause.
            Engine.RunFor(61);
            Assert.True(Game.Paused);
            InputDriver.TapKey(KeyCode.Space);
            Engine.Step(2);
            Assert.False(Game.Paused);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void InputLinesExpandTheCardOfAPlayerWhoPlayedOnTwoDaysToItsPlayTimeGraphAndLetterMistakes()
        {
            UnityPlayer.Program.Run(new[] { "1" }, TextReader.Null);
            Player aino = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = "Aino" };
            PlayerHandler.RegisterNewPlayer(aino, new List<long>(), (result, player, oldID, newID) => { });
            // Levels played on two days, processed as the game does after a level; then the
            // letters that the player mixes up, as LetterMistakeAlertProcessor saves them.
            foreach (int day in new[] { 2, 4 })
                aino.MiniLogs.miniLogs.Add(new ProtoMiniLog { startDate = new DateTimeOffset(2026, 3, day, 12, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), levelTime = 300 });
            GameSettings.PlayerDataProcessor.ProcessPlayerData(aino);
            LetterMistakesAlert mistakes = new LetterMistakesAlert { AlertLevel = PlayerAlertLevel.HighAlert };
            mistakes.Mistakes.Add(new LetterMistakeAlertProcessor.LetterMistake("b", "d", 0.5f));
            mistakes.Mistakes.Add(new LetterMistakeAlertProcessor.LetterMistake("p", "q", 0.3f));
            aino.Alerts.SetAlert(LetterMistakeAlertProcessor.ALERT_LETTER_MISTAKES_UPPERCASE, mistakes);
            aino.Alerts.SerializeTo(aino.progressOverview);
            aino.progressOverview.SaveToDisk(aino.playerID);

            UnityPlayer.Program.Run(new[] { "300" }, new StringReader("click PlayerSelector/ButtonsCanvas/ButtonsPanel/PlayerManager\nclick PlayerManager/Cards/PlayerCard(Clone)\n"));
            PlayerManager manager = GameModule.FindModule<PlayerManager>();
            Assert.Equal("Aino", manager.expandedCard.playerName);
            Assert.True(manager.expandedCard.gameObject.activeSelf);
            // The play-time graph has a bar a day; the mistakes row a pair a mistake.
            GraphRowBehaviour graph = manager.expandedCard.GetComponentInChildren<GraphRowBehaviour>();
            Assert.Equal(Localization.Language.Get("playerManager_minutesPlayed"), graph.yNameText.text);
            Assert.Equal(2, graph.graphArea.childCount);
            LetterMistakePair[] pairs = manager.expandedCard.GetComponentsInChildren<LetterMistakePair>();
            Assert.Equal(new[] { "b,d", "p,q" }, Array.ConvertAll(pairs, pair => pair.letterText.text));
            Assert.Equal("50 %", pairs[0].percentageText.text);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartInAModuleSceneSetsTheTestPlayerOnlyWhereTheModuleNeedsAPlayer(bool mustHaveCurrentPlayer)
        {
            UseConfigFolderUnderRoot();
            GameObject controller = new GameObject("Module") { tag = "GameController" };
            controller.AddComponent<TestModule>().mustHaveCurrentPlayer = mustHaveCurrentPlayer;

            new GameObject("EkapeliInitializer").AddComponent<EkapeliInitializer>();

            Assert.Same(mustHaveCurrentPlayer ? PlayerHandler.GetTestPlayer() : null, PlayerHandler.CurrentPlayer);
        }

        private class TestModule : GameModule
        {
            public override bool ExitModule()
            {
                return true;
            }
        }
    }
}
