// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        /// <summary>A colour given as one colour, two colours, or gradients.</summary>
        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_Mode;
            private Color m_ColorMin;
            private Color m_ColorMax;
            private Gradient m_GradientMin;
            private Gradient m_GradientMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = Color.black;
                m_ColorMax = color;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_ColorMin = Color.black;
                m_ColorMax = Color.black;
                m_GradientMin = null;
                m_GradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max)
            {
                m_Mode = ParticleSystemGradientMode.TwoGradients;
                m_ColorMin = Color.black;
                m_ColorMax = Color.black;
                m_GradientMin = min;
                m_GradientMax = max;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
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

            public Gradient gradient
            {
                get { return m_GradientMax; }
                set { m_GradientMax = value; }
            }

            public Gradient gradientMin
            {
                get { return m_GradientMin; }
                set { m_GradientMin = value; }
            }

            public Gradient gradientMax
            {
                get { return m_GradientMax; }
                set { m_GradientMax = value; }
            }

            public Color Evaluate(float time)
            {
                return Evaluate(time, 1f);
            }

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color:
                        return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors:
                        return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients:
                        Color min = m_GradientMin != null ? m_GradientMin.Evaluate(time) : Color.black;
                        Color max = m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.black;
                        return Color.Lerp(min, max, lerpFactor);
                    default:
                        return m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.black;
                }
            }
        }
    }
}
