// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        /// <summary>A value given as a constant or as two constants to pick between.</summary>
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMin;
            private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }

            public ParticleSystemCurveMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public float constant
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float constantMin
            {
                get { return m_ConstantMin; }
                set { m_ConstantMin = value; }
            }

            public float constantMax
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            /// <summary>
            /// What a module's "…Multiplier" reads and sets: the constant, or the larger of two
            /// constants with the smaller scaled alongside.
            /// </summary>
            internal float Multiplier
            {
                get { return m_ConstantMax; }
                set
                {
                    if (m_Mode == ParticleSystemCurveMode.TwoConstants && m_ConstantMax != 0f)
                    {
                        m_ConstantMin = m_ConstantMin * value / m_ConstantMax;
                    }
                    m_ConstantMax = value;
                }
            }
        }
    }
}
