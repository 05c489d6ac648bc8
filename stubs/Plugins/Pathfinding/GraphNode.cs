// Stand-in for the A* Pathfinding Project plug-in: not its code.

namespace Pathfinding
{
    /// <summary>A point of a graph. The stand-in's graphs have no obstacles: every node is walkable.</summary>
    public class GraphNode
    {
        public Int3 position;

        public bool Walkable = true;
    }
}
