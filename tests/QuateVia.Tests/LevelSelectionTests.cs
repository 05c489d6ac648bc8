/*
 * Runs the game's map and level-selection components directly and checks what they show, save and
 * start. Only some tests load a scene. Small builders make a five-by-five grid of one-unit cells,
 * footstep path prefabs, level texts and scene objects described in JSON. StartWithPlayer resets
 * the engine, points data storage at a fresh folder and loads the settings before it makes the
 * player, an order that later steps rely on. Engine.Step, RunFor and RunUntil advance the engine,
 * so frame-bound work such as grid updates, fades and scene changes happens before each assertion.
 * Several tests save state to disk or to a map save and read it back through a new object to prove
 * the round trip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using QuateVia.levelselector.map;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using System;
using System.IO;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.levelselector.stars;
using QuateVia.map.serialization;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.treasure;
using QuateVia.ZalnenorTools.Localization;
using QuateVia.Protobuf.Player;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace QuateVia.Tests
{
    /// <summary>
    /// The level selection screens and the map, through the game's own components: the map grid,
    /// the objects standing on its cells and the footstep paths between them; the screens that
    /// show the player's levels with their progress and stars and start the chosen one; the
    /// level choosers; the saved state of the adventure map, the islands world and the map screen.
    /// </summary>
    public class LevelSelectionTests : IDisposable
    {
        /// <summary>
        /// Read when each instance of the class is made, which xUnit does once per test, so it
        /// holds the value from before StartWithPlayer redirects the variable.
        /// </summary>
        private readonly string configHomeBefore = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public void Dispose()
        {
            // Putting the value back keeps one test's temporary config folder from becoming the
            // data location of later code in the process; when the variable was unset before,
            // passing null removes it again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHomeBefore);
        }

        /// <summary>
        /// With the default CENTER anchor and no margins, the cell centres run from -2 to 2 on each
        /// axis. The position asserts below rely on that: row 0 is y 2 and column 0 is x -2.
        /// </summary>
        static Grid MakeGrid(Grid.AnchorPoint anchor = Grid.AnchorPoint.CENTER, Grid.MarginValues margins = null)
        {
            if (Camera.main == null)
            {
                // A camera tagged MainCamera is made only when Camera.main finds none, so repeated
                // calls in one run add no further cameras.
                new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            }
            var grid = new GameObject("Grid").AddComponent<Grid>();
            grid.plane = Grid.GridPlane.XY;
            grid.rows = 5;
            grid.columns = 5;
            grid.cellSize = new Vector2(1f, 1f);
            grid.anchor = anchor;
            grid.margins = margins ?? new Grid.MarginValues(0, 0, 0, 0);
            return grid;
        }

        static StepPath MakeStepPathPrefab()
        {
            var prefab = new GameObject("StepPathPrefab");
            prefab.AddComponent<BezierCurve>();
            // The StepPath lays its step sprites along the BezierCurve on the same object, so both
            // components must be on the prefab.
            var path = prefab.AddComponent<StepPath>();
            // 100 x 100 pixels at 100 pixels a unit: one unit a step, with no space between steps
            path.StepSprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.zero, 100f);
            // With no relative space, steps touch end to end, so the number of steps equals the
            // curve's length in units.
            path.relativeStepSpace = 0f;
            path.stepColor = Color.white;
            return path;
        }

        static int VisibleSteps(StepPath path)
        {
            // Hidden steps stay as inactive children, so only renderers whose own object is active
            // are counted; counting every renderer would not follow Progress.
            return path.GetComponentsInChildren<SpriteRenderer>().Count(step => step.gameObject.activeSelf);
        }

        [Fact]
        public void AnObjectOnTheMapStaysOnItsCellAndFollowsTheGrid()
        {
            // Every test calls Engine.Reset before it builds anything, so it does not start on the
            // engine state left by the test before.
            Engine.Reset();
            Grid grid = MakeGrid();
            var pawn = new GameObject("Pawn").AddComponent<GridPositioner>();
            pawn.grid = grid;

            // Row 0 is the top row and column 4 the rightmost, so on the centred grid this cell's
            // centre is at x 2, y 2.
            pawn.SetPosition(new Grid.Coordinate(0, 4));
            Assert.Equal(new Vector3(2f, 2f, 0f), pawn.transform.position);

            // While the positioner is off (the avatar walking), the cell is only remembered.
            pawn.enabled = false;
            // The cell is set and read back through CoordinateReader. While the positioner is
            // disabled, only the stored cell changes and the transform stays at (2, 2, 0).
            CoordinateReader.SetCoordinates(pawn, new Grid.Coordinate(4, 0));
            Assert.Equal(new Vector3(2f, 2f, 0f), pawn.transform.position);
            Assert.Equal(new Grid.Coordinate(4, 0), CoordinateReader.GetCoordinates(pawn));

            pawn.enabled = true;
            // Re-enabling applies the remembered cell at once: row 4, column 0 is the bottom-left
            // centre, (-2, -2, 0).
            Assert.Equal(new Vector3(-2f, -2f, 0f), pawn.transform.position);

            // The grid tells its observers of a change on its next frame.
            grid.anchorOffset = new Vector3(10f, 0f, 0f);
            Engine.Step();
            // After one step the grid has told its positioners of the change, and the ten-unit
            // offset moves the pawn's x from -2 to 8 while y stays -2.
            Assert.Equal(new Vector3(8f, -2f, 0f), pawn.transform.position);
        }

        [Theory]
        [InlineData(Grid.AnchorPoint.LEFT)]
        [InlineData(Grid.AnchorPoint.RIGHT)]
        [InlineData(Grid.AnchorPoint.TOP_CENTER)]
        [InlineData(Grid.AnchorPoint.TOP_LEFT)]
        [InlineData(Grid.AnchorPoint.TOP_RIGHT)]
        [InlineData(Grid.AnchorPoint.BOTTOM_CENTER)]
        [InlineData(Grid.AnchorPoint.BOTTOM_LEFT)]
        [InlineData(Grid.AnchorPoint.BOTTOM_RIGHT)]
        public void TheGridWithItsMarginsSitsOnItsAnchorAndMapsPositionsBackToCells(Grid.AnchorPoint anchor)
        {
            Engine.Reset();
            // The four margins all differ, so each anchor is checked against a grid that is not
            // symmetric; the values go in the order Grid.MarginValues takes them.
            Grid grid = MakeGrid(anchor, new Grid.MarginValues(0.5f, 0.25f, 0.75f, 1f));

            // Once margins are included, the edge that the anchor names lies on the origin to four
            // places: a LEFT anchor puts the left edge at x 0, a TOP anchor puts the top edge at y
            // 0.
            Bounds bounds = grid.GetBoundsWithMargins();
            string name = anchor.ToString();
            // The anchor's name is tested by its parts, so TOP_LEFT checks both the top and the
            // left edge, while LEFT alone checks only x.
            if (name.Contains("LEFT")) Assert.Equal(0f, bounds.min.x, 4);
            if (name.Contains("RIGHT")) Assert.Equal(0f, bounds.max.x, 4);
            if (name.StartsWith("TOP")) Assert.Equal(0f, bounds.max.y, 4);
            if (name.StartsWith("BOTTOM")) Assert.Equal(0f, bounds.min.y, 4);

            // For every anchor, each of the 25 cells must map to a world position that maps back
            // to the same row and column.
            for (int row = 0; row < grid.rows; row++)
            {
                for (int column = 0; column < grid.columns; column++)
                {
                    Vector3 position = grid.GetWorldPositionOnCoordinates(row, column);
                    Assert.Equal(new Grid.Coordinate(row, column), grid.GetCoordinatesOnWorldPosition(position));
                }
            }
            // A point in the margin is outside the cells.
            Vector3 inMargin = grid.GetBoundsWithoutMargins().min - new Vector3(0.1f, 0.1f, 0f);
            // A point just past the lower corner of the cell area lies in the margin, and
            // GetCoordinatesOnWorldPosition answers it with Coordinate.Invalid.
            Assert.Equal(Grid.Coordinate.Invalid, grid.GetCoordinatesOnWorldPosition(inMargin));
        }

        [Fact]
        public void AFootstepPathShowsStepsForItsProgress()
        {
            Engine.Reset();
            Grid grid = MakeGrid();
            var factory = new GameObject("Paths").AddComponent<PathFactory>();
            // The factory builds each path it creates from this prefab, so the sprite size and
            // spacing set above decide the step count.
            factory.pathPrefab = MakeStepPathPrefab();

            // A straight path along row 2 from column 0 to column 4 runs from (-2, 0) to (2, 0) on
            // the centred grid, a curve four units long.
            var path = (StepPath)factory.CreatePath(new List<Grid.Coordinate> { new Grid.Coordinate(2, 0), new Grid.Coordinate(2, 4) }, grid);

            // One step a unit of the curve from the first cell to the last.
            int steps = (int)path.Curve.Length;
            // Four units at one unit per step with no space between them gives four steps. The int
            // cast drops any fraction of a step.
            Assert.Equal(4, steps);
            Assert.Equal(steps, path.StepCount);
            Assert.Equal(steps, VisibleSteps(path));
            // The first step stands on the centre of the first cell, (-2, 0, 0).
            Assert.Equal(grid.GetWorldPositionOnCoordinates(2, 0), path.GetComponentsInChildren<SpriteRenderer>()[0].transform.position);

            // Progress is a share of the whole path: half of four steps shows two, and the other
            // two stay as inactive children.
            path.Progress = 0.5f;
            Assert.Equal(steps / 2, path.StepCount);
            Assert.Equal(steps / 2, VisibleSteps(path));

            // The first and last steps' alpha are kept when steps are shown again.
            path.SetAlpha(0f, 1f);
            // The first step was set to alpha 0 and the last to 1; showing every step again with
            // Progress 1 must leave both ends as they were.
            path.Progress = 1f;
            Assert.Equal(0f, path.FirstStepAlpha);
            Assert.Equal(1f, path.LastStepAlpha);
        }

        /// <summary>
        /// A copied curve keeps its chain of segments: the copy runs through the same points.
        /// </summary>
        [Fact]
        public void ACopiedCurveOfSeveralSegmentsKeepsItsShape()
        {
            Engine.Reset();
            var curve = new GameObject("Path").AddComponent<BezierCurve>();
            // The curve is built directly on a component, with no grid or factory; its four points
            // are given in order.
            curve.Points = new List<Vector3> { Vector3.zero, new Vector3(1f, 2f, 0f), new Vector3(3f, 0f, 0f), new Vector3(4f, 2f, 0f) };

            // Instantiate copies the component together with its object. The copy must return the
            // same points and the same positions near both ends of the curve.
            BezierCurve copy = UnityEngine.Object.Instantiate(curve);
            Assert.Equal(curve.Points, copy.Points);
            Assert.Equal(curve.PointAt(0.1f), copy.PointAt(0.1f));
            Assert.Equal(curve.PointAt(0.9f), copy.PointAt(0.9f));
        }

        [Fact]
        public void PathsFadedOutToBeDestroyedLeaveTheMapsPaths()
        {
            Engine.Reset();
            Grid grid = MakeGrid();
            var factory = new GameObject("Paths").AddComponent<PathFactory>();
            factory.pathPrefab = MakeStepPathPrefab();
            // PathCreator holds the map's footstep paths. Here its list is assigned directly with
            // the two paths the factory makes.
            var creator = new GameObject("PathCreator").AddComponent<PathCreator>();
            // One path runs along the top row and the other along the bottom row, each four steps
            // long, so they share no cell.
            var kept = (StepPath)factory.CreatePath(new List<Grid.Coordinate> { new Grid.Coordinate(0, 0), new Grid.Coordinate(0, 4) }, grid);
            var faded = (StepPath)factory.CreatePath(new List<Grid.Coordinate> { new Grid.Coordinate(4, 0), new Grid.Coordinate(4, 4) }, grid);
            creator.Paths = new List<StepPath> { kept, faded };
            Assert.Equal(2, creator.Count);

            // Only the listed path fades, over one second. The last argument is the
            // destroy-at-the-end case that the test name describes.
            creator.StartCoroutine(creator.FadeOutOnly(new List<StepPath> { faded }, 1f, true));
            // Ten steps are only part of the one-second fade, yet the path has already left the
            // list, and its alpha lies strictly between 0 and 1.
            Engine.Step(10);
            // Fading out to be destroyed, the path is no longer one of the map's paths.
            Assert.Equal(new[] { kept }, creator.Paths.ToArray());
            Assert.True(faded.Alpha < 1f && faded.Alpha > 0f);

            // 1.2 more seconds run past the end of the fade. Unity's overloaded equality makes a
            // destroyed object compare equal to null.
            Engine.RunFor(1.2f);
            Assert.True(faded == null);
            Assert.Equal(1, creator.Count);
            // The path that was not faded keeps its full alpha and is now the only one counted.
            Assert.Equal(1f, kept.Alpha);
        }

        [Fact]
        public void EachScrollSegmentHasAMeshOfItsOwnWidth()
        {
            Engine.Reset();
            // The segment's width is its texture's aspect times the height of 10, so the mesh
            // width shows which texture the type selected.
            ScrollSegment MakeSegment(ScrollSegment.SegmentType type)
            {
                var segmentObject = new GameObject("Segment");
                // The object stays inactive while the component is added and its materials are
                // set. Unity runs Awake only on activation, after both materials are in place.
                segmentObject.SetActive(false);
                var segment = segmentObject.AddComponent<ScrollSegment>();
                // A square left end and a centre twice as wide as high.
                segment.leftEndMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(100, 100) };
                segment.centerMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(200, 100) };
                segmentObject.SetActive(true);
                // The type decides which texture GetTextureAspect reads: 100 by 100 gives 1 for
                // the left end, and 200 by 100 gives 2 for the centre.
                segment.Type = type;
                segment.SetSize(segment.GetTextureAspect(type) * 10f, 10f);
                return segment;
            }

            ScrollSegment leftEnd = MakeSegment(ScrollSegment.SegmentType.LeftEnd);
            ScrollSegment center = MakeSegment(ScrollSegment.SegmentType.Center);

            // The left end's 1 × 10 makes a mesh 10 units wide and the centre's 2 × 10 makes one
            // 20 wide. Each is read from the segment's own shared mesh, to three places.
            Assert.Equal(10f, leftEnd.GetComponent<MeshFilter>().sharedMesh.bounds.size.x, 3);
            Assert.Equal(20f, center.GetComponent<MeshFilter>().sharedMesh.bounds.size.x, 3);
        }

        // The jobs' tests: the level choice, the stars and the adventure map's state, through
        // AdventureMap, AdventureState, the level choosers, GameLevels, PlayerHandler and
        // StarsLevelButton. As at the game's start, the settings (and with them the data storage)
        // come before the player.

        static void StartWithPlayer(GameID gameID = GameID.SPELLO_PELI)
        {
            // The reset comes first, before the data root is chosen and the settings load into it.
            Engine.Reset();
            Engine.LogToConsole = false;
            // Each call gets a fresh folder named with a GUID in its 32-digit "N" form, so no
            // player or map saved by another test is found. XDG_CONFIG_HOME is then pointed at a
            // config folder inside it. CreateDirectory returns that folder after making it, and
            // Dispose restores the earlier value.
            Engine.DataRoot = Path.Combine(Path.GetTempPath(), "quatevia-levelselection-" + Guid.NewGuid().ToString("N"));
            // DataStorage keeps the players' files under the user's application data on Linux
            // (a folder that .NET names only once it exists).
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Engine.DataRoot, "config")).FullName);
            // The game ID given here decides the settings that tests read later, such as
            // GameSettings.levelSelection and its level chooser.
            GameSettings.LoadSettings(gameID);
            // The player is made after the settings, with the given ID as it stands, and every
            // later read of PlayerHandler.CurrentPlayer sees this player.
            PlayerHandler.CurrentPlayer = new Player(-7);
        }

        static GameLevels LoadLevels(params string[] names)
        {
            // Each name gets the BubbleGame template, so LoadLevels("Letters:1") equals
            // LoadLevels(("Letters:1", "BubbleGame")).
            return LoadLevels(names.Select(name => (name, "BubbleGame")).ToArray());
        }

        static GameLevels LoadLevels(params (string name, string template)[] levelsAndTemplates)
        {
            var levels = new GameLevels();
            // Each level becomes one block of the levels text. "Letters:1" with BubbleGame gives
            // "#Letters:1", a template line, an adaptation line and a content line "a", and the
            // blocks are joined by newlines. The part before the colon is the stream name that
            // GetStream and StreamName use below.
            levels.Load(string.Join("\n", levelsAndTemplates.Select(level => "#" + level.name + "\ntemplate: " + level.template + "\nadaptationSettings.adaptation: PseudoRandomAdaptation\ncontent:\na\n")), "test");
            // After SetInstance, GameLevels.Instance returns these levels, and the choosers and
            // selectors that take their levels from it see only the ones loaded here.
            GameLevels.SetInstance(levels);
            return levels;
        }

        /// <summary>
        /// A quest banner closed after a Coins reward adds its points to the player's score, and
        /// one with no reward adds none.
        /// </summary>
        [Fact]
        public void AQuestBannerGivesPointsOnlyForACoinsReward()
        {
            StartWithPlayer();
            // Points are collected only with this setting on, and a PointsCounter must be in the
            // scene for the banner's reward to reach the score.
            GameSettings.adventureMapSettings.collectPoints = true;
            new GameObject("Points").AddComponent<PointsCounter>();
            GameObject banner = new GameObject("Banner", typeof(RectTransform), typeof(CanvasGroup));
            // The banner stays inactive while its components are added, so none of them starts
            // before the rest are in place.
            banner.SetActive(false);
            banner.AddComponent<EmptyBlockingGraphic>();
            QuestCompletionBanner popup = banner.AddComponent<QuestCompletionBanner>();
            // AnimatedBannerPopup's private contents field is set by reflection to the banner
            // object itself, which opening and closing then act on.
            typeof(AnimatedBannerPopup).GetField("contents", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(popup, banner);

            // Opening with no delay and no reward, then closing, adds nothing, so the score read
            // with a default of 0 stays 0.
            popup.OpenInternal(0f, QuestAsset.QuestRewardType.None);
            popup.Close();
            Assert.Equal(0, PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.score, 0));
            // A Coins reward raises the score from 0 to 5000 when the banner closes.
            popup.OpenInternal(0f, QuestAsset.QuestRewardType.Coins);
            popup.Close();
            Assert.Equal(5000, PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.score, 0));
        }

        [Fact]
        public void TheLevelChooserPicksTheFirstLevelThePlayerHasNotPassedAndMayPlay()
        {
            StartWithPlayer();
            LoadLevels("Letters:1", "Letters:2", "Letters:3");
            // The chooser comes from the settings that StartWithPlayer loaded, not from a new
            // object.
            LevelChooser chooser = GameSettings.levelSelection.levelChooser;
            var modules = new DefaultGenericModuleChooser();

            // Asking for one level returns a list of one: the first of the three in load order.
            Assert.Equal("Letters:1", chooser.FindNextPlayLevels(1, modules).Single().FullName);

            // AddTimes takes the level name, the times played and the times passed. One pass of
            // Letters:1 moves the choice on to Letters:2.
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Letters:1", 1, 1);
            Assert.Equal("Letters:2", chooser.FindNextPlayLevels(1, modules).Single().FullName);

            // Levels whose names start with a disallowed entry are skipped.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.disallowedLevels, new List<string> { "letters:2" });
            // The disallowed entry is in lower case while the level name is not, yet Letters:2 is
            // skipped, so the match ignores case.
            Assert.Equal("Letters:3", chooser.FindNextPlayLevels(1, modules).Single().FullName);

            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Letters:3", 1, 1);
            // Once every level is passed or disallowed, the chooser returns null rather than an
            // empty list.
            Assert.Null(chooser.FindNextPlayLevels(1, modules));
        }

        /// <summary>
        /// The least Game there can be, with its error log: it remembers the module it was asked
        /// to start.
        /// </summary>
        private class ModuleRecordingGame : Game
        {
            /// <summary>
            /// Stays none until ActivateModule is called; tests compare it with the module named by
            /// the template of the started level.
            /// </summary>
            public SceneName activated = SceneName.none;

            private void Awake()
            {
                // Setting the base class's instance makes Game.Instance return this object.
                _instance = this;
                // The Game's errorLogger field gets an ErrorLog on the same object.
                errorLogger = gameObject.AddComponent<ErrorLog>();
            }

            public override void ActivateModule(SceneName moduleType)
            {
                // The module is only recorded and no scene loads, so starting a level through this
                // Game ends here.
                activated = moduleType;
            }
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            // The new object goes under the parent with worldPositionStays false, so its local
            // transform stays as made; the added component is returned.
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        [Fact]
        public void TheListSelectorShowsTheStreamsLevelsWithTheirProgressAndStartsTheChosenLevel()
        {
            StartWithPlayer();
            ResourceList.ForceInit();
            LoadLevels("Letters:1", "Letters:2", "Words:1");
            // GameHandler's instance holds the current level, which a level click sets and the
            // asserts read.
            GameHandler.CreateInstance();
            var game = new GameObject("Game").AddComponent<ModuleRecordingGame>();
            // Letters:1 is played twice and passed once, which shows as "2" tries and the passed
            // colour.
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Letters:1", 2, 1);

            // The buttons as the screen's prefabs hold them: a stream button with its label, a
            // level button with its name, icon and times played.
            var streamPrefab = new GameObject("StreamButton");
            // The level prefab's children are added in a fixed order, Name at 0, LevelIcon at 1
            // and TimesPlayed at 2, and the asserts below use those indexes.
            streamPrefab.AddComponent<Image>();
            streamPrefab.AddComponent<Button>();
            Child<TextMeshProUGUI>(streamPrefab, "Text");
            var levelPrefab = new GameObject("LevelButton");
            levelPrefab.AddComponent<Image>();
            levelPrefab.AddComponent<Button>();
            levelPrefab.AddComponent<LongPressEventTrigger>();
            Child<TextMeshProUGUI>(levelPrefab, "Name");
            Child<Image>(levelPrefab, "LevelIcon");
            Child<TextMeshProUGUI>(levelPrefab, "TimesPlayed");

            var selector = new GameObject("ListLevelSelector").AddComponent<ListLevelSelector>();
            selector.streamSelectionButtonPrefab = streamPrefab;
            selector.levelSelectionButtonPrefab = levelPrefab;
            selector.streamButtonsPanel = Child<RectTransform>(selector.gameObject, "Streams");
            selector.levelButtonsPanel = Child<RectTransform>(selector.gameObject, "Levels");
            // One step lets the selector start and fill both panels from the loaded levels.
            Engine.Step();

            Transform streams = selector.streamButtonsPanel, levels = selector.levelButtonsPanel;
            // There is one stream button per stream, in load order, each labelled by its first
            // text.
            Assert.Equal(new[] { "Letters", "Words" }, Enumerable.Range(0, streams.childCount).Select(i => streams.GetChild(i).GetComponentInChildren<TMP_Text>().text));
            // Letters has two levels, so the level panel holds two buttons while the first stream
            // is shown.
            Assert.Equal(2, levels.childCount);
            // The level played twice and passed once shows its tries and the passed colour.
            Assert.Equal("1", levels.GetChild(0).GetComponentInChildren<TMP_Text>().text);
            // The first text under a level button is its Name, the part after the colon. Child 2
            // is TimesPlayed, shown for the level played twice.
            Assert.Equal("2", levels.GetChild(0).GetChild(2).GetComponent<TMP_Text>().text);
            Assert.True(levels.GetChild(0).GetChild(2).gameObject.activeSelf);
            Assert.Equal(Color.green, levels.GetChild(0).GetComponent<Image>().color);
            // The unplayed level hides its times and stays white.
            Assert.False(levels.GetChild(1).GetChild(2).gameObject.activeSelf);
            Assert.Equal(Color.white, levels.GetChild(1).GetComponent<Image>().color);

            // Another stream reuses the level buttons and hides those left over.
            streams.GetChild(1).GetComponent<Button>().onClick.Invoke();
            // Words has one level: the first button now shows its name "1" and the second button
            // is hidden, not destroyed, so the panel keeps two children.
            Assert.Equal("1", levels.GetChild(0).GetComponentInChildren<TMP_Text>().text);
            Assert.False(levels.GetChild(1).gameObject.activeSelf);

            streams.GetChild(0).GetComponent<Button>().onClick.Invoke();
            // Back on Letters, the second button starts Letters:2. Its BubbleGame template is the
            // module activated, and the selector disables itself.
            levels.GetChild(1).GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Letters:2", GameHandler.Instance.CurrentLevel.FullName);
            Assert.Equal(SceneName.BubbleGame, game.activated);
            Assert.False(selector.enabled);
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 2)]
        public void TheAdventureMapsChooserOffersWordLevelsOnceTheLettersAreKnown(bool lettersKnown, int wordLevels)
        {
            StartWithPlayer(GameID.SpelEtt);
            // Each level of its own module: the chooser's module chooser offers a module once.
            LoadLevels(("letters:a", "BubbleGame"), ("letters:b", "HurdlingGame"), ("letters:c", "MemoryGame"), ("words:x", "TempleGame"), ("words:y", "SoundAssembly"));
            // Each letter from the letter screen settings gets knowledge 4, keyed in lower case.
            if (lettersKnown)
            {
                foreach (string letter in GameSettings.generalSettings.letterScreenLetters)
                {
                    PlayerKnowledge.IncreaseItemKnowledge(letter.ToLowerInvariant(), 4f);
                }
            }
            LevelChooser chooser = GameSettings.levelSelection.levelChooser;
            var modules = new DefaultGenericModuleChooser();

            // Of three levels asked for, all are distinct. With no letter known all three are
            // letter levels; with every letter known, two are word levels.
            List<GameLevel> chosen = chooser.FindNextPlayLevels(3, modules);
            Assert.Equal(3, chosen.Select(level => level.FullName).Distinct().Count());
            Assert.Equal(wordLevels, chosen.Count(level => level.StreamName == "words"));

            // Only the levels listed are chosen from; one letter level always comes.
            chosen = chooser.FindNextPlayLevels(3, modules, new[] { "letters:b", "words:y" });
            // With the allow list given, only letters:b and words:y can be chosen, and the word
            // level is among them only when the letters are known.
            Assert.Equal(lettersKnown ? new[] { "letters:b", "words:y" } : new[] { "letters:b" }, chosen.Select(level => level.FullName).OrderBy(name => name));
        }

        [Fact]
        public void TheStartEditionsChooserChoosesFromAListOfWordLevelsOnly()
        {
            StartWithPlayer(GameID.SPELLO_EKAPELI);
            LoadLevels("Practice:1", "Words:1", "Words:2", "Fluency:1", "DurationPractice:1");
            // The reading level is set to Words for this game's chooser before it runs.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.readingLevelSetting, ReadingLevelSetting.Words);
            LevelChooser chooser = GameSettings.levelSelection.levelChooser;

            // Three are asked for, but only the two listed word levels come back. The practice,
            // fluency and duration levels are left out.
            List<GameLevel> chosen = chooser.FindNextPlayLevels(3, new DefaultGenericModuleChooser(), new[] { "Words:1", "Words:2" });
            Assert.Equal(new[] { "Words:1", "Words:2" }, chosen.Select(level => level.FullName).OrderBy(name => name));
        }

        [Theory]
        [InlineData(false, 0, 0, 0)]
        [InlineData(true, 0, 0, 1)]
        [InlineData(true, 10, 0, 3)]
        [InlineData(true, 17, 3, 2)]
        [InlineData(true, 16, 4, 1)]
        [InlineData(true, 2, 1, 2)]
        public void ALevelButtonLightsTheStarsThePlayerEarned(bool passed, int correct, int wrong, int stars)
        {
            StartWithPlayer();
            GameLevel level = LoadLevels("Letters:1").GetLevel("Letters:1");
            // The correct and wrong counts are passed as the stored result of a play.
            var result = new ProtoPlayedLevelResult((short)correct, (short)wrong);
            // A play with no answers passes a null result. The rows give: not passed 0 stars,
            // passed with no answers 1, 10 right 3, 17 right and 3 wrong 2, 16 and 4 1, 2 and 1 2,
            // as GetLevelStars reckons them.
            LevelStars earned = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level, passed, correct + wrong > 0 ? result : null);

            var button = new GameObject("LevelButton").AddComponent<StarsLevelButton>();
            // Three star images, each with a Glow child at index 0, which the last assert reads on
            // the first star.
            button.stars = new Image[3];
            for (int i = 0; i < 3; i++)
            {
                button.stars[i] = new GameObject("Star" + i).AddComponent<Image>();
                button.stars[i].transform.SetParent(button.transform, false);
                new GameObject("Glow").transform.SetParent(button.stars[i].transform, false);
            }
            button.gameObject.AddComponent<PulseAnimationSynched>();
            button.ShowStars(earned);

            Assert.Equal(3, earned.maxStars);
            Assert.Equal(stars, earned.stars);
            // Each earned star is coloured starBrightColor and the others are not, so the count of
            // bright stars equals the stars earned.
            Assert.Equal(stars, button.stars.Count(star => star.color == button.starBrightColor));
            // All three stars glow, and pulse, only when every star is earned.
            Assert.Equal(stars == 3, button.stars[0].transform.GetChild(0).gameObject.activeSelf);
        }

        /// <summary>
        /// A saveable object of a map scene, with the ID that the scene holds for it.
        /// </summary>
        static SaveableMapObject SceneObject(string name, int mapObjectID)
        {
            // Builds an object as the scene holds it, with a given ID rather than a fresh one. For
            // example, ("Rock", 7) gives a SaveableMapObject whose mapObjectID field is 7, built
            // by PrefabLoader and then instantiated.
            string description = "{ \"name\": \"" + name + "\", \"components\": [ { \"type\": \"QuateVia.adventuremap.serialization.SaveableMapObject\", \"fields\": { \"mapObjectID\": " + mapObjectID + " } } ] }";
            using (JsonDocument doc = JsonDocument.Parse(description))
            {
                // The build and the Instantiate both finish inside the using, before the JSON
                // document is disposed.
                return UnityEngine.Object.Instantiate(PrefabLoader.Build(doc.RootElement, name)).GetComponent<SaveableMapObject>();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheDeskShowsTheNextLevelAndStartsItOrADiplomaWhenAllArePassed(bool allPassed)
        {
            StartWithPlayer();
            LoadLevels("Letters:1", "Letters:2");
            // Letters:1 is passed; in the allPassed case Letters:2 is passed too, leaving no next
            // level to show.
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Letters:1", 1, 1);
            if (allPassed)
            {
                PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Letters:2", 1, 1);
            }
            GameHandler.CreateInstance();
            var game = new GameObject("Game").AddComponent<ModuleRecordingGame>();

            var desk = new GameObject("DeskLevelSelector").AddComponent<DeskLevelSelector>();
            desk.levelButton = new GameObject("LevelButton");
            Image levelImage = desk.levelButton.AddComponent<Image>();
            desk.levelButton.AddComponent<Button>();
            desk.headerText = Child<TextMeshProUGUI>(desk.gameObject, "Header");
            // A ComponentTranslator goes on the header, as on the screen's header text.
            desk.headerText.gameObject.AddComponent<ComponentTranslator>();
            desk.playerNameText = Child<TextMeshProUGUI>(desk.gameObject, "PlayerName");
            desk.contentText = Child<TextMeshProUGUI>(desk.gameObject, "Content");
            // The name and content texts start hidden, and the desk shows the player's name only
            // with the diploma.
            desk.playerNameText.gameObject.SetActive(false);
            desk.contentText.gameObject.SetActive(false);
            desk.diploma = Sprite.Create(new Texture2D(10, 10), new Rect(0, 0, 10, 10), Vector2.zero);
            desk.stickerBook = new GameObject("StickerBook");
            // One step lets the desk decide between the next level and the diploma.
            Engine.Step();

            if (allPassed)
            {
                // With nothing left to play, the button shows the diploma sprite by reference, the
                // player's name appears and the button has no transition.
                Assert.Same(desk.diploma, levelImage.sprite);
                Assert.True(desk.playerNameText.gameObject.activeSelf);
                Assert.Equal(Selectable.Transition.None, desk.levelButton.GetComponent<Button>().transition);
            }
            else
            {
                // The next level's visible name, its short name by default.
                Assert.Equal("2", desk.headerText.text);
                // With a level still to play, the player's name stays hidden.
                Assert.False(desk.playerNameText.gameObject.activeSelf);
                // The level button's click, as the desk's robot player gives it.
                desk.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();
                // The click starts Letters:2 through GameHandler, and its template's module,
                // BubbleGame, is activated.
                Assert.Equal("Letters:2", GameHandler.Instance.CurrentLevel.FullName);
                Assert.Equal(SceneName.BubbleGame, game.activated);
            }
        }

        [Theory]
        [InlineData(true, 0, 0f, false, null)]
        [InlineData(false, 1, 0.5f, false, "<color=#A8A8A8>3</color> / 6")]
        [InlineData(false, 2, 1f, true, "6 / 6")]
        public void AStreamButtonShowsTheStreamsProgressAndStars(bool locked, int levelsPassed, float progress, bool passed, string starCount)
        {
            StartWithPlayer();
            GameLevelStream stream = LoadLevels("Letters:1", "Letters:2").GetStream("Letters");
            for (int i = 0; i < levelsPassed; i++)
            {
                PlayerHandler.CurrentPlayer.playedLevels.AddTimes(stream.streamLevels[i].FullName, 1, 1);
                // Each passed level is also played with 10 right and none wrong, which earns all
                // three of its stars.
                PlayerHandler.CurrentPlayer.playedLevels.LevelPlayed(stream.streamLevels[i].FullName, 10, 0, 1L);
            }

            var button = new GameObject("StreamButton").AddComponent<StarsStreamButton>();
            button.streamName = Child<TextMeshProUGUI>(button.gameObject, "Name");
            button.streamDescription = Child<TextMeshProUGUI>(button.gameObject, "Description");
            button.starCount = Child<TextMeshProUGUI>(button.gameObject, "StarCount");
            button.progressBar = Child<Slider>(button.gameObject, "Progress");
            button.button = button.gameObject.AddComponent<Button>();
            button.star = Child<Image>(button.gameObject, "Star");
            button.streamStatsButton = Child<StreamStatsButton>(button.gameObject, "Stats");
            button.starsPanel = new GameObject("Stars");
            button.lockImage = new GameObject("Lock");
            button.perfectGlow = new GameObject("PerfectGlow");
            button.passedMark = new GameObject("Passed");
            button.starGlow = new GameObject("StarGlow");
            var pulse = new GameObject("Pulse").AddComponent<PulseAnimationSynched>();

            bool streamPassed;
            // SetStream fills the button and reports through streamPassed whether every level of
            // the stream is passed.
            button.SetStream(stream, locked, pulse, out streamPassed);

            Assert.Equal(passed, streamPassed);
            // The lock shows, and the button is not interactable, exactly when the stream is
            // locked.
            Assert.Equal(locked, button.lockImage.activeSelf);
            Assert.Equal(!locked, button.button.interactable);
            Assert.Equal(passed, button.passedMark.activeSelf);
            Assert.Equal(passed, button.perfectGlow.activeSelf);
            if (!locked)
            {
                // Progress is passed levels over all levels, 1 of 2 giving 0.5. Stars are counted
                // out of 3 per level, 6 in all: one level passed shows 3 of 6 with the earned
                // count in grey markup, and both passed show "6 / 6".
                Assert.Equal(progress, button.progressBar.value);
                Assert.Equal(starCount, button.starCount.text);
                Assert.Same(stream, button.streamStatsButton.stream);
            }
        }

        [Theory]
        [InlineData(10, 0, RewardType.None)]
        [InlineData(2, 1, RewardType.Coins)]
        public void TheStarsSelectorStartsALevelWithEveryStarWithoutItsReward(int correct, int wrong, RewardType reward)
        {
            StartWithPlayer();
            GameLevel level = LoadLevels("Letters:1").GetLevel("Letters:1");
            // The level is given a Coins reward before it starts, so the selector's change to it
            // can be seen.
            level.settings.rewardSettings.rewardType = RewardType.Coins;
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Letters:1", 1, 1);
            // With 10 right and none wrong the level already has every star. With 2 right and 1
            // wrong it has two of three.
            PlayerHandler.CurrentPlayer.playedLevels.LevelPlayed("Letters:1", (short)correct, (short)wrong, 1L);
            GameHandler.CreateInstance();
            var game = new GameObject("Game").AddComponent<ModuleRecordingGame>();

            var selector = new GameObject("StarsLevelSelector").AddComponent<StarsLevelSelector>();
            // StartLevel clears the Coins reward to None for a level with every star and leaves it
            // as Coins otherwise, then starts the level in its module.
            selector.StartLevel(level);

            Assert.Equal(reward, level.settings.rewardSettings.rewardType);
            Assert.Same(level, GameHandler.Instance.CurrentLevel);
            Assert.Equal(SceneName.BubbleGame, game.activated);
        }

        [Fact]
        public void TheAdventureMapSavesItsObjectsAndLoadsThemBack()
        {
            StartWithPlayer();
            var map = new GameObject("Map").AddComponent<AdventureMap>();
            // The save name identifies which saved map state SaveContent writes and LoadContent
            // reads.
            map.SaveName = "Forest_1";
            var rock = new GameObject("Rock").AddComponent<SaveableMapObject>();
            var bush = new GameObject("Bush").AddComponent<SaveableMapObject>();
            // A new SaveableMapObject gets its own non-zero ID as soon as it is made.
            Assert.NotEqual(0, rock.mapObjectID);
            int rockID = rock.mapObjectID, bushID = bush.mapObjectID;
            rock.transform.position = new Vector3(1f, 2f, 3f);
            // The bush is removed from the map's record as well as destroyed, so the save keeps it
            // as deleted.
            map.DeleteMapObject(bushID);
            UnityEngine.Object.Destroy(bush.gameObject);
            map.SaveContent();

            // Back on the map: the scene makes the map and its objects again, and they stand where
            // the scene put them until the saved state is loaded.
            SceneManager.LoadScene("Forest");
            // One step completes the scene change, and the map and its objects are then made
            // again, as the scene would make them.
            Engine.Step();
            map = new GameObject("Map").AddComponent<AdventureMap>();
            map.SaveName = "Forest_1";
            // The objects are rebuilt with the IDs they were saved under, and the rock stands at
            // the origin until the saved state is applied.
            rock = SceneObject("Rock", rockID);
            bush = SceneObject("Bush", bushID);
            Assert.Equal(Vector3.zero, rock.transform.position);
            // LoadContent returns true when a save exists under the name. After one more step the
            // rock is back at (1, 2, 3) and the deleted bush has been destroyed.
            Assert.True(map.LoadContent());
            Engine.Step();
            Assert.Equal(new Vector3(1f, 2f, 3f), rock.transform.position);
            Assert.True(bush == null);

            map.SaveName = "Forest_2";
            // No save exists under Forest_2, so LoadContent returns false.
            Assert.False(map.LoadContent());
        }

        [Fact]
        public void AStationaryObjectUnderAnotherKeepsItsPlaceWhenTheMapIsLoaded()
        {
            StartWithPlayer();
            var map = new GameObject("Map").AddComponent<AdventureMap>();
            map.SaveName = "Forest_1";
            SaveableMapObject house = SceneObject("House", 501);
            house.transform.position = new Vector3(5f, 0f, 0f);
            // The sign is a stationary child one unit above the house at x 5, so it stands at (5,
            // 1, 0) in the world.
            StationaryChild("Sign", 502, house);
            map.SaveContent();

            // The scene puts the sign back on the house; a stationary object keeps no transform
            // in the save, so it stays where the scene put it.
            SceneManager.LoadScene("Forest");
            Engine.Step();
            map = new GameObject("Map").AddComponent<AdventureMap>();
            map.SaveName = "Forest_1";
            house = SceneObject("House", 501);
            // The sign is made again under the house just as the scene made it, with the same ID,
            // before the state loads.
            SaveableMapObject sign = StationaryChild("Sign", 502, house);
            Assert.True(map.LoadContent());
            Engine.Step();
            // After loading, the sign still sits at local (0, 1, 0), world (5, 1, 0), with no
            // rotation, because the save applied no transform to it.
            Assert.Equal(new Vector3(5f, 1f, 0f), sign.transform.position);
            Assert.Equal(new Vector3(0f, 1f, 0f), sign.transform.localPosition);
            Assert.True(sign.transform.localRotation == Quaternion.identity);
        }

        /// <summary>
        /// A stationary saveable object of the scene, one unit above its parent.
        /// </summary>
        static SaveableMapObject StationaryChild(string name, int mapObjectID, SaveableMapObject parent)
        {
            // Same JSON form as SceneObject with isStationary set as well; the object is
            // reparented with worldPositionStays false and moved to local (0, 1, 0).
            string description = "{ \"name\": \"" + name + "\", \"components\": [ { \"type\": \"QuateVia.adventuremap.serialization.SaveableMapObject\", \"fields\": { \"mapObjectID\": " + mapObjectID + ", \"isStationary\": true } } ] }";
            using (JsonDocument doc = JsonDocument.Parse(description))
            {
                SaveableMapObject child = UnityEngine.Object.Instantiate(PrefabLoader.Build(doc.RootElement, name)).GetComponent<SaveableMapObject>();
                child.transform.SetParent(parent.transform, false);
                child.transform.localPosition = new Vector3(0f, 1f, 0f);
                return child;
            }
        }

        /// <summary>
        /// An object of an islands scene with the ID that the scene holds for it: a saveable map
        /// object that moves by its saved timer.
        /// </summary>
        static IslandsSaveableMapObject IslandObject(string name, int sceneObjectID)
        {
            // The first component carries the scene's ID as sceneObjectID; IslandObject("Rock", 5)
            // gives ID 5. The second, TestMove, moves the object by the timer whose saved value
            // the next test checks.
            string description = "{ \"name\": \"" + name + "\", \"components\": [ { \"type\": \"QuateVia.map.serialization.IslandsSaveableMapObject\", \"fields\": { \"sceneObjectID\": " + sceneObjectID + " } }, { \"type\": \"QuateVia.map.serialization.testing.TestMove\" } ] }";
            using (JsonDocument doc = JsonDocument.Parse(description))
            {
                return UnityEngine.Object.Instantiate(PrefabLoader.Build(doc.RootElement, name)).GetComponent<IslandsSaveableMapObject>();
            }
        }

        [Fact]
        public void TheIslandsWorldSavesItsObjectsAndRebuildsTheSpawnedOnes()
        {
            StartWithPlayer();
            string resourcesBefore = Engine.ResourcesRoot;
            // ResourcesRoot points into this test's data folder and is restored in the finally
            // block, so later tests load resources from the usual place whether this one passes or
            // fails.
            Engine.ResourcesRoot = Path.Combine(Engine.DataRoot, "Resources");
            try
            {
                Directory.CreateDirectory(Path.Combine(Engine.ResourcesRoot, "Islands"));
                // A boat prefab holding only an IslandsDynamicMapObject, written where the path
                // "Islands/Boat" resolves under the new root.
                File.WriteAllText(Path.Combine(Engine.ResourcesRoot, "Islands", "Boat.prefab.json"),
                    "{ \"components\": [ { \"type\": \"QuateVia.map.serialization.IslandsDynamicMapObject\" } ] }");
                var world = new GameObject("World").AddComponent<GameWorld>();
                // The world loads Island1 before anything has been saved, so it starts with no
                // saved state.
                world.LoadContent("Island1");
                IslandsSaveableMapObject rock = IslandObject("Rock", 5);
                GameObject boat = IslandsDynamicMapObject.Instantiate("Islands/Boat");
                // The spawned boat gets a fresh non-zero ID and keeps the prefab path it came
                // from; the load needs both to make it again.
                int boatID = boat.GetComponent<IslandsDynamicMapObject>().sceneObjectID;
                Assert.NotEqual(0, boatID);
                boat.transform.position = new Vector3(4f, 0f, 2f);
                // Thirty steps move the rock by its timer before the save, so its saved position
                // is not where the scene puts it.
                Engine.Step(30);
                Vector3 rockAtSave = rock.transform.position;
                world.SaveContent();

                // Back on the island: the scene makes the world and its own objects again; the
                // saved state moves them and makes again what was spawned.
                SceneManager.LoadScene("Island1");
                // One step completes the scene change, and the world and the rock are then made
                // again.
                Engine.Step();
                world = new GameObject("World").AddComponent<GameWorld>();
                // The rock is made before LoadContent, so the load finds it by ID 5 and applies
                // its saved state.
                rock = IslandObject("Rock", 5);
                world.LoadContent("Island1");
                Assert.Equal(rockAtSave, rock.transform.position);
                IslandsDynamicMapObject[] boats = UnityEngine.Object.FindObjectsOfType<IslandsDynamicMapObject>();
                // The boat is not part of the scene. The load makes it again once, with the same
                // ID, prefab path and position, and registers it so FindObjectByID returns it.
                Assert.Single(boats);
                Assert.Equal(boatID, boats[0].sceneObjectID);
                Assert.Equal("Islands/Boat", boats[0].prefabPath);
                Assert.Equal(new Vector3(4f, 0f, 2f), boats[0].transform.position);
                Assert.Same(boats[0], GameWorld.FindObjectByID(boatID));

                // The rock's script goes on from its saved timer.
                Engine.Step();
                // The timer resumes from its 30 saved frames, and one more step makes 31, so x is
                // the sine of 31 frame times to four places.
                Assert.Equal(Mathf.Sin(31 * Engine.FrameDeltaTime), rock.transform.position.x, 4);
            }
            finally
            {
                Engine.ResourcesRoot = resourcesBefore;
            }
        }

        /// <summary>
        /// The map screen's level creator with the prefabs of a level batch: level pawns made by
        /// a level pawn factory, no decorations.
        /// </summary>
        static MapLevelCreator MakeLevelCreator(Grid grid)
        {
            var pawnPrefab = new GameObject("LevelPawn");
            pawnPrefab.AddComponent<SpriteRenderer>();
            pawnPrefab.AddComponent<GridPositioner>();
            var factory = new GameObject("LevelPawnFactory").AddComponent<MapLevelPawnFactory>();
            // The MapLevelPawn is added to the prefab object that already has a renderer and a
            // GridPositioner, and the factory keeps it as the pawn to copy.
            factory.pawnPrefab = pawnPrefab.AddComponent<MapLevelPawn>();
            var batchPrefab = new GameObject("LevelBatch").AddComponent<MapLevelBatch>();
            batchPrefab.levelPawnContainerPrefab = new GameObject("LevelPawns").AddComponent<MapPawnContainer>();
            batchPrefab.levelPawnContainerPrefab.factories = new MapPawnFactory[] { factory };
            batchPrefab.decoratorPawnContainerPrefab = new GameObject("Decorators").AddComponent<MapPawnContainer>();
            // The decorator container has no factories, so a batch makes no decorations; the misc
            // container reuses the same prefab.
            batchPrefab.decoratorPawnContainerPrefab.factories = new MapPawnFactory[0];
            batchPrefab.miscPawnContainerPrefab = batchPrefab.decoratorPawnContainerPrefab;
            batchPrefab.pathCreatorPrefab = new GameObject("Paths").AddComponent<PathCreator>();
            // The creator places its batches on the given grid, which the pawn-position assert
            // below compares against.
            var creator = new GameObject("LevelCreator").AddComponent<MapLevelCreator>();
            creator.grid = grid;
            creator.mapLevelBatchPrefab = batchPrefab;
            return creator;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheMapScreenRebuildsItsLevelBatchesFromTheirProgress(bool finished)
        {
            StartWithPlayer();
            ResourceList.ForceInit();
            LoadLevels("Letters:1", "Letters:2");
            Grid grid = MakeGrid();
            MapLevelCreator creator = MakeLevelCreator(grid);
            // A saved batch at index 4 covering columns 0 to 4, with the second pawn selected.
            // Letters:2 is saved with the BubbleGame module and Letters:1 with none.
            var saved = new MapLevelProgress
            {
                index = 4,
                areaFirstColumn = 0,
                areaLastColumn = 4,
                selectedLevelPawnIndex = 1,
                isSelectedLevelFinished = finished,
                levelPawns = new[] { new MapLevelProgress.Pawn("Letters:1", 1, 1), new MapLevelProgress.Pawn("Letters:2", 1, 3) { module = IngameModule.BubbleGame } },
                decoratorPawns = new MapLevelProgress.Pawn[0]
            };

            // Each saved progress entry is rebuilt as one batch with its pawns on the grid.
            creator.LoadLevels(new List<MapLevelProgress> { saved });

            MapLevelBatch batch = Assert.Single(creator.levelBatches);
            List<MapPawn> pawns = batch.levels.Pawns;
            if (finished)
            {
                // A finished batch keeps only the level that was played, hidden.
                MapPawn played = Assert.Single(pawns);
                // The one pawn left is the selected Letters:2, and its object is inactive.
                Assert.Equal("Letters:2", ((MapLevelPawn)played).gameLevel.FullName);
                Assert.False(played.gameObject.activeSelf);
                return;
            }
            Assert.Equal(new[] { "Letters:1", "Letters:2" }, pawns.Select(pawn => ((MapLevelPawn)pawn).gameLevel.FullName));
            // Row 1, column 3 on the centred grid is (1, 1, 0), where the second pawn stands.
            Assert.Equal(grid.GetWorldPositionOnCoordinates(1, 3), pawns[1].transform.position);
            Assert.Same(pawns[1], batch.selectedLevel);

            // GetProgress writes the batch back with the same index, area and selected pawn it was
            // loaded with.
            MapLevelProgress progress = Assert.Single(creator.GetProgress());
            // Letters:1 was saved with no module but comes back with BubbleGame, its level's
            // template, beside Letters:2.
            Assert.Equal((4, 0, 4, 1), (progress.index, progress.areaFirstColumn, progress.areaLastColumn, progress.selectedLevelPawnIndex));
            // Each pawn keeps its cell and the module its level has.
            Assert.Equal(new[] { ("Letters:1", 1, 1, IngameModule.BubbleGame), ("Letters:2", 1, 3, IngameModule.BubbleGame) },
                progress.levelPawns.Select(pawn => (pawn.id, pawn.row, pawn.column, pawn.module)));

            // The player reaches a level pawn: its level starts.
            GameHandler.CreateInstance();
            var game = new GameObject("Game").AddComponent<ModuleRecordingGame>();
            // Activating a pawn makes its level GameHandler's current level and asks the Game for
            // the level's module.
            pawns[0].Activate();
            Assert.Equal("Letters:1", GameHandler.Instance.CurrentLevel.FullName);
            Assert.Equal(SceneName.BubbleGame, game.activated);
        }

        /// <summary>
        /// Gives the player a card and opens the screen's inventory from its button: the cards that
        /// it lists. Its exit button closes it again.
        /// </summary>
        static string[] InventoryCardsFromItsButton()
        {
            // The card with this ID is taken from CardsMap and added to the player's profile
            // before the inventory opens.
            TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(-1005), true);
            // The buttons are found by path in the loaded screen; one step after the click lets
            // the inventory open.
            GameObject.Find("Buttons/InventoryButton").GetComponent<Button>().onClick.Invoke();
            Engine.Step();
            InventoryHandler inventory = UnityEngine.Object.FindObjectOfType<InventoryHandler>();
            // Card names in the order the inventory lists them; the exit button then deactivates
            // the inventory's object.
            string[] cards = inventory.Contents.currentItems.Select(item => item.Card.name).ToArray();
            GameObject.Find("Buttons/ExitInventory").GetComponent<Button>().onClick.Invoke();
            Assert.False(inventory.gameObject.activeSelf);
            return cards;
        }

        [Fact]
        public void TheStartsLevelSelectorOpensInItsSceneShowsTheLevelsAndStartsTheChosenOne()
        {
            StartWithPlayer(GameID.SPELLO_EKAPELI);
            ResourceList.ForceInit();
            // The levels file, whose streams the game's level chooser takes its levels from.
            GameLevels.LevelsResourcePath = "levels/levels.txt";
            // The levels come from the game's own levels file, not from LoadLevels, and the
            // singletons the selector scene uses are made before it starts; the game logger also
            // subscribes to its events.
            GameLevels.CreateInstance();
            Ekapeli.CreateInstance();
            ModuleTime.CreateInstance();
            GameLogger.CreateInstance();
            GameLogger.instance.SubscribeEvents();
            SoundEngine.CreateInstance();
            PlayerDataSaver.CreateInstance();
            // The selector's scene holds its screen, built from its held form.
            SceneName selector = BaseLevelSelector.DefaultLevelSelectorType;
            // For this game ID the default selector is the map screen.
            Assert.Equal(SceneName.MapLevelSelector, selector);
            var errors = new List<string>();
            // Every error or exception logged from here on is collected, and the test ends by
            // asserting that none came.
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };

            BaseLevelSelector.StartLevelSelector();
            // Waits, up to a limit of 1200, until the map screen exists, its level creator has
            // built a batch and its inputs are enabled.
            Assert.True(Engine.RunUntil(() => MapScreen.Instance != null && MapScreen.Instance.levelCreator.LastLevel != null && MapScreen.Instance.EnableInputs, 1200));
            Assert.Equal(new[] { "CoinsCard" }, InventoryCardsFromItsButton());
            // An avatar scaler shows the revert button, with its icon; the button's click removes it.
            Game.Instance.gameObject.AddComponent<TimedAvatarScaler>().StartScaler(new Vector3(2f, 2f, 2f), 1f, AvatarBodyPart.Avatar, 0f);
            // The scaler doubles the avatar over one second; one step lets the revert button
            // appear before it is clicked.
            Engine.Step();
            GameObject.Find("Buttons/RevertAvatarScale").GetComponent<Button>().onClick.Invoke();
            Engine.Step();
            // After the revert click and a step, no scaler remains and the button is hidden again.
            Assert.Null(UnityEngine.Object.FindObjectOfType<TimedAvatarScaler>());
            Assert.False(MapScreen.Instance.revertAvatarScaleButton.activeSelf);

            // The first batch: three levels of the letters stream, as no letter is known yet.
            List<MapPawn> pawns = MapScreen.Instance.levelCreator.LastLevel.levels.Pawns;
            // The names are sorted first, since the order of the batch's pawns is not checked.
            Assert.Equal(new[] { "Practice:1", "Practice:2", "Practice:3" }, pawns.Select(pawn => ((MapLevelPawn)pawn).gameLevel.FullName).OrderBy(name => name));
            // A click on a level: the avatar goes there, and the level plays in its module to its summary.
            MapLevelPawn chosen = (MapLevelPawn)pawns[0];
            // The click goes to the pawn's EventDispatcher, as a tap on it would; the avatar walks
            // there and the level starts.
            chosen.GetComponent<EventDispatcher>().NotifyMouseClicked();
            BaseTrialGame game = null;
            // Waits until the trial game module exists, and keeps it for the answer loop.
            Assert.True(Engine.RunUntil(() => (game = GameModule.FindModule<BaseTrialGame>()) != null, 1200));
            Assert.Same(chosen.gameLevel, GameHandler.Instance.CurrentLevel);
            Func<bool> summary = () => UnityEngine.Object.FindObjectOfType<LevelSummaryCorrectAndWrong>() != null;
            // Goes trial by trial until the summary appears: wait for either the summary or an
            // active trial with a target answer. If it is a trial, wait 2.5 seconds of engine
            // time, then click the target with a touch that has just begun.
            while (!summary())
            {
                Assert.True(Engine.RunUntil(() => summary() || game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.trialBehaviour.GetTargetAnswerObject() != null, 1200));
                if (!summary())
                {
                    Engine.RunFor(2.5f);
                    game.trialBehaviour.GetTargetAnswerObject(true).GetComponent<EventDispatcher>().NotifyMouseClicked(new GraphoGame.input.Touch(0, TouchPhase.Began, Vector2.zero, true), Camera.main);
                }
            }
            Assert.Empty(errors);
        }

        /// <summary>
        /// Opens the stars level selector in its scene, as the game does, for a player who has
        /// passed the first of these levels with every answer right; the errors logged go to the list.
        /// </summary>
        static StarsLevelSelector OpenStarsLevelSelector(List<string> errors, params string[] levels)
        {
            // Same start as the other tests; the levels are loaded from the names given, and the
            // first is then played once with all ten answers right.
            StartWithPlayer();
            ResourceList.ForceInit();
            LoadLevels(levels);
            // The player's name is stored with an underscore, which the screen shows as a space.
            PlayerHandler.CurrentPlayer.playerName = "Anna_Maria";
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes(levels[0], 1, 1);
            PlayerHandler.CurrentPlayer.playedLevels.LevelPlayed(levels[0], 10, 0, 1L);
            Ekapeli.CreateInstance();
            ModuleTime.CreateInstance();
            SoundEngine.CreateInstance();
            PlayerDataSaver.CreateInstance();
            Assert.Equal(SceneName.StarsLevelSelector, BaseLevelSelector.DefaultLevelSelectorType);
            // As in a new process: no stream remembered from an earlier test's selector, and no
            // earlier test's game logger listening to player changes.
            typeof(StarsLevelSelector).GetProperty("currentStreamName").SetValue(null, null);
            // currentStreamName is static, so without clearing it by reflection one test's stream
            // would carry into the next. Clearing PlayerChangedEvent drops handlers left by
            // earlier tests.
            PlayerHandler.PlayerChangedEvent = null;
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };

            BaseLevelSelector.StartLevelSelector();
            StarsLevelSelector screen = null;
            // Waits for the selector module and its latest stream button. On failure, the
            // collected errors become the assertion message.
            Assert.True(Engine.RunUntil(() => (screen = GameModule.FindModule<StarsLevelSelector>()) != null && screen.latestStreamButton != null, 1200), string.Join("\n", errors));
            return screen;
        }

        [Fact]
        public void TheStarsLevelSelectorOpensInItsSceneShowsTheLevelsWithTheirStarsAndStartsTheChosenOne()
        {
            var errors = new List<string>();
            StarsLevelSelector screen = OpenStarsLevelSelector(errors, "Letters:1", "Letters:2", "Letters:3", "Words:1");

            // The streams: the first is open, the next locked until it is passed.
            Assert.Equal(StarsLevelSelector.StarsLevelSelectorState.StreamView, screen.State);
            // The player name text is found by object name among the screen's texts.
            Assert.Equal("Anna Maria", screen.GetComponentsInChildren<TextMeshProUGUI>().Single(text => text.name == "PlayerName").text);
            StarsStreamButton[] streams = screen.GetComponentsInChildren<StarsStreamButton>();
            Assert.Equal(new[] { "Letters", "Words" }, streams.Select(stream => stream.streamName.text));
            // Words is locked until Letters is passed.
            Assert.Equal(new[] { true, false }, streams.Select(stream => stream.button.interactable));
            Assert.Equal(new[] { "CoinsCard" }, InventoryCardsFromItsButton());
            streams[0].button.onClick.Invoke();

            // The stream's levels: the passed one with its stars, the next open, the last locked.
            Assert.Equal(StarsLevelSelector.StarsLevelSelectorState.LevelView, screen.State);
            // Clicking Letters switches to the level view, whose buttons are read in panel order.
            StarsLevelButton[] levels = screen.GetComponentsInChildren<StarsLevelButton>();
            Assert.Equal(new[] { "Letters:1", "Letters:2", "Letters:3" }, levels.Select(level => level.level.FullName));
            Assert.Equal(new[] { true, true, false }, levels.Select(level => level.button.interactable));
            // Letters:1, played with 10 right, holds its maximum number of stars.
            Assert.Equal(levels[0].levelStars.maxStars, levels[0].levelStars.stars);
            // 3 stars of 9: three levels at three stars each, only the first earned.
            Assert.Equal("3 / 9", screen.GetComponentsInChildren<TextMeshProUGUI>().Single(text => text.name == "Stars").text);
            // The latest level button is that of Letters:2, the first level not yet passed.
            Assert.Same(levels[1].button, screen.latestLevelButton);
            // The bronze and gold chests stand among the levels, locked until the stream is passed.
            TreasureChest[] chests = screen.GetComponentsInChildren<TreasureChest>();
            Assert.Equal(2, chests.Length);
            // Each chest sits directly under the Panel with its Lock child showing.
            Assert.All(chests, chest => Assert.True(chest.transform.parent.name == "Panel" && chest.transform.Find("Lock").gameObject.activeSelf));

            levels[1].button.onClick.Invoke();
            // Starting the level loads its module's scene, BubbleGame from the template, within
            // the limit.
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == SceneName.BubbleGame.ToString(), 1200));
            Assert.Equal("Letters:2", GameHandler.Instance.CurrentLevel.FullName);
            Assert.Empty(errors);
        }

        /// <summary>
        /// The stars selector's buttons, clicked through the event system: the next and the
        /// previous stream, the stream's stats, back (the stats first, then the level view) and
        /// exit, to the player selector.
        /// </summary>
        [Fact]
        public void TheStarsLevelSelectorsButtonsChangeTheStreamShowItsStatsAndGoBack()
        {
            var errors = new List<string>();
            StarsLevelSelector screen = OpenStarsLevelSelector(errors, "Letters:1", "Words:1");
            Func<string, Transform> find = path => screen.transform.Find(path);
            // The latest stream button belongs to the first open stream not yet passed: Letters is
            // passed, so it is Words.
            Click(screen.latestStreamButton.transform);

            // The first open stream is Words: its previous stream button goes back to Letters, the
            // passed stream, whose stats show its level played once, and whose next one comes back.
            Assert.Equal("Words", StarsLevelSelector.currentStreamName);
            // Text under PrevStream gives the name of the stream that the button goes back to.
            Assert.Equal("Letters", find("Levels/PrevStream/Text").GetComponent<TextMeshProUGUI>().text);
            Click(find("Levels/PrevStream"));
            Assert.Equal("Letters", StarsLevelSelector.currentStreamName);
            Click(find("Levels/StatsButton"));
            // The stats row for Letters:1 shows it played once as "x1".
            Assert.Equal("x1", find("StreamStats/Levels").GetChild(0).Find("Played").GetComponent<TextMeshProUGUI>().text);
            // Back closes the stats first; a second Back later returns from the level view to the
            // stream view.
            Click(find("Buttons/BackButton"));
            Assert.False(find("StreamStats").gameObject.activeSelf);
            Click(find("Levels/NextStream"));
            Assert.Equal("Words", StarsLevelSelector.currentStreamName);
            Click(find("Buttons/BackButton"));
            Assert.Equal(StarsLevelSelector.StarsLevelSelectorState.StreamView, screen.State);
            Click(find("Buttons/ExitButton"));
            // Exit loads the player selector scene within a limit of 600.
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == SceneName.PlayerSelector.ToString(), 600));
            Assert.Empty(errors);
        }

        /// <summary>
        /// The stream's stats sorted in reverse and shown again reuse the moved rows; sorting them
        /// back by the original order puts the levels in their stream order.
        /// </summary>
        [Fact]
        public void TheStreamStatsShownAgainAfterASortSortBackToTheStreamsOrder()
        {
            var errors = new List<string>();
            StarsLevelSelector screen = OpenStarsLevelSelector(errors, "Letters:1", "Letters:2", "Letters:3");
            // The stats rows live under StreamStats/Levels on the screen, and the StreamStats
            // component is on their parent.
            Transform levels = screen.transform.Find("StreamStats/Levels");
            var stats = levels.parent.GetComponent<QuateVia.statistics.StreamStats>();
            GameLevelStream stream = GameLevels.Instance.GetStream("Letters");
            // Showing the stats fills the rows; the first sort by index reverses them.
            screen.ShowStreamStats(stream);
            // The first press reverses the original order, the next one restores it.
            stats.SortLevelsByIndex();
            // Showing them again reuses the rows in their moved order; the second sort restores
            // the stream order.
            screen.ShowStreamStats(stream);
            stats.SortLevelsByIndex();
            // The stream's own level list keeps its order through both sorts.
            Assert.Equal(new[] { "Letters:1", "Letters:2", "Letters:3" }, stream.streamLevels.Select(level => level.FullName));
            Assert.Equal(stream.streamLevels.Select(level => level.LevelName),
                stream.streamLevels.Select((level, i) => levels.GetChild(i).Find("Name").GetComponent<TextMeshProUGUI>().text));
            Assert.Empty(errors);
        }

        static void Click(Transform target)
        {
            // ExecuteEvents.Execute calls the click handlers on that object only, without going up
            // to its parents, so the target must be the object that holds the Button.
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        [Fact]
        public void TheMapScreensLevelBatchesAreKeptInTheProgressFile()
        {
            StartWithPlayer();
            LoadLevels("Letters:1", "Letters:2");
            var batch = new MapLevelProgress
            {
                index = 2,
                areaFirstColumn = 3,
                areaLastColumn = 9,
                selectedLevelPawnIndex = 1,
                isSelectedLevelFinished = true,
                levelPawns = new[] { new MapLevelProgress.Pawn("Letters:1", 1, 4), new MapLevelProgress.Pawn("Letters:2", 2, 6) { module = IngameModule.BubbleGame } },
                decoratorPawns = new[] { new MapLevelProgress.Pawn("Tree", 0, 5) }
            };
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            // The batch is stored under mapScreenProgress in the player's progress as a list of
            // one.
            progress.SetSetting(ProgressID.mapScreenProgress, new List<MapLevelProgress> { batch });
            // Serialize, then SaveToDisk writes the progress file, and LoadLocalPlayerProgress
            // reads it back into the player.
            progress.SaveToDisk(progress.Serialize());
            PlayerHandler.CurrentPlayer.LoadLocalPlayerProgress();

            // Read with null as the default, so a missing setting fails the Single assert.
            MapLevelProgress loaded = Assert.Single(PlayerHandler.CurrentPlayer.progress.GetSetting<List<MapLevelProgress>>(ProgressID.mapScreenProgress, null));
            Assert.NotSame(batch, loaded);
            // IsFinished comes back true from the saved isSelectedLevelFinished.
            Assert.Equal((2, 3, 9, true), (loaded.index, loaded.areaFirstColumn, loaded.areaLastColumn, loaded.IsFinished));
            // SelectedLevel resolves pawn index 1 to Letters:2 among the loaded levels, and its
            // pawn's cell is row 2, column 6.
            Assert.Equal("Letters:2", loaded.SelectedLevel.FullName);
            Assert.Equal(new Grid.Coordinate(2, 6), loaded.SelectedLevelPawn.Value.Coordinate);
            // Only a module other than the generic one is kept with the pawn.
            Assert.Equal(new[] { IngameModule.Generic, IngameModule.BubbleGame }, loaded.levelPawns.Select(pawn => pawn.module));
            // The decorator pawn comes back with its id.
            Assert.Equal("Tree", Assert.Single(loaded.decoratorPawns).id);
        }

        [Theory]
        [InlineData("Letters:1", true)]
        [InlineData("Letters:2", false)]
        [InlineData(null, false)]
        public void ALevelNodeIsCompletedWhenItsLevelWasFinished(string finishedLevel, bool completed)
        {
            StartWithPlayer();
            GameLevel level = LoadLevels("Letters:1", "Letters:2").GetLevel("Letters:1");
            var map = new GameObject("Map").AddComponent<AdventureMap>();
            var nodeObject = new GameObject("LevelNode");
            var mapObject = nodeObject.AddComponent<DynamicMapObject>();
            MapBillboard billboard = nodeObject.AddComponent<MapBillboard>();
            billboard.billboard = new GameObject("Billboard").transform;
            billboard.billboard.SetParent(nodeObject.transform, false);
            billboard.shadow = Child<SpriteRenderer>(nodeObject, "Shadow");
            MapLevelNode node = nodeObject.AddComponent<MapLevelNode>();
            // One step lets the node's components start before the adventure state is set up.
            Engine.Step();
            AdventureState state = AdventureState.Instance;
            state.Init();

            // WillStartLevel remembers both the level and the node it was started from.
            state.WillStartLevel(level, node);
            // A null result stands for coming back with no level finished.
            LastFinishedLevelInfo finished = finishedLevel != null ? new LastFinishedLevelInfo { levelName = finishedLevel } : null;
            Transform nodeTransform;
            // Returns true only when the finished level is the one that was started, Letters:1;
            // Letters:2 or null give false. When true, nodeTransform is the node's transform.
            Assert.Equal(completed, state.HandleLevelPlayed(finished, map, out nodeTransform));
            // The return is handled once.
            Assert.False(state.HandleLevelPlayed(finished, map, out _));

            // Two seconds give the completed node's removal time to finish.
            Engine.RunFor(2f);
            if (completed)
            {
                Assert.Same(nodeObject.transform, nodeTransform);
                // The destroyed node compares equal to null, and the map no longer finds it by its
                // ID.
                Assert.True(nodeObject == null);
                Assert.Null(map.FindMapObjectByID(mapObject.mapObjectID));
            }
            else
            {
                Assert.True(nodeObject.activeSelf);
                Assert.Same(mapObject, map.FindMapObjectByID(mapObject.mapObjectID));
            }
        }

        [Fact]
        public void TheAdventureStateKeepsTheMapHistoryAcrossASave()
        {
            StartWithPlayer();
            AdventureState state = AdventureState.Instance;
            state.Init();
            state.AddMapToHistory("Forest");
            state.AddMapToHistory("Desert");
            // -1 steps back one entry, from Desert to Forest; a second -1 fails because Forest is
            // the first entry.
            Assert.True(state.TravelMapHistory(-1));
            Assert.False(state.TravelMapHistory(-1));
            Assert.Equal("Forest", state.CurrentMap);
            Assert.False(state.HasEarlierMapHistory);
            // SaveState writes the history into the player's progress, which is then written to
            // its file and read back.
            state.SaveState();
            // The player's progress is written to its file and read back, as at the next start.
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            progress.SaveToDisk(progress.Serialize());
            PlayerHandler.CurrentPlayer.LoadLocalPlayerProgress();

            // LoadState replaces the instance with one built from the saved data.
            AdventureState.LoadState();
            AdventureState loaded = AdventureState.Instance;
            Assert.NotSame(state, loaded);
            // A map instance is the map's name with a number: Forest is instance 1.
            Assert.Equal("Forest_1", loaded.CurrentMapInstance);
            // A return to a map is a new visit of the same map instance.
            Assert.Equal("Forest_1_2", loaded.CurrentMapAndVisit);

            // Going to a new map drops the maps ahead in the history.
            loaded.AddMapToHistory("Lake");
            // Lake takes the next instance number after Forest and Desert, 3, and becomes current
            // with Forest behind it. Desert, which lay ahead of Forest, is dropped, so
            // TravelMapHistory(1) fails.
            Assert.Equal("Lake_3", loaded.CurrentMapInstance);
            Assert.True(loaded.HasEarlierMapHistory);
            Assert.False(loaded.TravelMapHistory(1));
        }
    }
}
