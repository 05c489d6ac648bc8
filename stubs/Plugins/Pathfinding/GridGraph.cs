// Stand-in for the A* Pathfinding Project plug-in: not its code.
using UnityEngine;

namespace Pathfinding
{
    /// <summary>A grid of nodes: its size and place are held; every node is walkable.</summary>
    public class GridGraph
    {
        public int width;

        public int depth;

        public float nodeSize = 1f;

        public Vector3 center;

        public AstarPath active;

        public void UpdateSizeFromWidthDepth()
        {
        }

        /// <summary>The node at the point: walkable, there being no obstacles.</summary>
        public NNInfo GetNearest(Vector3 position)
        {
            return new NNInfo(new GraphNode { position = (Int3)position });
        }
    }
}
