// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        /// <summary>A colour given as one colour or as two colours to pick between.</summary>
        public struct MinMaxGradient
        {
            /// <summary>
            /// Unity's MinMaxGradient also holds gradients for its gradient modes, but this stub
            /// keeps only two colours.
            /// </summary>
            private ParticleSystemGradientMode m_Mode;
            private Color m_ColorMin;
            private Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = Color.black;
                m_ColorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public ParticleSystemGradientMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public Color color
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Color colorMin
            {
                get { return m_ColorMin; }
                set { m_ColorMin = value; }
            }

            public Color colorMax
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }
        }
    }
}
