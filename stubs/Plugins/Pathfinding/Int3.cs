// Stand-in for the A* Pathfinding Project plug-in: not its code.
using UnityEngine;

namespace Pathfinding
{
    /// <summary>A node position in integer thousandths of a world unit.</summary>
    public struct Int3
    {
        const float Precision = 1000f;

        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static explicit operator Int3(Vector3 v)
        {
            return new Int3((int)System.Math.Round(v.x * Precision), (int)System.Math.Round(v.y * Precision), (int)System.Math.Round(v.z * Precision));
        }

        public static explicit operator Vector3(Int3 v)
        {
            return new Vector3(v.x / Precision, v.y / Precision, v.z / Precision);
        }
    }
}
