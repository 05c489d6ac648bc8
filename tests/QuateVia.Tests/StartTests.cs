using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using QuateVia.files;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.playerselector;
using STA.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The start: the player program (stubs/UnityPlayer) opens the first scene with
    /// EkapeliInitializer and runs frames; the game keeps its settings under the data folder.
    /// </summary>
    public class StartTests : IDisposable
    {
        private readonly string root;
        private readonly List<string> errors = new List<string>();

        public StartTests()
        {
            Engine.Reset();
            root = Path.Combine(Path.GetTempPath(), "quatevia-start-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = root;
            Engine.LogToConsole = false;
            // A start in a new process finds the settings manager empty; one made by an earlier
            // test would still read that test's file.
            ResetSettingsManager();
            // Nor a saver holding an earlier test's changes, which it would write into this folder.
            typeof(PlayerDataSaver).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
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
            ResetSettingsManager();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>The user's config folder under the data folder, as the player gives it.</summary>
        private void UseConfigFolderUnderRoot()
        {
            Directory.CreateDirectory(Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        }

        private static void ResetSettingsManager()
        {
            typeof(LocalSettingsManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        [Fact]
        public void PlayerStartsTheGameAndWritesItsSettingsUnderTheDataFolder()
        {
            int exitCode = UnityPlayer.Program.Main(new[] { "120" });

            Assert.Equal(0, exitCode);
            Assert.Empty(errors);
            Assert.IsType<Ekapeli>(Game.Instance);
            FileInfo settings = DataStorage.Instance.GetCommonFile("settings.ini");
            Assert.StartsWith(Path.Combine(root, "config"), settings.FullName);
            Assert.True(settings.Exists);
            Assert.Equal(LocalSettingsManager.DefaultMusicVolume, (float)new INIFile(settings).GetValue("VolumeSettings", "musicVolume", -1.0));
        }

        [Fact]
        public void SecondStartReadsTheSettingsBack()
        {
            UnityPlayer.Program.Main(new[] { "30" });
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
        public void SponsorScreenStartsTheGameAndThePlayerSelectorGoesOnWithTheChosenPlayer()
        {
            UseConfigFolderUnderRoot();
            Engine.OpenScene(SceneName.SponsorScreen.ToString());
            GameObject scene = new GameObject("SponsorScreen");
            scene.AddComponent<EkapeliInitializer>();
            Assert.True(Game.Instance == null);
            scene.AddComponent<SponsorScreen>();

            Assert.True(Engine.RunUntil(() => Game.Instance != null, 5));
            Player aino = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = "Aino" };
            PlayerHandler.RegisterNewPlayer(aino, new List<long>(), (result, player, oldID, newID) => { });
            string started = null;
            Game.Instance.SceneStartedEvent += name => started = name;
            // No auth server in the launch config: no servers, so the player selector opens.
            Assert.True(Engine.RunUntil(() => started != null, 600));

            Assert.Equal("PlayerSelector", started);
            Assert.Equal("PlayerSelector", SceneManager.GetActiveScene().name);
            Assert.True(Game.Instance.CurrentModuleIs(SceneName.PlayerSelector));
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Game.Paused);

            // The selector lists the player after its new player button, in the middle. The new
            // player tile, once a click has brought it to the middle, opens the creation form: a
            // name is refused when it is empty or short, and a good one goes on, past the player
            // settings, to the avatar.
            PlayerSelector selector = UnityEngine.Object.FindObjectOfType<PlayerSelector>();
            Assert.True(Engine.RunUntil(() => selector.visibleSelectablePlayers?.Count == 2, 60));
            Assert.Equal("Aino", selector.visibleSelectablePlayers[1].playerName.text);
            Press(selector.newPlayerButtonInScroll);
            Engine.Step(60);
            Press(selector.newPlayerButtonInScroll);
            Assert.True(Engine.RunUntil(() => started == "NewPlayerForm", 600));
            NewPlayerForm form = GameModule.FindModule<NewPlayerForm>();
            foreach (string name in new[] { "Pekka", "", "Al", "Pekka" })
            {
                form.playerNameField.text = name;
                form.playerNameField.onEndEdit.Invoke(name);
                Assert.Equal(name == "Pekka", form.createButton.interactable);
            }
            Press(form.createButton);
            Press(form.createButton);
            Assert.True(Engine.RunUntil(() => started == "PlayerAvatarCustomization", 600));
            // Its apply button registers the player; the login screen follows, where the player
            // plays offline, and the selector lists the player after its new player tile.
            Press(GameModule.FindModule().transform.Find("Apply"));
            Assert.True(Engine.RunUntil(() => started == "LoginScreen", 600));
            Press(GameModule.FindModule().transform.Find("PlayOffline"));
            Assert.True(Engine.RunUntil(() => started == "PlayerSelector", 600));
            selector = UnityEngine.Object.FindObjectOfType<PlayerSelector>();
            Assert.True(Engine.RunUntil(() => selector.visibleSelectablePlayers?.Count == 3, 60));
            SelectablePlayer tile = selector.visibleSelectablePlayers[1];
            Assert.Equal("Pekka", tile.playerName.text);
            // A click on the player there chooses it.
            tile.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("Pekka", PlayerHandler.CurrentPlayer.playerName);
            Assert.True(Engine.RunUntil(() => started == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 600));
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        private static void Press(Component button)
        {
            button.GetComponent<UnityEngine.UI.Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartInAModuleSceneSetsTheTestPlayerOnlyWhereTheModuleNeedsAPlayer(bool mustHaveCurrentPlayer)
        {
            UseConfigFolderUnderRoot();
            typeof(PlayerHandler).GetField("_currentPlayer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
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
