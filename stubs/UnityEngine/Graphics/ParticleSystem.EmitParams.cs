// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        /// <summary>What Emit overrides for the particles it makes; unset values come from the system.</summary>
        public struct EmitParams
        {
            private Vector3 m_Position;
            private Vector3 m_Velocity;
            private float m_Rotation;
            private float m_StartSize;
            private float m_StartLifetime;
            private Color32 m_StartColor;
            private bool m_LifetimeSet;

            public Vector3 position
            {
                get { return m_Position; }
                set { m_Position = value; }
            }

            public Vector3 velocity
            {
                get { return m_Velocity; }
                set { m_Velocity = value; }
            }

            public float rotation
            {
                get { return m_Rotation; }
                set { m_Rotation = value; }
            }

            public float startSize
            {
                get { return m_StartSize; }
                set { m_StartSize = value; }
            }

            public float startLifetime
            {
                get { return m_StartLifetime; }
                set
                {
                    m_StartLifetime = value;
                    m_LifetimeSet = true;
                }
            }

            public Color32 startColor
            {
                get { return m_StartColor; }
                set { m_StartColor = value; }
            }

            /// <summary>
            /// Only the start lifetime is marked as set. Emit in this stub reads nothing else from
            /// these params, whereas Unity applies each value that is set, such as position,
            /// velocity, size and colour.
            /// </summary>
            internal float LifetimeOr(float fallback)
            {
                return m_LifetimeSet ? m_StartLifetime : fallback;
            }
        }
    }
}
