// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        /// <summary>The main settings; a view on the system, so a copy sets the system's values.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float duration
            {
                get { return m_System.m_Duration; }
                set { m_System.m_Duration = value; }
            }

            public bool loop
            {
                get { return m_System.m_Loop; }
                set { m_System.m_Loop = value; }
            }

            public bool playOnAwake
            {
                get { return m_System.m_PlayOnAwake; }
                set { m_System.m_PlayOnAwake = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return m_System.m_StartDelay; }
                set { m_System.m_StartDelay = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return m_System.m_StartLifetime; }
                set { m_System.m_StartLifetime = value; }
            }

            public float startLifetimeMultiplier
            {
                get { return m_System.m_StartLifetime.Multiplier; }
                set { m_System.m_StartLifetime.Multiplier = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return m_System.m_StartSpeed; }
                set { m_System.m_StartSpeed = value; }
            }

            public float startSpeedMultiplier
            {
                get { return m_System.m_StartSpeed.Multiplier; }
                set { m_System.m_StartSpeed.Multiplier = value; }
            }

            public MinMaxCurve startSize
            {
                get { return m_System.m_StartSize; }
                set { m_System.m_StartSize = value; }
            }

            public float startSizeMultiplier
            {
                get { return m_System.m_StartSize.Multiplier; }
                set { m_System.m_StartSize.Multiplier = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_System.m_StartColor; }
                set { m_System.m_StartColor = value; }
            }

            public MinMaxCurve gravityModifier
            {
                get { return m_System.m_GravityModifier; }
                set { m_System.m_GravityModifier = value; }
            }

            public float gravityModifierMultiplier
            {
                get { return m_System.m_GravityModifier.Multiplier; }
                set { m_System.m_GravityModifier.Multiplier = value; }
            }

            public float simulationSpeed
            {
                get { return m_System.m_SimulationSpeed; }
                set { m_System.m_SimulationSpeed = value; }
            }

            public int maxParticles
            {
                get { return m_System.m_MaxParticles; }
                set { m_System.m_MaxParticles = value; }
            }
        }

        /// <summary>The emission settings; a view on the system.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            /// <summary>
            /// This flag is only stored. This stub makes particles solely through Emit, so a system
            /// that plays with emission on gains none and particleCount stays 0. Unity spawns
            /// particles at the emission rate while the system plays.
            /// </summary>
            public bool enabled
            {
                get { return m_System.m_EmissionEnabled; }
                set { m_System.m_EmissionEnabled = value; }
            }
        }

        /// <summary>The noise settings; a view on the system.</summary>
        public struct NoiseModule
        {
            private readonly ParticleSystem m_System;

            internal NoiseModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return m_System.m_NoiseEnabled; }
                set { m_System.m_NoiseEnabled = value; }
            }

            public float strengthMultiplier
            {
                get { return m_System.m_NoiseStrength.Multiplier; }
                set { m_System.m_NoiseStrength.Multiplier = value; }
            }

            public float octaveMultiplier
            {
                get { return m_System.m_NoiseOctaveMultiplier; }
                set { m_System.m_NoiseOctaveMultiplier = value; }
            }
        }
    }
}
