// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An animator controller: the stand-in knows its clips (for clip lengths, clip infos and
    /// events; each names the state that plays it) and its declared parameters, both lists that a
    /// loader or test may fill (a prefab file: {"fields": {"Clips": [{"fields": {"name": …}}]}}).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> Clips = new List<AnimationClip>();
        internal readonly List<AnimatorControllerParameter> Parameters = new List<AnimatorControllerParameter>();

        protected internal RuntimeAnimatorController()
        {
        }

        public AnimationClip[] animationClips
        {
            get { return Clips.ToArray(); }
        }
    }
}
