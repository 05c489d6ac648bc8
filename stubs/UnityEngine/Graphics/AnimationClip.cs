// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A clip that holds its length, wrap mode and events; it moves nothing. A new clip is 0
    /// seconds long; a loader or test sets the length through the stand-in's Length.
    /// </summary>
    public sealed class AnimationClip : Object
    {
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip()
        {
            name = string.Empty;
        }

        public float length
        {
            get { return Length; }
        }

        /// <summary>The clip's length in seconds (read-only in Unity's API).</summary>
        internal float Length { get; set; }

        public WrapMode wrapMode { get; set; } = WrapMode.Default;

        public bool legacy { get; set; }

        internal bool IsLooping
        {
            get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; }
        }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set
            {
                m_Events.Clear();
                if (value != null)
                {
                    m_Events.AddRange(value);
                }
                m_Events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>Takes a curve for a property; the stand-in keeps no curves, so nothing moves.</summary>
        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
        }

        /// <summary>Poses nothing: the clip holds no curves.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }
}
