// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// A timeline: a list of tracks. Its duration is the end of its last track, or the fixed
    /// length when durationMode says so; its outputs are its tracks' outputs.
    /// </summary>
    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode
        {
            BasedOnClips = 0,
            FixedLength = 1,
        }

        internal readonly List<TrackAsset> Tracks = new List<TrackAsset>();

        public DurationMode durationMode { get; set; } = DurationMode.BasedOnClips;

        public double fixedDuration { get; set; }

        public override double duration
        {
            get
            {
                if (durationMode == DurationMode.FixedLength)
                {
                    return fixedDuration;
                }
                double end = 0.0;
                foreach (TrackAsset track in Tracks)
                {
                    if (track != null && track.End > end)
                    {
                        end = track.End;
                    }
                }
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (TrackAsset track in Tracks)
                {
                    if (track == null)
                    {
                        continue;
                    }
                    foreach (PlayableBinding binding in track.outputs)
                    {
                        yield return binding;
                    }
                }
            }
        }

    }
}
