// The jobs of the debug console (DebugConsole, ConsoleCommands: typed text to its answer) and of the
// cheats (CheatScript's buttons, DebugCommands' Ctrl key commands), which work only while cheats are
// on. The console is the prefab QuateVia/Resources/Prefabs/DebugConsole.
using System;
using System.IO;
using QuateVia.debug;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class DebugConsoleTests
    {
        /// <summary>
        /// Resets the engine and points its data folder at a fresh temporary folder, so players and
        /// settings saved by an earlier test are not seen here. An EventSystem is added because UI
        /// input such as the console's input field is driven through one.
        /// </summary>
        private static void StartGame()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
            Engine.DataRoot = Path.Combine(Path.GetTempPath(), "quatevia-console-" + Guid.NewGuid().ToString("N"));
            Engine.ResourcesRoot = FindResources();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // Set after LoadSettings, so every test starts with cheats off whatever the loaded
            // settings hold.
            Ekapeli.CheatsEnabled = false;
        }

        /// <summary>
        /// Walks up from the test binaries' folder, one parent at a time, until a folder that holds
        /// QuateVia/Resources is found, and returns that Resources path.
        /// </summary>
        private static string FindResources()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "QuateVia", "Resources")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "QuateVia", "Resources");
        }

        /// <summary>Opens the console; its input field's end of edit calls Submit (the prefab's event).</summary>
        private static DebugConsole OpenConsole()
        {
            // Three frames let the opened console come up and set DebugConsole.instance before it
            // is read.
            DebugCommands.ShowDebugConsole();
            Engine.Step(3);
            return DebugConsole.instance;
        }

        /// <summary>
        /// Typed text and Return are separate frames: the field takes the text first, and then
        /// Return ends the edit. The three frames after that let the answer reach console.text
        /// before a test reads it.
        /// </summary>
        private static void Type(string line)
        {
            InputDriver.TypeText(line);
            Engine.Step();
            InputDriver.TapKey(KeyCode.Return);
            Engine.Step(3);
        }

        [Fact]
        public void AddCoinsGivesTheCurrentPlayerCoinsAndExitClosesTheConsole()
        {
            StartGame();
            // A fresh temporary player is made current, so addCoins has a player whose progress
            // takes the coins.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            PlayerHandler.CurrentPlayer = player;
            DebugConsole console = OpenConsole();

            Type("addCoins 50");

            // The player starts with no coins, so adding 50 must show exactly 50.
            Assert.Equal(50, player.progress.CoinCount);
            // Each answer is put on a new line at the end of the console text, so only the tail is
            // checked.
            Assert.EndsWith("\nPlayer coint count: 50", console.text.text);
            Type("exit");
            // exit removes the console, and DebugConsole.instance goes back to null.
            Assert.Null(DebugConsole.instance);
        }

        /// <summary>
        /// The three cases are an unknown command, a non-numeric coin count (answered with the
        /// usage text), and deletePlayer outside the player selection scenes.
        /// </summary>
        [Theory]
        [InlineData("jump", "<color=\"red\">Command jump not found</color>")]
        [InlineData("addCoins many", "Usage:\n\taddCoins [COIN_COUNT]\nOptions:\n\tCOIN_COUNT\tThe amount of silver coins.")]
        [InlineData("deletePlayer 12", "Deleting players only available in PlayerSelector/PlayerManager!")]
        public void UnknownCommandsWrongParametersAndTheWrongSceneAreAnswered(string line, string answer)
        {
            StartGame();
            DebugConsole console = OpenConsole();

            Type(line);

            // The answer follows a newline after the echoed command, so each expected text is
            // checked at the very end.
            Assert.EndsWith("\n" + answer, console.text.text);
        }

        /// <summary>A module that counts the module cheats it is given.</summary>
        private class CheatCountingModule : GameModule
        {
            /// <summary>
            /// Counts the ProcessModuleCheat calls that reach this module.
            /// </summary>
            public int cheats;

            public override bool ExitModule()
            {
                return true;
            }

            public override void ProcessModuleCheat()
            {
                cheats++;
            }
        }

        [Fact]
        public void TheCheatButtonsWorkOnlyWhileCheatsAreOnAndTheToggleShowsThem()
        {
            StartGame();
            // The panel is handed to CheatScript as its buttons, and its active state shows
            // whether cheats are on.
            GameObject cheatButtons = new GameObject("CheatButtonsPanel");
            GameObject host = new GameObject("Cheats");
            host.AddComponent<AudioSource>();
            CheatScript cheats = host.AddComponent<CheatScript>();
            cheats.buttons = cheatButtons;
            CheatCountingModule module = new GameObject("Module").AddComponent<CheatCountingModule>();
            // One frame runs CheatScript's start-up; cheats are still off, so the panel is
            // expected to be hidden.
            Engine.Step();
            Assert.False(cheatButtons.activeSelf);

            // With cheats off, the module cheat button must not reach the module.
            cheats.ModuleCheatButton();
            Assert.Equal(0, module.cheats);

            // The first toggle turns the global Ekapeli.CheatsEnabled on and shows the panel. The
            // button press then reaches the module found in the scene once.
            cheats.ToggleCheats();
            cheats.ModuleCheatButton();
            Assert.True(Ekapeli.CheatsEnabled);
            Assert.True(cheatButtons.activeSelf);
            Assert.Equal(1, module.cheats);

            // The second toggle turns cheats off again, so the count stays at 1.
            cheats.ToggleCheats();
            cheats.ModuleCheatButton();
            Assert.False(cheatButtons.activeSelf);
            Assert.Equal(1, module.cheats);
        }

        /// <summary>Ctrl+D opens the console only while cheats are on; a typed command and Return get its answer.</summary>
        [Fact]
        public void TheCtrlKeyCommandsWorkOnlyWhileCheatsAreOnAndATypedCommandIsAnswered()
        {
            StartGame();
            // DebugCommands reads the Ctrl key commands each frame from the persistent game
            // object.
            Game.PersistentObject.AddComponent<DebugCommands>();

            // Control stays held through both D taps. The first tap, with cheats off, must not
            // open the console.
            InputDriver.PressKey(KeyCode.LeftControl);
            InputDriver.TapKey(KeyCode.D);
            Engine.Step(2);
            Assert.Null(DebugConsole.instance);

            Ekapeli.CheatsEnabled = true;
            InputDriver.TapKey(KeyCode.D);
            Engine.Step(3);
            // Control is released only after the console has opened, before anything is typed.
            InputDriver.ReleaseKey(KeyCode.LeftControl);
            Type("FPS");

            // The console echoes the typed line inside a colour tag ending in "> FPS", and puts
            // the answer on the next line.
            Assert.EndsWith("> FPS</color>\nFPS info toggled", DebugConsole.instance.text.text);
            // Submitting empties the input field for the next command.
            Assert.Equal(string.Empty, DebugConsole.instance.inputField.text);
        }
    }
}
