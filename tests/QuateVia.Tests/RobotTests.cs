// The job of the test robot: switched on (as the cheat buttons, Ctrl+R and the console's
// "testRobot" do, through Ekapeli.ToggleTestRobot), it plays a level of a trial game by itself to
// its summary. The level runs as the game runs it (GameHandler, BaseTrialGame); the robot is the
// prefab QuateVia/Resources/Prefabs/TestRobot.
using System;
using System.IO;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class RobotTests : IDisposable
    {
        private readonly string dataRoot;

        public RobotTests()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
            dataRoot = Path.Combine(Path.GetTempPath(), "quatevia-robot-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = dataRoot;
            Directory.CreateDirectory(Path.Combine(dataRoot, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dataRoot, "config"));
        }

        public void Dispose()
        {
            Ekapeli.EkapeliInstance?.SetTestRobotActive(false);
            Engine.Reset();
            Engine.LogToConsole = true;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            LaunchConfig.Instance = null;
            if (Directory.Exists(dataRoot))
            {
                Directory.Delete(dataRoot, true);
            }
        }

        /// <summary>
        /// What the start sets up before a level, the level selector's scene, and a classic game
        /// level of three trials started from it; the module's scene holds the module object with
        /// its item factory.
        /// </summary>
        private static ClassicGame StartClassicGameLevel()
        {
            GameSettings.LoadSettings();
            ResourceList.ForceInit();
            GameSettings.rewardSettings.levelSummary = LevelSummaryType.Stars;
            Ekapeli.CreateInstance();
            ModuleTime.CreateInstance();
            GameLogger.CreateInstance();
            SoundEngine.CreateInstance();
            PlayerDataSaver.CreateInstance();
            PlayerHandler.CurrentPlayer = new Player(1002);
            SceneName selector = BaseLevelSelector.DefaultLevelSelectorType;
            Game.Instance.ActivateModule(selector);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == selector.ToString(), 100));
            GameLevel level = new GameLevel("ClassicGame");
            level.FullName = "Test:Robot";
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.rewardSettings.rewardType = RewardType.Coins;
            level.contentRawData.AddRange(new[] { "a", "o", "i" });
            Assert.True(GameHandler.Instance.StartLevel(level));
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<ClassicGame>() != null, 600));
            return GameModule.FindModule<ClassicGame>();
        }

        [Fact]
        public void TheTestRobotPlaysALevelToItsEndByItself()
        {
            ClassicGame game = StartClassicGameLevel();
            // The robot is switched on in a running trial: before the first one it has no items to weigh a miss against.
            Assert.True(Engine.RunUntil(() => game.GetComponent<BaseTrialBehaviour>().activeTrialItems != null, 600));

            Assert.True(Ekapeli.EkapeliInstance.ToggleTestRobot());

            TestRobot robot = UnityEngine.Object.FindObjectOfType<TestRobot>();
            Assert.NotNull(robot);
            Assert.True(robot.enabled);
            Assert.True(Engine.RunUntil(() => game.correctTrialsInLevel + game.wrongTrialsInLevel == 3, 6000));
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 6000));
        }
    }
}
