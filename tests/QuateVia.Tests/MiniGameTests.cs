using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.ingame.laddergame;
using QuateVia.ingame.scorebar;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.sound;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Touch = GraphoGame.input.Touch;

namespace QuateVia.Tests
{
    /// <summary>
    /// The mini-games: a level of the classic game run through the shared trial loop (BaseTrialGame
    /// with its trial and item behaviours, the score bar and the level summary), the other modules
    /// whose scene needs no more than their item factory, run to the default summary, the score bar's
    /// rules, the module-to-scene mapping, and the ladder game's floors, which are built from pieces
    /// that TrialResources takes from the object pool and gives back.
    /// </summary>
    public class MiniGameTests : IDisposable
    {
        private readonly string dataRoot;
        private readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly TrialResources resources;
        private readonly List<string> errors = new List<string>();

        public MiniGameTests()
        {
            Engine.Reset();
            dataRoot = Path.Combine(Path.GetTempPath(), "quatevia-minigames-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = dataRoot;
            // Logical positions are stretched by the main camera's aspect, as in the game's scenes.
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>().orthographic = true;

            resources = new GameObject("TrialResources").AddComponent<TrialResources>();
            GameObject floorPiece = new GameObject("floor");
            floorPiece.AddComponent<GameObjectResolutionChangeListener>();
            resources.floorResources = new FloorResources
            {
                ladderResource = new GameObject("ladder"),
                floorResource = floorPiece,
                wallLeftResource = new GameObject("wallLeft"),
                wallTopLeftResource = new GameObject("wallTopLeft"),
                wallRightResource = new GameObject("wallRight"),
                wallTopRightResource = new GameObject("wallTopRight"),
            };
        }

        public void Dispose()
        {
            Engine.Reset();
            Engine.LogToConsole = true;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            LaunchConfig.Instance = null;
            if (Directory.Exists(dataRoot))
            {
                Directory.Delete(dataRoot, true);
            }
        }

        /// <summary>
        /// A level of the classic game from the level selector to its summary and back: the
        /// module's scene loads, the trials come from the level's items, a right answer fills the
        /// score bar, a wrong one leaves it, and the summary shows the result.
        /// </summary>
        [Fact]
        public void ClassicGameRunsALevelFromItsStartToItsSummary()
        {
            ClassicGame game = StartClassicGameLevel(60);

            Answer(game, true);
            Assert.Equal(TrialResult.CorrectOnFirst, game.trialResult);
            Answer(game, false);
            Assert.Equal(TrialResult.Wrong, game.trialResult);
            // The right answer after a wrong one leaves the trial wrong.
            Answer(game, true);
            Assert.Equal(TrialResult.Wrong, game.trialResult);
            Assert.Equal(1, game.correctTrialsInLevel);
            Answer(game, true);

            LevelSummary summary = WaitForSummary();
            Assert.Equal(2, game.correctTrialsInLevel);
            Assert.Equal(1, game.wrongTrialsInLevel);
            Assert.Equal(2, game.scoreBar.GetScore());
            Assert.Equal("level_passed", Text(summary, "PassedText"));
            Assert.Equal("67%", Text(summary, "Percentage"));
            // Two of three stars: one mistake in a short level.
            Assert.Equal(1, DissolvingStars(summary));
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 600));
            Assert.True(PlayerHandler.CurrentPlayer.playedLevels.IsPassed("Test:Classic"));
            // One coin for each answer right at the first try.
            Assert.Equal(2, PlayerHandler.CurrentPlayer.progress.CoinCount);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        /// <summary>
        /// The coin of a right answer flies from the click to the coin counter, gathering speed,
        /// and adds its reward when it gets there, also from a click far from the counter.
        /// </summary>
        [Fact]
        public void ACoinFromAFarClickReachesTheCounter()
        {
            Camera guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            guiCamera.orthographic = true;
            guiCamera.orthographicSize = 20;
            GameObject collectorObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("CoinCollector"));
            CoinCollector collector = collectorObject.GetComponentInChildren<CoinCollector>();
            collector.guiCam = guiCamera;
            Engine.Step();

            InputDriver.SetMousePosition(new Vector3(Screen.width, Screen.height, 0f));
            collector.CorrectClick();
            Assert.True(Engine.RunUntil(() => collector.resultStats.rewardCoins == 1, 600));
        }

        /// <summary>
        /// A trial holding the item "skipTrial" shows the skip button instead of its items; the
        /// button skips the trial, hides itself, and the level goes on to its next trial.
        /// </summary>
        [Fact]
        public void ASkipTrialIsSkippedFromItsButton()
        {
            // The trials come in a random order; the seed gives one where the skip trial is not the
            // last, so a trial follows it.
            UnityEngine.Random.InitState(1);
            StartHost();
            GameLevel level = new GameLevel("ClassicGame");
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.contentRawData.Add("skipTrial");
            ClassicGame game = (ClassicGame)StartLevel(level, 60);
            GameObject skip;
            // Those before the skip trial are answered.
            while (!Engine.RunUntil(() => game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active, 1200)
                || (skip = GameObject.Find("SkipButton uGUI(Clone)")) == null || !skip.activeSelf)
            {
                Answer(game, true);
            }
            Trial skipped = game.activeTrial;
            // A player clicks the button once it has been shown a moment.
            Engine.RunFor(0.5f);
            skip.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));

            Assert.Equal(TrialResult.Skipped, game.trialResult);
            Assert.False(skip.activeSelf);
            Assert.True(Engine.RunUntil(() => game.activeTrial != skipped && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active, 1200));
        }

        /// <summary>
        /// In a level the pause menu (OpenMenu's, as the Menu key opens it) pauses the game without
        /// the settings button, and its quit button leaves the level for the level selector.
        /// </summary>
        [Fact]
        public void ThePauseMenuOfALevelQuitsToTheLevelSelector()
        {
            ClassicGame game = StartClassicGameLevel(60);
            Assert.True(Engine.RunUntil(() => game.levelStarted, 600));

            new GameObject("Menu").AddComponent<OpenMenu>().PauseMenu();
            Engine.Step();
            Transform buttons = MenuManager.Instance.GetTopmostMenu().transform.Find("Buttons");
            Assert.True(Game.Paused);
            Assert.False(buttons.Find("SettingsButton").gameObject.activeSelf);
            buttons.Find("QuitButton").GetComponent<Button>().onClick.Invoke();

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 600));
            Assert.False(Game.Paused);
            Assert.False(PlayerHandler.CurrentPlayer.playedLevels.IsPassed("Test:Classic"));
            Assert.Empty(errors);
        }

        /// <summary>
        /// Under the level's pass percentage the level ends failed: the summary says so, no star
        /// is earned and the level is not passed.
        /// </summary>
        [Fact]
        public void LevelUnderItsPassPercentageEndsFailed()
        {
            ClassicGame game = StartClassicGameLevel(70);

            Answer(game, true);
            Answer(game, false);
            Answer(game, true);
            Answer(game, true);

            LevelSummary summary = WaitForSummary();
            Assert.Equal("level_failed", Text(summary, "PassedText"));
            Assert.Equal("67%", Text(summary, "Percentage"));
            Assert.Equal(3, DissolvingStars(summary));
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 600));
            Assert.False(PlayerHandler.CurrentPlayer.playedLevels.IsPassed("Test:Classic"));
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        /// <summary>
        /// Under ForceCorrect with a limit of two wrong clicks, the first wrong click leaves the
        /// other items clickable again after the wait, so the trial goes on to its end.
        /// </summary>
        [Fact]
        public void AWrongClickUnderTheForceCorrectLimitLeavesTheItemsClickable()
        {
            StartHost();
            GameLevel level = new GameLevel("ClassicGame");
            level.FullName = "Test:Classic";
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 2);
            ClassicGame game = (ClassicGame)StartLevel(level, 60);

            Answer(game, false);
            Answer(game, true);
            Assert.Equal(TrialResult.Wrong, game.trialResult);
            Answer(game, true);
            Answer(game, true);

            WaitForSummary();
            Assert.Equal(2, game.correctTrialsInLevel);
            Assert.Equal(1, game.wrongTrialsInLevel);
        }

        /// <summary>
        /// The modules whose scene needs no more than the module and its item factory run a level
        /// from its template to the settings' default summary (right and wrong answers counted),
        /// which its canvas switcher puts on the level's canvas; its end button (wired in the
        /// prefab) closes it and the level selector comes back with the level passed.
        /// </summary>
        [Theory]
        [InlineData("PlainClassicGame")]
        [InlineData("LetterSoundTest-Feedback")]
        [InlineData("LetterSoundTest-Grouped")]
        [InlineData("PhonologyTest")]
        public void ModuleRunsALevelToTheDefaultSummary(string template)
        {
            StartHost(false);
            GameLevel level = new GameLevel(template);
            level.FullName = "Test:" + template;
            // A template that leaves the adaptation to the game's ID gets the one the level files name.
            if (level.settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
            {
                level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            }
            BaseTrialGame game = StartLevel(level, 60);

            Answer(game, true);
            Answer(game, true);
            Answer(game, true);

            LevelSummaryCorrectAndWrong summary = null;
            Assert.True(Engine.RunUntil(() => (summary = UnityEngine.Object.FindObjectOfType<LevelSummaryCorrectAndWrong>()) != null && summary.correctSlider.value == 3, 1200));
            Assert.Same(GameObject.Find("Canvas").transform, summary.transform.parent);
            Assert.Equal("3", summary.transform.Find("Correct/Count").GetComponent<TMP_Text>().text);
            GameObject endButton = summary.transform.Find("EndButton").gameObject;
            Assert.True(Engine.RunUntil(() => endButton.activeInHierarchy, 600));
            ExecuteEvents.Execute(endButton, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Assert.False(endButton.activeSelf);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 600));
            Assert.True(PlayerHandler.CurrentPlayer.playedLevels.IsPassed(level.FullName));
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        /// <summary>
        /// The default summary shown while no player is loaded runs to its end button and closes.
        /// </summary>
        [Fact]
        public void TheDefaultSummaryWithNoPlayerReachesItsEndButtonAndCloses()
        {
            StartHost(false);
            PlayerHandler.ExitPlayer();
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
            LevelSummaryCorrectAndWrong summary = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("LevelSummaryCorrectAndWrong"), canvas.transform).GetComponent<LevelSummaryCorrectAndWrong>();
            summary.ShowReward(null, new LevelResultStats { levelPassed = true, answersCorrect = 2 });

            GameObject endButton = summary.transform.Find("EndButton").gameObject;
            Assert.True(Engine.RunUntil(() => endButton.activeInHierarchy, 600));
            summary.ClosePressed();
            Assert.True(Engine.RunUntil(() => summary == null, 600));
        }

        /// <summary>
        /// The resources that the code loads by a fixed name, held in Resources, come through
        /// their callers in a level, the click sound too, with no error logged.
        /// </summary>
        [Fact]
        public void TheResourcesLoadedByNameComeThroughTheirCallers()
        {
            ClassicGame game = StartClassicGameLevel(60);
            Assert.True(Engine.RunUntil(() => game.activeTrial != null, 1200));
            var logged = new List<string>();
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception || message == "Click sound not loaded!") logged.Add(message); };

            SoundEngine.Instance.PlayClickEffect();
            game.ToggleTrialInfo(true);
            Assert.NotEqual("", GameObject.Find("TrialInfo(Clone)").GetComponent<TMP_Text>().text);
            new GameObject("Fireworks").AddComponent<FireworksStarter>().StartFireworks();
            BackgroundSelector.SetDefaultBackgroundColor();
            Assert.True(new ReadingSpeedAjuster { FixedValue = 1f }.GetValue(20, 1) < new ReadingSpeedAjuster { FixedValue = 0f }.GetValue(20, 1));
            Assert.Equal(1, new GameObject("Links").AddComponent<LoadLinkButtons>().transform.childCount);
            Assert.Equal(1, new GameObject("Title").AddComponent<LoadTitleLogo>().transform.childCount);
            FileBrowser.ShowFileBrowser("Data", new DirectoryInfo(dataRoot), FileBrowser.FileListType.FilesAndDirectories, null, null);
            Engine.RunFor(1f);
            // Those whose callers are private, or need a map or a demo trial, load as they load them.
            foreach (string name in new[] { "GUI/GuiHandler", "GameEnd", "SessionTimeout", "Prefabs/ExitButton", "Prefabs/ForwardButton", "NavMeshDisc", "DefaultBackgrounds/BlueGradientBackground", "GenericStickerCard", "CardHolderPanel", "TrialDemoShower", "GUI/LevelInstructionsBubble" })
            {
                Assert.NotNull(Resources.Load<GameObject>(name));
            }
            // A panel outside a uGUI holder gets its own canvas, with the held EventSystem.
            GameObject panel = new GameObject("Panel");
            panel.SetActive(false);
            panel.AddComponent<QuateVia.ui.CanvasSwitcher>().MoveToCorrectCanvas(null);
            Assert.NotNull(EventSystem.current);
            Assert.True(logged.Count == 0, string.Join("\n", logged));
        }

        /// <summary>
        /// The radial score bar after one trial of four: a right answer at the first try always
        /// scores; a wrong trial scores only when every trial counts (ALL), and shows red when
        /// wrong answers count (CORRECT_AND_INCORRECT: a single-choice trial at the wrong click, a
        /// multiple-choice one at its end), not when only right answers do (ONLY_CORRECT).
        /// </summary>
        [Theory]
        [InlineData(ScoreMeterProgressType.ONLY_CORRECT, TrialResult.CorrectOnFirst, false, 1, 0)]
        [InlineData(ScoreMeterProgressType.ALL, TrialResult.Wrong, false, 1, 0)]
        [InlineData(ScoreMeterProgressType.CORRECT_AND_INCORRECT, TrialResult.Wrong, false, 0, 1)]
        [InlineData(ScoreMeterProgressType.CORRECT_AND_INCORRECT, TrialResult.Wrong, true, 0, 1)]
        [InlineData(ScoreMeterProgressType.ONLY_CORRECT, TrialResult.Wrong, false, 0, 0)]
        public void ScoreBarCountsTheTrialByItsProgressType(ScoreMeterProgressType progressType, TrialResult result, bool multipleChoice, int score, int red)
        {
            StartHost();
            GameObject layout = new GameObject("rightlayout");
            ScoreBarSystem bar = BaseScoreBar.Create(ScoreMeterType.RADIAL, 4, progressType, layout);
            Engine.Step();

            if (result == TrialResult.Wrong)
            {
                bar.WrongClick(TrialResult.Undetermined, TrialResult.Wrong, multipleChoice);
            }
            bar.EndTrial(result, multipleChoice, TrialCorrectFeedback.ShowCorrect, TrialWrongFeedback.ForceCorrect, 3);
            Engine.RunFor(1);

            ScoreBarRadial radial = (ScoreBarRadial)bar;
            Assert.Equal(score, bar.GetScore());
            Assert.Equal(score / 4f, radial.filler.fillAmount);
            Assert.Equal(red / 4f, radial.redFiller.fillAmount);
        }

        /// <summary>
        /// Each module loads the scene named after its class, or its own scene when it has one
        /// (PlainClassicGame); Generic is no module to load.
        /// </summary>
        [Fact]
        public void EachModuleLoadsTheSceneOfItsClass()
        {
            foreach (IngameModule module in Enum.GetValues(typeof(IngameModule)))
            {
                if (module == IngameModule.Generic)
                {
                    Assert.Throws<InvalidOperationException>(() => module.GetGameModuleScene());
                    continue;
                }
                string scene = module.GetGameModuleScene().ToString();
                Assert.True(scene == module.GetGameModuleType().Name || scene == module.ToString(), module + " loads " + scene);
            }
        }

        /// <summary>
        /// What the start sets up before a level (settings, the game object, the sound engine, the
        /// saver, a player) and the level selector's scene, from which a level starts. Errors are
        /// counted from here on.
        /// </summary>
        private void StartHost(bool starsSummary = true)
        {
            Directory.CreateDirectory(Path.Combine(dataRoot, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dataRoot, "config"));
            Engine.LogToConsole = false;
            GameSettings.LoadSettings();
            ResourceList.ForceInit();
            GameLevels.CreateInstance();
            // The summary with stars; the game's default summary for these settings is another.
            if (starsSummary)
            {
                GameSettings.rewardSettings.levelSummary = LevelSummaryType.Stars;
            }
            Ekapeli.CreateInstance();
            ModuleTime.CreateInstance();
            GameLogger.CreateInstance();
            GameLogger.instance.SubscribeEvents();
            SoundEngine.CreateInstance();
            PlayerDataSaver.CreateInstance();
            PlayerHandler.CurrentPlayer = new Player(1001);
            SceneName selector = BaseLevelSelector.DefaultLevelSelectorType;
            Game.Instance.ActivateModule(selector);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == selector.ToString(), 100));
            Engine.Step(2);
            Application.logMessageReceived += (message, stack, type) => {
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                {
                    errors.Add(message + stack);
                }
            };
        }

        /// <summary>
        /// Starts a classic game level of three trials (the items a, o and i, each once the
        /// target) that passes at the given percentage of right answers.
        /// </summary>
        private ClassicGame StartClassicGameLevel(int passPercentage)
        {
            StartHost();
            GameLevel level = new GameLevel("ClassicGame");
            level.FullName = "Test:Classic";
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.rewardSettings.rewardType = RewardType.Coins;
            return (ClassicGame)StartLevel(level, passPercentage);
        }

        /// <summary>
        /// Starts the level with the items a, o and i, and their sounds, in the module's held scene.
        /// </summary>
        private static BaseTrialGame StartLevel(GameLevel level, int passPercentage)
        {
            Type moduleType = level.settings.moduleSettings.gameModule.GetGameModuleType();
            level.settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
            level.settings.passSettings.levelPassParameter = passPercentage;
            level.contentRawData.AddRange(new[] { "a", "o", "i" });
            level.settings.trialSettings.soundFolder = "sound/letters";
            Assert.True(GameHandler.Instance.StartLevel(level));

            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType(moduleType) != null, 600));
            return (BaseTrialGame)UnityEngine.Object.FindObjectOfType(moduleType);
        }

        /// <summary>
        /// Waits for the trial's items to be clickable, takes a moment as a player would, and
        /// clicks the target or a distractor as the touch handler does.
        /// </summary>
        private static void Answer(BaseTrialGame game, bool right)
        {
            Assert.True(Engine.RunUntil(() => game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.trialBehaviour.GetTargetAnswerObject() != null, 1200));
            Engine.RunFor(2.5f);
            BaseTrialObject item = game.trialBehaviour.GetTargetAnswerObject(right);
            item.GetComponent<EventDispatcher>().NotifyMouseClicked(new Touch(0, TouchPhase.Began, Vector2.zero, true), Camera.main);
            Engine.Step();
        }

        private static LevelSummary WaitForSummary()
        {
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<LevelSummary>() != null, 1200));
            // The stars not earned start dissolving half a second after the summary shows.
            Engine.RunFor(0.6f);
            return UnityEngine.Object.FindObjectOfType<LevelSummary>();
        }

        private static string Text(LevelSummary summary, string name)
        {
            return summary.transform.Find(name).GetComponent<TMP_Text>().text;
        }

        private static int DissolvingStars(LevelSummary summary)
        {
            int count = 0;
            foreach (Dissolve star in summary.GetComponentsInChildren<Dissolve>(true))
            {
                if (star.dissolving)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The top floor gets the half-height top walls and no ladders; a lower floor gets the
        /// full walls and its ladders. Clear gives every piece back, and the next floor is built
        /// from the same objects.
        /// </summary>
        [Theory]
        [InlineData(true, "wallTopLeft", "wallTopRight", 0)]
        [InlineData(false, "wallLeft", "wallRight", 2)]
        public void FloorIsBuiltFromPooledPiecesAndGivesThemBack(bool lastFloor, string leftWall, string rightWall, int ladders)
        {
            Floor floor = new GameObject("Floor").AddComponent<Floor>();
            floor.trialResources = resources;
            floor.IsLastFloor = lastFloor;
            floor.LadderCount = 2;

            floor.InitFloor();

            GameObject[] walls = WallsOf(floor);
            Assert.StartsWith(leftWall, walls[0].name);
            Assert.StartsWith(rightWall, walls[1].name);
            Assert.Equal(ladders, floor.ladders.Count);
            Assert.Same(floor.transform, walls[0].transform.parent);
            GameObject floorPiece = floor.floor;

            floor.Clear();

            Assert.False(walls[0].activeSelf);
            Assert.False(walls[1].activeSelf);
            Assert.False(floorPiece.activeSelf);
            Assert.Empty(floor.ladders);

            floor.InitFloor();

            Assert.Same(walls[0], WallsOf(floor)[0]);
            Assert.Same(floorPiece, floor.floor);
            Assert.True(walls[0].activeSelf);
        }

        /// <summary>
        /// A wall is a copy of its piece, not the piece; Free of nothing is ignored. (The floor
        /// test above takes every wall type.)
        /// </summary>
        [Fact]
        public void AWallIsACopyOfItsPieceAndFreeOfNothingIsIgnored()
        {
            Transform parent = new GameObject("parent").transform;

            GameObject wall = resources.CreateWall(TrialResources.WallType.WallLeft, parent);
            resources.Free(null);

            Assert.StartsWith("wallLeft", wall.name);
            Assert.NotSame(resources.floorResources.wallLeftResource, wall);
            Assert.True(wall.activeSelf);
        }

        /// <summary>
        /// The floor's two walls, left then right, found among its children by name.
        /// </summary>
        private static GameObject[] WallsOf(Floor floor)
        {
            GameObject left = null;
            GameObject right = null;
            foreach (Transform child in floor.transform)
            {
                if (child.name.StartsWith("wallTopLeft") || child.name.StartsWith("wallLeft"))
                {
                    left = child.gameObject;
                }
                else if (child.name.StartsWith("wallTopRight") || child.name.StartsWith("wallRight"))
                {
                    right = child.gameObject;
                }
            }
            return new[] { left, right };
        }
    }
}
