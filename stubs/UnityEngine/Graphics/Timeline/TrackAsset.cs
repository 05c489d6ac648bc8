// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// A track of a timeline: one output named after the track, bound to the type it drives
    /// (Animator, AudioSource, GameObject, …; none for a track that binds nothing), ending at End.
    /// </summary>
    public class TrackAsset : PlayableAsset
    {
        /// <summary>The time in seconds at which the track's last clip ends.</summary>
        internal double End { get; set; }

        /// <summary>The type the track binds to; null when it binds nothing.</summary>
        internal Type BindingType { get; set; }

        public bool muted { get; set; }

        public override double duration
        {
            get { return End; }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return new PlayableBinding(name, this, BindingType); }
        }
    }
}
