// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;

namespace UnityEngine
{
    /// <summary>Holds the points, widths and colours of a line; nothing is drawn.</summary>
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Vector3[] positions = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, positions, Math.Min(positions.Length, m_Positions.Length));
                m_Positions = positions;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, count);
        }

        public int GetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, count);
            return count;
        }

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }

        internal override Bounds LocalBounds
        {
            get
            {
                if (m_Positions.Length == 0)
                {
                    return base.LocalBounds;
                }
                Vector3 first = useWorldSpace ? transform.InverseTransformPoint(m_Positions[0]) : m_Positions[0];
                Bounds local = new Bounds(first, Vector3.zero);
                // The bounds cover only the points, with no room for startWidth or endWidth,
                // whereas Unity's bounds for a line take in the width of the drawn geometry.
                foreach (Vector3 p in m_Positions)
                {
                    local.Encapsulate(useWorldSpace ? transform.InverseTransformPoint(p) : p);
                }
                return local;
            }
        }
    }
}
