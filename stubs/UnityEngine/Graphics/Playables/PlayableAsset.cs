// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>An asset that a PlayableDirector plays, with its duration and output bindings.</summary>
    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>The length in seconds (0 for an asset that holds nothing).</summary>
        public virtual double duration
        {
            get { return 0.0; }
        }

        public virtual IEnumerable<PlayableBinding> outputs
        {
            get { return new PlayableBinding[0]; }
        }
    }
}
