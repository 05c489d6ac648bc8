// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A particle system that simulates nothing but keeps its state: the module settings (main,
    /// emission, noise) hold what the game sets; Play/Stop/Pause drive isPlaying (a system that
    /// does not loop stops by itself after its duration and the particles' lifetime, as in Unity;
    /// one set to play on awake plays from the time its object goes live);
    /// Emit adds particles that live their start lifetime, which particleCount counts.
    /// </summary>
    public sealed partial class ParticleSystem : Component
    {
        // main module
        internal float m_Duration = 5f;
        internal bool m_Loop = true;
        internal bool m_PlayOnAwake = true;
        internal MinMaxCurve m_StartDelay = 0f;
        internal MinMaxCurve m_StartLifetime = 5f;
        internal MinMaxCurve m_StartSpeed = 5f;
        internal MinMaxCurve m_StartSize = 1f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal MinMaxCurve m_GravityModifier = 0f;
        internal float m_SimulationSpeed = 1f;
        internal int m_MaxParticles = 1000;

        // emission module
        internal bool m_EmissionEnabled = true;

        // noise module
        internal bool m_NoiseEnabled;
        internal MinMaxCurve m_NoiseStrength = 1f;
        internal float m_NoiseOctaveMultiplier = 0.5f;

        private bool m_Playing;
        private bool m_Paused;
        private float m_PlayStart;
        private float m_PausedTime;
        private List<float> m_ParticleDeaths;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public NoiseModule noise
        {
            get { return new NoiseModule(this); }
        }

        private List<float> Particles
        {
            get
            {
                if (m_ParticleDeaths == null)
                {
                    m_ParticleDeaths = new List<float>();
                }
                return m_ParticleDeaths;
            }
        }

        /// <summary>The playback time of the system, in seconds since Play (wrapping when it loops).</summary>
        public float time
        {
            get
            {
                if (m_Paused)
                {
                    return m_PausedTime;
                }
                if (!m_Playing)
                {
                    return 0f;
                }
                float elapsed = (Time.time - m_PlayStart) * m_SimulationSpeed;
                return m_Loop && m_Duration > 0f ? elapsed % m_Duration : Mathf.Min(elapsed, m_Duration);
            }
            set
            {
                m_PlayStart = Time.time - value / (m_SimulationSpeed > 0f ? m_SimulationSpeed : 1f);
                m_PausedTime = value;
            }
        }

        /// <summary>Engine message: a system set to play on awake starts when its object goes live.</summary>
        private void Awake()
        {
            if (m_PlayOnAwake)
            {
                PlayThis();
            }
        }

        private void Refresh()
        {
            if (m_Playing && !m_Paused && !m_Loop)
            {
                float elapsed = (Time.time - m_PlayStart) * m_SimulationSpeed;
                if (elapsed > m_Duration + m_StartDelay.constantMax + m_StartLifetime.constantMax)
                {
                    m_Playing = false;
                }
            }
            float now = Time.time;
            // Death times are in unscaled Time.time, so simulationSpeed does not change how long
            // particles live. In Unity, simulationSpeed scales particle ageing too.
            Particles.RemoveAll(death => death <= now);
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return m_Playing && !m_Paused;
            }
        }

        public bool isStopped
        {
            get
            {
                Refresh();
                return !m_Playing && !m_Paused && Particles.Count == 0;
            }
        }

        public int particleCount
        {
            get
            {
                Refresh();
                return Particles.Count;
            }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
            {
                return new[] { this };
            }
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.PlayThis();
            }
        }

        private void PlayThis()
        {
            if (m_Paused)
            {
                m_PlayStart = Time.time - m_PausedTime / (m_SimulationSpeed > 0f ? m_SimulationSpeed : 1f);
            }
            else if (!m_Playing)
            {
                m_PlayStart = Time.time;
            }
            m_Playing = true;
            m_Paused = false;
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_Playing = false;
                system.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.Particles.Clear();
                }
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_PausedTime = system.time;
                // Particles keep their absolute death times, so they still expire while paused. In
                // Unity, a paused system's particles stop ageing.
                system.m_Paused = true;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.Particles.Clear();
            }
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPlaying || system.particleCount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Moves the system to time t and leaves it paused, as Unity does.</summary>
        public void Simulate(float t)
        {
            Simulate(t, true, true, true);
        }

        public void Simulate(float t, bool withChildren)
        {
            Simulate(t, withChildren, true, true);
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            Simulate(t, withChildren, restart, true);
        }

        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                float start = restart ? 0f : system.time;
                if (restart)
                {
                    system.Particles.Clear();
                }
                system.m_Playing = true;
                system.m_Paused = true;
                // Only the clock moves. Unlike Unity, no particles are made or aged over the
                // simulated span, so after a restart particleCount is 0.
                system.m_PausedTime = start + t;
            }
        }

        public void Emit(int count)
        {
            // Every emitted particle gets the larger constant as its lifetime. Unity picks each
            // particle's lifetime at random between the two constants.
            AddParticles(count, m_StartLifetime.constantMax);
        }

        public void Emit(EmitParams emitParams, int count)
        {
            AddParticles(count, emitParams.LifetimeOr(m_StartLifetime.constantMax));
        }

        private void AddParticles(int count, float lifetime)
        {
            Refresh();
            float death = Time.time + lifetime;
            for (int i = 0; i < count && Particles.Count < m_MaxParticles; i++)
            {
                Particles.Add(death);
            }
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        TwoConstants = 3,
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        TwoColors = 2,
    }
}
