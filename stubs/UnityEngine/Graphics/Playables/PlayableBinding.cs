// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;

namespace UnityEngine.Playables
{
    /// <summary>An output of a playable asset: what it drives (a track) and the type it binds to.</summary>
    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];

        private readonly string m_StreamName;
        private readonly Object m_SourceObject;
        private readonly Type m_OutputTargetType;

        internal PlayableBinding(string streamName, Object sourceObject, Type outputTargetType)
        {
            m_StreamName = streamName;
            m_SourceObject = sourceObject;
            m_OutputTargetType = outputTargetType;
        }

        public string streamName
        {
            get { return m_StreamName; }
        }

        public Object sourceObject
        {
            get { return m_SourceObject; }
        }

        public Type outputTargetType
        {
            get { return m_OutputTargetType; }
        }
    }
}
