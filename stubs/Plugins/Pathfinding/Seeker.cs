// Stand-in for the A* Pathfinding Project plug-in: not its code.
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Finds paths for its object. The search is done at once: StartPath returns the finished
    /// (straight) path and calls the callback before it returns.
    /// </summary>
    public class Seeker : MonoBehaviour
    {
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var p = Path.Straight(start, end);
            if (callback != null)
                callback(p);
            return p;
        }
    }
}
