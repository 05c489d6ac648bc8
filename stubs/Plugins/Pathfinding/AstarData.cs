// Stand-in for the A* Pathfinding Project plug-in: not its code.

namespace Pathfinding
{
    /// <summary>The graphs of the scene's pathfinder: one grid graph.</summary>
    public class AstarData
    {
        public GridGraph gridGraph = new GridGraph();
    }
}
