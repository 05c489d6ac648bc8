// Stand-in for the A* Pathfinding Project plug-in: not its code.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>
    /// A found path: its nodes and their world points. The stand-in's paths are straight: from the
    /// start point to the end point.
    /// </summary>
    public class Path
    {
        public List<GraphNode> path = new List<GraphNode>();

        public List<Vector3> vectorPath = new List<Vector3>();

        internal static Path Straight(Vector3 start, Vector3 end)
        {
            var p = new Path();
            p.vectorPath.Add(start);
            p.vectorPath.Add(end);
            p.path.Add(new GraphNode { position = (Int3)start });
            p.path.Add(new GraphNode { position = (Int3)end });
            return p;
        }
    }
}
