// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        /// <summary>A value given as a constant, two constants, or curves scaled by a multiplier.</summary>
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMin;
            private float m_ConstantMax;
            private float m_CurveMultiplier;
            private AnimationCurve m_CurveMin;
            private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
                m_CurveMultiplier = 0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_CurveMultiplier = 0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_ConstantMin = 0f;
                m_ConstantMax = 0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = null;
                m_CurveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves;
                m_ConstantMin = 0f;
                m_ConstantMax = 0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = min;
                m_CurveMax = max;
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

            public float curveMultiplier
            {
                get { return m_CurveMultiplier; }
                set { m_CurveMultiplier = value; }
            }

            public AnimationCurve curve
            {
                get { return m_CurveMax; }
                set { m_CurveMax = value; }
            }

            public AnimationCurve curveMin
            {
                get { return m_CurveMin; }
                set { m_CurveMin = value; }
            }

            public AnimationCurve curveMax
            {
                get { return m_CurveMax; }
                set { m_CurveMax = value; }
            }

            /// <summary>
            /// What a module's "…Multiplier" reads and sets: the constant, the larger constant
            /// (the smaller scaled with it) or the curve multiplier.
            /// </summary>
            internal float Multiplier
            {
                get
                {
                    switch (m_Mode)
                    {
                        case ParticleSystemCurveMode.Constant:
                        case ParticleSystemCurveMode.TwoConstants:
                            return m_ConstantMax;
                        default:
                            return m_CurveMultiplier;
                    }
                }
                set
                {
                    switch (m_Mode)
                    {
                        case ParticleSystemCurveMode.Constant:
                            m_ConstantMax = value;
                            break;
                        case ParticleSystemCurveMode.TwoConstants:
                            m_ConstantMin = m_ConstantMax != 0f ? m_ConstantMin * value / m_ConstantMax : m_ConstantMin;
                            m_ConstantMax = value;
                            break;
                        default:
                            m_CurveMultiplier = value;
                            break;
                    }
                }
            }

            public float Evaluate(float time)
            {
                return Evaluate(time, 1f);
            }

            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant:
                        return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                        return m_CurveMax != null ? m_CurveMax.Evaluate(time) * m_CurveMultiplier : 0f;
                    default:
                        float min = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f;
                        float max = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return Mathf.Lerp(min, max, lerpFactor) * m_CurveMultiplier;
                }
            }
        }
    }
}
