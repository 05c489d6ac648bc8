using System.Collections.Generic;
using System.Linq;
using QuateVia.levelselector.map;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The level selection screens and the map: the map grid, the objects standing on its cells
    /// and the footstep paths between them, through the game's own components.
    /// </summary>
    public class LevelSelectionTests
    {
        static Grid MakeGrid(Grid.AnchorPoint anchor = Grid.AnchorPoint.CENTER, Grid.MarginValues margins = null)
        {
            if (Camera.main == null)
            {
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
            var path = prefab.AddComponent<StepPath>();
            // 100 x 100 pixels at 100 pixels a unit: one unit a step, with no space between steps
            path.StepSprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.zero, 100f);
            path.relativeStepSpace = 0f;
            path.stepColor = Color.white;
            return path;
        }

        static int VisibleSteps(StepPath path)
        {
            return path.GetComponentsInChildren<SpriteRenderer>().Count(step => step.gameObject.activeSelf);
        }

        [Fact]
        public void AnObjectOnTheMapStaysOnItsCellAndFollowsTheGrid()
        {
            Engine.Reset();
            Grid grid = MakeGrid();
            var pawn = new GameObject("Pawn").AddComponent<GridPositioner>();
            pawn.grid = grid;

            pawn.SetPosition(new Grid.Coordinate(0, 4));
            Assert.Equal(new Vector3(2f, 2f, 0f), pawn.transform.position);

            // While the positioner is off (the avatar walking), the cell is only remembered.
            pawn.enabled = false;
            CoordinateReader.SetCoordinates(pawn, new Grid.Coordinate(4, 0));
            Assert.Equal(new Vector3(2f, 2f, 0f), pawn.transform.position);
            Assert.Equal(new Grid.Coordinate(4, 0), CoordinateReader.GetCoordinates(pawn));

            pawn.enabled = true;
            Assert.Equal(new Vector3(-2f, -2f, 0f), pawn.transform.position);

            // The grid tells its observers of a change on its next frame.
            grid.anchorOffset = new Vector3(10f, 0f, 0f);
            Engine.Step();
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
            Grid grid = MakeGrid(anchor, new Grid.MarginValues(0.5f, 0.25f, 0.75f, 1f));

            Bounds bounds = grid.GetBoundsWithMargins();
            string name = anchor.ToString();
            if (name.Contains("LEFT")) Assert.Equal(0f, bounds.min.x, 4);
            if (name.Contains("RIGHT")) Assert.Equal(0f, bounds.max.x, 4);
            if (name.StartsWith("TOP")) Assert.Equal(0f, bounds.max.y, 4);
            if (name.StartsWith("BOTTOM")) Assert.Equal(0f, bounds.min.y, 4);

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
            Assert.Equal(Grid.Coordinate.Invalid, grid.GetCoordinatesOnWorldPosition(inMargin));
        }

        [Fact]
        public void AFootstepPathShowsStepsForItsProgress()
        {
            Engine.Reset();
            Grid grid = MakeGrid();
            var factory = new GameObject("Paths").AddComponent<PathFactory>();
            factory.pathPrefab = MakeStepPathPrefab();

            var path = (StepPath)factory.CreatePath(new List<Grid.Coordinate> { new Grid.Coordinate(2, 0), new Grid.Coordinate(2, 4) }, grid);

            // One step a unit of the curve from the first cell to the last.
            int steps = (int)path.Curve.Length;
            Assert.Equal(4, steps);
            Assert.Equal(steps, path.StepCount);
            Assert.Equal(steps, VisibleSteps(path));
            Assert.Equal(grid.GetWorldPositionOnCoordinates(2, 0), path.GetComponentsInChildren<SpriteRenderer>()[0].transform.position);

            path.Progress = 0.5f;
            Assert.Equal(steps / 2, path.StepCount);
            Assert.Equal(steps / 2, VisibleSteps(path));

            // The first and last steps' alpha are kept when steps are shown again.
            path.SetAlpha(0f, 1f);
            path.Progress = 1f;
            Assert.Equal(0f, path.FirstStepAlpha);
            Assert.Equal(1f, path.LastStepAlpha);
        }

        [Fact]
        public void PathsFadedOutToBeDestroyedLeaveTheMapsPaths()
        {
            Engine.Reset();
            Grid grid = MakeGrid();
            var factory = new GameObject("Paths").AddComponent<PathFactory>();
            factory.pathPrefab = MakeStepPathPrefab();
            var creator = new GameObject("PathCreator").AddComponent<PathCreator>();
            var kept = (StepPath)factory.CreatePath(new List<Grid.Coordinate> { new Grid.Coordinate(0, 0), new Grid.Coordinate(0, 4) }, grid);
            var faded = (StepPath)factory.CreatePath(new List<Grid.Coordinate> { new Grid.Coordinate(4, 0), new Grid.Coordinate(4, 4) }, grid);
            creator.Paths = new List<StepPath> { kept, faded };
            Assert.Equal(2, creator.Count);

            creator.StartCoroutine(creator.FadeOutOnly(new List<StepPath> { faded }, 1f, true));
            Engine.Step(10);
            // Fading out to be destroyed, the path is no longer one of the map's paths.
            Assert.Equal(new[] { kept }, creator.Paths.ToArray());
            Assert.True(faded.Alpha < 1f && faded.Alpha > 0f);

            Engine.RunFor(1.2f);
            Assert.True(faded == null);
            Assert.Equal(1, creator.Count);
            Assert.Equal(1f, kept.Alpha);
        }
    }
}
