// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;

namespace UnityEngine.Playables
{
    /// <summary>
    /// Plays a playable asset in time; nothing it drives moves. time runs from Play with
    /// Time.time (or Time.unscaledTime), held while paused. At the end of the asset the
    /// extrapolation mode decides: None stops (state Paused, time 0, stopped raised), Hold keeps
    /// the last time, Loop wraps. The end is seen each frame (and whenever time or state is read).
    /// </summary>
    public class PlayableDirector : Behaviour
    {
        private readonly PropertyTable<Object, Object> m_Bindings = new PropertyTable<Object, Object>();
        private PlayState m_State = PlayState.Paused;
        private bool m_Playing;
        private double m_Time;
        private float m_Clock;
        private bool m_TimeSet;

        public event Action<PlayableDirector> played;

        public event Action<PlayableDirector> paused;

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }

        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;

        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;

        public bool playOnAwake { get; set; } = true;

        public double initialTime { get; set; }

        public double duration
        {
            get { return playableAsset != null ? playableAsset.duration : 0.0; }
        }

        public PlayState state
        {
            get
            {
                Advance();
                return m_State;
            }
        }

        public double time
        {
            get
            {
                Advance();
                return m_Time;
            }
            set
            {
                m_Time = value;
                m_Clock = Clock;
                m_TimeSet = true;
            }
        }

        /// <summary>Engine message: plays the asset when the object goes live, if set to.</summary>
        private void Awake()
        {
            if (playOnAwake && playableAsset != null)
            {
                Play();
            }
        }

        /// <summary>Engine message, each frame: time moves on, and the end of the asset is acted on.</summary>
        private void Update()
        {
            Advance();
        }

        private float Clock
        {
            get { return timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledTime : Time.time; }
        }

        private void Advance()
        {
            if (m_State != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual)
            {
                return;
            }
            float now = Clock;
            m_Time += now - m_Clock;
            m_Clock = now;
            double length = duration;
            if (m_Time < length)
            {
                return;
            }
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop:
                    m_Time = length > 0.0 ? m_Time % length : 0.0;
                    break;
                case DirectorWrapMode.Hold:
                    m_Time = length;
                    break;
                default:
                    Stop();
                    break;
            }
        }

        public void Play()
        {
            if (playableAsset == null)
            {
                return;
            }
            if (!m_Playing && !m_TimeSet)
            {
                m_Time = initialTime;
            }
            m_TimeSet = false;
            m_Playing = true;
            m_State = PlayState.Playing;
            m_Clock = Clock;
            if (played != null)
            {
                played(this);
            }
        }

        public void Play(PlayableAsset asset)
        {
            if (asset != playableAsset)
            {
                Stop();
            }
            playableAsset = asset;
            Play();
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            extrapolationMode = mode;
            Play(asset);
        }

        public void Pause()
        {
            if (m_State != PlayState.Playing)
            {
                return;
            }
            Advance();
            m_State = PlayState.Paused;
            if (paused != null)
            {
                paused(this);
            }
        }

        public void Stop()
        {
            if (!m_Playing)
            {
                return;
            }
            m_Playing = false;
            m_State = PlayState.Paused;
            m_Time = initialTime;
            m_TimeSet = false;
            if (stopped != null)
            {
                stopped(this);
            }
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null)
            {
                return;
            }
            m_Bindings[key] = value;
        }

        public Object GetGenericBinding(Object key)
        {
            Object value;
            return key != null && m_Bindings.TryGetValue(key, out value) ? value : null;
        }

    }
}
