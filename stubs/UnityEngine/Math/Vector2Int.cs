// Stand-in for the Unity engine (UnityEngine.Vector2Int): not Unity's code.
using System;

namespace UnityEngine
{
    public partial struct Vector2Int : IEquatable<Vector2Int>
    {
        private int m_X;
        private int m_Y;

        public Vector2Int(int x, int y)
        {
            m_X = x;
            m_Y = y;
        }

        public int x { get { return m_X; } set { m_X = value; } }
        public int y { get { return m_Y; } set { m_Y = value; } }

        public static Vector2Int zero { get { return new Vector2Int(0, 0); } }
        public static Vector2Int one { get { return new Vector2Int(1, 1); } }

        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m_X;
                    case 1: return m_Y;
                    default: throw new IndexOutOfRangeException("Invalid Vector2Int index addressed: " + index + "!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m_X = value; break;
                    case 1: m_Y = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector2Int index addressed: " + index + "!");
                }
            }
        }

        public float magnitude { get { return Mathf.Sqrt(m_X * m_X + m_Y * m_Y); } }
        public int sqrMagnitude { get { return m_X * m_X + m_Y * m_Y; } }

        public static Vector2Int operator +(Vector2Int a, Vector2Int b) { return new Vector2Int(a.m_X + b.m_X, a.m_Y + b.m_Y); }
        public static Vector2Int operator -(Vector2Int a, Vector2Int b) { return new Vector2Int(a.m_X - b.m_X, a.m_Y - b.m_Y); }
        public static Vector2Int operator -(Vector2Int v) { return new Vector2Int(-v.m_X, -v.m_Y); }
        public static Vector2Int operator *(Vector2Int a, int b) { return new Vector2Int(a.m_X * b, a.m_Y * b); }
        public static Vector2Int operator *(int a, Vector2Int b) { return new Vector2Int(a * b.m_X, a * b.m_Y); }
        public static bool operator ==(Vector2Int lhs, Vector2Int rhs) { return lhs.m_X == rhs.m_X && lhs.m_Y == rhs.m_Y; }
        public static bool operator !=(Vector2Int lhs, Vector2Int rhs) { return !(lhs == rhs); }

        public static implicit operator Vector2(Vector2Int v) { return new Vector2(v.m_X, v.m_Y); }
        public static explicit operator Vector3Int(Vector2Int v) { return new Vector3Int(v.m_X, v.m_Y, 0); }

        public override bool Equals(object other)
        {
            return other is Vector2Int v && Equals(v);
        }

        public bool Equals(Vector2Int other)
        {
            return m_X == other.m_X && m_Y == other.m_Y;
        }

        public override int GetHashCode()
        {
            return m_X.GetHashCode() ^ (m_Y.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return "(" + m_X + ", " + m_Y + ")";
        }
    }
}
