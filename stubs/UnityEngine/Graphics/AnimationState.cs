// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>
    /// One clip in an Animation component, with its playback: it plays from the time it was
    /// started (Time.time) at its speed, and a clip that does not loop ends after its length.
    /// </summary>
    public sealed class AnimationState
    {
        private float m_Time;
        private float m_StartedAt;
        private bool m_Running;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            Owner = owner;
            this.clip = clip;
            this.name = name;
            wrapMode = clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode;
        }

        internal Animation Owner { get; }

        public AnimationClip clip { get; }

        public string name { get; set; }

        public float speed { get; set; } = 1f;

        public float weight { get; set; } = 1f;

        public int layer { get; set; }

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        /// <summary>Playing (or queued to play) and not yet at its end.</summary>
        public bool enabled
        {
            get
            {
                if (m_Running && !Loops && Time.time >= m_StartedAt && time >= length && speed >= 0f)
                {
                    m_Time = length;
                    m_Running = false;
                    Finished = true;
                }
                return m_Running;
            }
            set
            {
                if (value && !m_Running)
                {
                    m_StartedAt = Time.time;
                    m_Running = true;
                }
                else if (!value && m_Running)
                {
                    m_Time = time;
                    m_Running = false;
                }
            }
        }

        internal bool Finished { get; set; }

        private bool Loops
        {
            get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever; }
        }

        public float time
        {
            get
            {
                if (!m_Running)
                {
                    return m_Time;
                }
                float elapsed = Time.time - m_StartedAt;
                return elapsed < 0f ? m_Time : m_Time + elapsed * speed;
            }
            set
            {
                m_Time = value;
                m_StartedAt = Time.time;
            }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        /// <summary>Starts at the given time (a queued state starts when the states before it end).</summary>
        internal void StartAt(float startTime)
        {
            m_Time = 0f;
            m_StartedAt = startTime;
            m_Running = true;
            Finished = false;
        }

        /// <summary>When this state will end if nothing stops it (infinity when it loops).</summary>
        internal float EndsAt
        {
            get
            {
                if (!m_Running)
                {
                    return Time.time;
                }
                if (Loops || speed <= 0f)
                {
                    return float.PositiveInfinity;
                }
                return m_StartedAt + (length - m_Time) / speed;
            }
        }

        internal void Halt()
        {
            m_Running = false;
            m_Time = 0f;
        }
    }
}
