// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's audio time. Sound plays in the stand-in's unscaled Time (as in Unity, audio
    /// does not follow Time.timeScale); <see cref="Listener"/> stands still while
    /// <see cref="AudioListener.pause"/> is set.
    /// </summary>
    internal static class AudioClock
    {
        private static readonly object Gate = new object();
        private static bool paused;
        private static double pausedSince;
        private static double pausedTotal;
        private static readonly List<AudioSource> Active = new List<AudioSource>();

        /// <summary>Seconds of the stand-in's unscaled time.</summary>
        internal static double Raw
        {
            get { return Time.unscaledTime; }
        }

        /// <summary>Raw time less the time spent under AudioListener.pause.</summary>
        internal static double Listener
        {
            get
            {
                lock (Gate)
                {
                    double now = Raw;
                    return now - pausedTotal - (paused ? now - pausedSince : 0d);
                }
            }
        }

        internal static bool Paused
        {
            get { return paused; }
            set
            {
                lock (Gate)
                {
                    if (value == paused)
                    {
                        return;
                    }
                    double now = Raw;
                    if (value)
                    {
                        pausedSince = now;
                    }
                    else
                    {
                        pausedTotal += now - pausedSince;
                    }
                    paused = value;
                }
            }
        }

        /// <summary>Back to the start: not paused, no playing source (for the stand-in's reset).</summary>
        internal static void Reset()
        {
            lock (Gate)
            {
                paused = false;
                pausedSince = 0d;
                pausedTotal = 0d;
                Active.Clear();
            }
        }

        /// <summary>Notes a source that has started playing, for the listener's output.</summary>
        internal static void Register(AudioSource source)
        {
            lock (Gate)
            {
                if (!Active.Contains(source))
                {
                    Active.Add(source);
                }
            }
        }

        /// <summary>The sources that are playing now; those that have stopped or gone are dropped.</summary>
        internal static List<AudioSource> Playing()
        {
            lock (Gate)
            {
                Active.RemoveAll(s => s == null || !s.isPlaying);
                return new List<AudioSource>(Active);
            }
        }
    }
}
