using Pathfinding;
using QuateVia.avatar;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The game's path-following avatar (an AIPath of the Pathfinding stand-in) walks to its
    /// target over frames at its speed.
    /// </summary>
    public class PathfindingTests
    {
        public PathfindingTests()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
        }

        [Fact]
        public void AvatarWalksToItsTargetAtItsSpeed()
        {
            var target = new GameObject("Target");
            target.transform.position = new Vector3(6f, 0f, 8f);

            var go = new GameObject("Avatar");
            var avatar = go.AddComponent<AvatarAIPath>();
            Assert.NotNull(go.GetComponent<Seeker>());
            avatar.speed = 5f;
            Path finished = null;
            avatar.PathFinishedListener += p => finished = p;
            avatar.target = target.transform;

            // 10 units at 5 a second: half way after one second, there after two.
            Engine.RunFor(1f);
            float travelled = go.transform.position.magnitude;
            Assert.InRange(travelled, 4.5f, 5.5f);
            Assert.NotNull(finished);
            Vector3 end = finished.vectorPath[finished.vectorPath.Count - 1];
            Assert.Equal(6f, end.x, 4);
            Assert.Equal(8f, end.z, 4);

            Engine.RunFor(1.2f);
            Assert.Equal(6f, go.transform.position.x, 4);
            Assert.Equal(8f, go.transform.position.z, 4);

            // A moved target is followed.
            target.transform.position = new Vector3(6f, 0f, 3f);
            Engine.RunFor(1.2f);
            Assert.Equal(3f, go.transform.position.z, 4);
        }
    }
}
