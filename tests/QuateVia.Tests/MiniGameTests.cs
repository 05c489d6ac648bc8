using System;
using System.IO;
using QuateVia.ingame.laddergame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The mini-games. The shared trial loop (BaseTrialGame with its behaviours, score bar and
    /// summary) is not in the build yet; these run the ladder game's floors, which are built from
    /// pieces that TrialResources takes from the object pool and gives back.
    /// </summary>
    public class MiniGameTests : IDisposable
    {
        private readonly string dataRoot;
        private readonly TrialResources resources;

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
            if (Directory.Exists(dataRoot))
            {
                Directory.Delete(dataRoot, true);
            }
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
        /// Each wall type gives a copy of its own piece; Free of nothing is ignored.
        /// </summary>
        [Theory]
        [InlineData(TrialResources.WallType.WallLeft, "wallLeft")]
        [InlineData(TrialResources.WallType.WallRight, "wallRight")]
        [InlineData(TrialResources.WallType.WallTopLeft, "wallTopLeft")]
        [InlineData(TrialResources.WallType.WallTopRight, "wallTopRight")]
        public void EachWallTypeGivesItsOwnPiece(TrialResources.WallType type, string piece)
        {
            Transform parent = new GameObject("parent").transform;

            GameObject wall = resources.CreateWall(type, parent);
            resources.Free(null);

            Assert.StartsWith(piece, wall.name);
            Assert.NotSame(GetPrefab(piece), wall);
            Assert.True(wall.activeSelf);
        }

        private GameObject GetPrefab(string piece)
        {
            FloorResources r = resources.floorResources;
            switch (piece)
            {
                case "wallLeft": return r.wallLeftResource;
                case "wallRight": return r.wallRightResource;
                case "wallTopLeft": return r.wallTopLeftResource;
                default: return r.wallTopRightResource;
            }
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
