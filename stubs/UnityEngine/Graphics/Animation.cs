// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The legacy animation component: it holds named clip states and plays them in time (no
    /// pose is changed). isPlaying is true from Play until the clip's length has passed (a clip
    /// that loops plays until Stop); PlayQueued starts a state when the playing ones end.
    /// </summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private AnimationClip m_Clip;

        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value != null && Find(value.name) == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public bool playAutomatically { get; set; } = true;

        public WrapMode wrapMode { get; set; } = WrapMode.Default;

        /// <summary>Engine message: plays the default clip when enabled, if set to play automatically.</summary>
        private void OnEnable()
        {
            if (playAutomatically && m_Clip != null)
            {
                Play(m_Clip.name, PlayMode.StopSameLayer);
            }
        }

        /// <summary>The state of the clip with that name, or null when there is none.</summary>
        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        private AnimationState Find(string name)
        {
            foreach (AnimationState state in m_States)
            {
                if (state.name == name)
                {
                    return state;
                }
            }
            return null;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in m_States)
                {
                    if (state.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = Find(name);
            return state != null && state.enabled;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                return;
            }
            AnimationState existing = Find(newName);
            if (existing != null)
            {
                m_States.Remove(existing);
            }
            m_States.Add(new AnimationState(this, clip, newName));
        }

        public bool Play(PlayMode mode = PlayMode.StopSameLayer)
        {
            if (m_Clip == null)
            {
                return false;
            }
            return Play(m_Clip.name, mode);
        }

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = Find(animation);
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\n"
                    + "Please attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
                return false;
            }
            foreach (AnimationState other in m_States)
            {
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
                {
                    other.Halt();
                }
            }
            // Play continues a state that is playing, or starts it where its time stands.
            if (!state.enabled)
            {
                if (state.Finished)
                {
                    state.time = 0f;
                }
                state.enabled = true;
            }
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            // fadeLength is ignored here: the state plays at full weight at once, and the other
            // states stop at once, where Unity fades the new state in and the others out over
            // fadeLength seconds.
            Play(animation, mode);
        }

        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers,
            PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState source = Find(animation);
            if (source == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be queued because it couldn't be found!");
                return null;
            }
            float start = Time.time;
            if (queue == QueueMode.CompleteOthers)
            {
                foreach (AnimationState state in m_States)
                {
                    if (state.enabled)
                    {
                        start = Mathf.Max(start, state.EndsAt);
                    }
                }
            }
            if (float.IsPositiveInfinity(start))
            {
                // Behind a state that loops: it waits for a Stop that this stand-in does not queue.
                return null;
            }
            if (queue == QueueMode.PlayNow)
            {
                foreach (AnimationState state in m_States)
                {
                    if (mode == PlayMode.StopAll || state.layer == source.layer)
                    {
                        state.Halt();
                    }
                }
            }
            AnimationState queued = new AnimationState(this, source.clip, source.name + " - Queued Clone");
            queued.speed = source.speed;
            queued.layer = source.layer;
            queued.wrapMode = source.wrapMode;
            m_States.RemoveAll(state => state.name == queued.name && !state.enabled);
            m_States.Add(queued);
            queued.StartAt(start);
            return queued;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_States)
            {
                state.Halt();
            }
        }

        public void Stop(string name)
        {
            AnimationState state = Find(name);
            if (state != null)
            {
                state.Halt();
            }
        }

        public void Rewind()
        {
            foreach (AnimationState state in m_States)
            {
                state.time = 0f;
            }
        }

        public void Rewind(string name)
        {
            AnimationState state = Find(name);
            if (state != null)
            {
                state.time = 0f;
            }
        }

        /// <summary>Poses nothing: the clips hold no curves.</summary>
        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(m_States).GetEnumerator();
        }
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2,
    }
}
