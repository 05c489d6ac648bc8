// Stand-in for the Unity engine (UnityEngine.Vector3Int): not Unity's code. No file of the game
// uses it; it keeps the members of a value type.
using System;

namespace UnityEngine
{
    public partial struct Vector3Int : IEquatable<Vector3Int>
    {
        private int m_X;
        private int m_Y;
        private int m_Z;

        public Vector3Int(int x, int y, int z)
        {
            m_X = x;
            m_Y = y;
            m_Z = z;
        }

        public int x { get { return m_X; } set { m_X = value; } }
        public int y { get { return m_Y; } set { m_Y = value; } }
        public int z { get { return m_Z; } set { m_Z = value; } }

        public static bool operator ==(Vector3Int lhs, Vector3Int rhs) { return lhs.m_X == rhs.m_X && lhs.m_Y == rhs.m_Y && lhs.m_Z == rhs.m_Z; }
        public static bool operator !=(Vector3Int lhs, Vector3Int rhs) { return !(lhs == rhs); }

        public override bool Equals(object other)
        {
            return other is Vector3Int v && Equals(v);
        }

        public bool Equals(Vector3Int other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            return m_X.GetHashCode() ^ (m_Y.GetHashCode() << 4) ^ (m_Y.GetHashCode() >> 28) ^ (m_Z.GetHashCode() >> 4) ^ (m_Z.GetHashCode() << 28);
        }

        public override string ToString()
        {
            return "(" + m_X + ", " + m_Y + ", " + m_Z + ")";
        }
    }
}
