// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Plays a clip in the stand-in's audio time (see <see cref="AudioClock"/>): the play position
    /// advances with the unscaled Time at the rate of <see cref="pitch"/>, and a clip that is not
    /// looped stops when its length has passed. The state is worked out whenever it is read, so no
    /// frame hook is needed.
    /// </summary>
    public sealed class AudioSource : AudioBehaviour
    {
        private struct OneShot
        {
            public AudioClip clip;
            public float volumeScale;
            public float rate;
            public double start;
        }

        // The settings, as a prefab or Instantiate copies them.
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_IgnoreListenerPause;
        [SerializeField] private int m_Priority = 128;
        [SerializeField] private float m_PanStereo;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_Spread;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;
        [SerializeField] private AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;

        // While the clip plays (mainActive), the clip position anchorPosition (seconds) is reached
        // at clock anchorClock (which lies ahead while a delayed start waits); from there it
        // advances at the pitch. Pause stops the source's clock at pausedAt.
        private bool mainActive;
        private bool paused;
        private double anchorPosition;
        private double anchorClock;
        private double pausedAt;
        private double stoppedPosition;
        private List<OneShot> oneShots = new List<OneShot>();

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(value, m_Clip))
                {
                    // A new clip stops the old one and starts from its beginning.
                    mainActive = false;
                    stoppedPosition = 0d;
                    m_Clip = value;
                }
            }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_OutputAudioMixerGroup; }
            set { m_OutputAudioMixerGroup = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                double now = Now;
                if (mainActive && now >= anchorClock)
                {
                    anchorPosition = PositionAt(now);
                    anchorClock = now;
                }
                m_Pitch = Mathf.Clamp(value, -3f, 3f);
            }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public bool ignoreListenerPause
        {
            get { return m_IgnoreListenerPause; }
            set { m_IgnoreListenerPause = value; }
        }

        public int priority
        {
            get { return m_Priority; }
            set { m_Priority = Mathf.Clamp(value, 0, 256); }
        }

        public float panStereo
        {
            get { return m_PanStereo; }
            set { m_PanStereo = Mathf.Clamp(value, -1f, 1f); }
        }

        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = Mathf.Clamp01(value); }
        }

        public float spread
        {
            get { return m_Spread; }
            set { m_Spread = Mathf.Clamp(value, 0f, 360f); }
        }

        public float minDistance
        {
            get { return m_MinDistance; }
            set { m_MinDistance = Mathf.Max(0f, value); }
        }

        public float maxDistance
        {
            get { return m_MaxDistance; }
            set { m_MaxDistance = Mathf.Max(m_MinDistance, value); }
        }

        public AudioRolloffMode rolloffMode
        {
            get { return m_RolloffMode; }
            set { m_RolloffMode = value; }
        }

        /// <summary>True from Play (or a delayed start) until the clip's length has passed, and while one-shots sound.</summary>
        public bool isPlaying
        {
            get
            {
                Refresh();
                if (paused || (!ignoreListenerPause && AudioClock.Paused))
                {
                    return false;
                }
                return mainActive || oneShots.Count > 0;
            }
        }

        /// <summary>The play position in seconds.</summary>
        public float time
        {
            get
            {
                return (float)CurrentPosition();
            }
            set
            {
                SetPosition(value);
            }
        }

        /// <summary>The play position in frames of the clip.</summary>
        public int timeSamples
        {
            get { return m_Clip != null ? (int)Math.Floor(CurrentPosition() * m_Clip.frequency + 1e-6) : 0; }
            set
            {
                if (m_Clip != null)
                {
                    SetPosition((double)value / m_Clip.frequency);
                }
            }
        }

        public void Play()
        {
            StartAt(Clock);
        }

        public void PlayDelayed(float delay)
        {
            StartAt(Clock + Math.Max(0f, delay));
        }

        /// <summary>Starts at <paramref name="time"/> on the <see cref="AudioSettings.dspTime"/> clock.</summary>
        public void PlayScheduled(double time)
        {
            StartAt(Clock + Math.Max(0d, time - AudioClock.Raw));
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay())
            {
                return;
            }
            oneShots.Add(new OneShot { clip = clip, volumeScale = volumeScale, rate = Math.Abs(m_Pitch), start = Now });
            AudioClock.Register(this);
        }

        public void Stop()
        {
            mainActive = false;
            paused = false;
            stoppedPosition = 0d;
            oneShots.Clear();
        }

        public void Pause()
        {
            Refresh();
            if (!paused && (mainActive || oneShots.Count > 0))
            {
                pausedAt = Clock;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                double shift = Clock - pausedAt;
                anchorClock += shift;
                for (int i = 0; i < oneShots.Count; i++)
                {
                    OneShot shot = oneShots[i];
                    shot.start += shift;
                    oneShots[i] = shot;
                }
                paused = false;
                AudioClock.Register(this);
            }
        }

        /// <summary>
        /// The last samples.Length values of one channel that this source has played: the clip's
        /// samples up to the play position times the volume, plus the one-shots; zeros when silent.
        /// </summary>
        public void GetOutputData(float[] samples, int channel)
        {
            if (samples == null)
            {
                throw new ArgumentNullException(nameof(samples));
            }
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || mute)
            {
                return;
            }
            double now = Now;
            if (mainActive && now >= anchorClock)
            {
                Mix(samples, m_Clip, PositionAt(now), channel, m_Volume, loop);
            }
            foreach (OneShot shot in oneShots)
            {
                Mix(samples, shot.clip, (now - shot.start) * shot.rate, channel, m_Volume * shot.volumeScale, false);
            }
        }

        /// <summary>
        /// The magnitude spectrum (samples.Length bins, a power of two from 64 to 8192) of the last
        /// 2 × samples.Length output values, through the given window.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (samples == null)
            {
                throw new ArgumentNullException(nameof(samples));
            }
            int n = samples.Length;
            if (n < 64 || n > 8192 || (n & (n - 1)) != 0)
            {
                Debug.LogError("Length of the spectrum array must be a power of two between 64 and 8192.");
                return;
            }
            var output = new float[2 * n];
            GetOutputData(output, channel);
            Spectrum.Compute(output, samples, window);
        }

        /// <summary>
        /// Sent by the frame loop when the component becomes active and enabled (after Instantiate
        /// too): the playing state starts afresh, and the clip plays if playOnAwake is set.
        /// </summary>
        private void OnEnable()
        {
            mainActive = false;
            paused = false;
            stoppedPosition = 0d;
            oneShots = new List<OneShot>();
            if (m_PlayOnAwake && m_Clip != null)
            {
                Play();
            }
        }

        /// <summary>A disabled or deactivated source stops.</summary>
        private void OnDisable()
        {
            Stop();
        }

        private double CurrentPosition()
        {
            Refresh();
            return mainActive ? PositionAt(Now) : stoppedPosition;
        }

        private void SetPosition(double seconds)
        {
            Refresh();
            double length = m_Clip != null ? m_Clip.length : 0d;
            double position = Math.Max(0d, Math.Min(seconds, length));
            if (mainActive)
            {
                double now = Now;
                anchorPosition = position;
                if (now > anchorClock)
                {
                    anchorClock = now;
                }
            }
            else
            {
                stoppedPosition = position;
            }
        }

        private double Clock
        {
            get { return ignoreListenerPause ? AudioClock.Raw : AudioClock.Listener; }
        }

        /// <summary>The source's clock: stands still while the source is paused.</summary>
        private double Now
        {
            get { return paused ? pausedAt : Clock; }
        }

        private bool CanPlay()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return false;
            }
            return true;
        }

        private void StartAt(double startClock)
        {
            if (!CanPlay())
            {
                return;
            }
            Refresh();
            double from = mainActive ? 0d : stoppedPosition;
            stoppedPosition = 0d;
            if (paused)
            {
                UnPause();
                startClock = Math.Max(startClock, Clock);
            }
            if (m_Clip == null)
            {
                mainActive = false;
                return;
            }
            mainActive = true;
            anchorPosition = from;
            anchorClock = startClock;
            AudioClock.Register(this);
        }

        /// <summary>The clip position (seconds) at clock <paramref name="now"/> while playing.</summary>
        private double PositionAt(double now)
        {
            if (now <= anchorClock)
            {
                return anchorPosition;
            }
            double position = anchorPosition + (now - anchorClock) * Math.Abs(m_Pitch);
            double length = m_Clip != null ? m_Clip.length : 0d;
            if (length <= 0d)
            {
                return 0d;
            }
            if (loop)
            {
                return position % length;
            }
            return Math.Min(position, length);
        }

        /// <summary>Ends what has run its length: the clip (unless looped) and the one-shots.</summary>
        private void Refresh()
        {
            double now = Now;
            if (oneShots.Count > 0)
            {
                oneShots.RemoveAll(s => s.rate > 0f && (now - s.start) * s.rate >= s.clip.length);
            }
            if (mainActive)
            {
                bool clipDone = m_Clip == null
                    || (!loop && now > anchorClock && anchorPosition + (now - anchorClock) * Math.Abs(m_Pitch) >= m_Clip.length);
                if (clipDone)
                {
                    mainActive = false;
                    stoppedPosition = 0d;
                }
            }
            if (!mainActive && oneShots.Count == 0)
            {
                paused = false;
            }
        }

        private static void Mix(float[] samples, AudioClip clip, double position, int channel, float gain, bool wrap)
        {
            if (clip == null || clip.samples == 0)
            {
                return;
            }
            long end = (long)Math.Floor(position * clip.frequency);
            int n = samples.Length;
            for (int i = 0; i < n; i++)
            {
                long frame = end - n + i;
                if (wrap)
                {
                    frame %= clip.samples;
                    if (frame < 0)
                    {
                        frame += clip.samples;
                    }
                }
                samples[i] += clip.SampleAt(frame, channel) * gain;
            }
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5,
    }
}
