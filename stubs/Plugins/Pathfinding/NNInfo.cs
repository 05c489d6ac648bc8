// Stand-in for the A* Pathfinding Project plug-in: not its code.

namespace Pathfinding
{
    /// <summary>The result of a nearest-node query.</summary>
    public struct NNInfo
    {
        public GraphNode node;

        public NNInfo(GraphNode node)
        {
            this.node = node;
        }
    }
}
