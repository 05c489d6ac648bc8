// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An animator without a state machine. It keeps the parameters that the game sets (a
    /// trigger stays set for the frame it was set in, then is used up, as a transition would take
    /// it) and, per layer, the state last given to Play or CrossFade, or a trigger that names a
    /// state of the controller (the base layer enters it). Until then a layer is in the
    /// entry state, named "Idle". A state's normalizedTime is past 1 at once when its clip
    /// length is unknown, and grows with time, so loops that wait for a state to end do end.
    /// Each frame, the events of a state's clip whose time has come are sent to the object's scripts.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>The name of the state a layer is in before anything is played.</summary>
        internal const string EntryStateName = "Idle";

        private readonly PropertyTable<int, float> m_Floats = new PropertyTable<int, float>();
        private readonly PropertyTable<int, int> m_Ints = new PropertyTable<int, int>();
        private readonly PropertyTable<int, bool> m_Bools = new PropertyTable<int, bool>();
        private readonly PropertyTable<int, int> m_Triggers = new PropertyTable<int, int>();
        private readonly PropertyTable<int, string> m_ParameterNames = new PropertyTable<int, string>();
        private readonly PropertyTable<int, AnimatorControllerParameterType> m_ParameterTypes = new PropertyTable<int, AnimatorControllerParameterType>();
        private readonly PropertyTable<int, float> m_LayerWeights = new PropertyTable<int, float>();
        private readonly PropertyTable<int, LayerState> m_States = new PropertyTable<int, LayerState>();
        private float m_ManualTime;

        private sealed class LayerState
        {
            public int FullPathHash;
            public int ShortNameHash;
            public string ShortName;
            public float StartTime;
            public float StartNormalizedTime;
            public float EventTime = -1f;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public Avatar avatar { get; set; }

        public float speed { get; set; } = 1f;

        public bool applyRootMotion { get; set; }

        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;

        public bool fireEvents { get; set; } = true;

        public bool logWarnings { get; set; } = true;

        public bool isInitialized
        {
            get { return isActiveAndEnabled; }
        }

        /// <summary>The parameters set so far (and those the controller declares).</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> result = new List<AnimatorControllerParameter>();
                if (runtimeAnimatorController != null)
                {
                    foreach (AnimatorControllerParameter declared in runtimeAnimatorController.Parameters)
                    {
                        if (!m_ParameterTypes.ContainsKey(declared.nameHash))
                        {
                            result.Add(declared);
                        }
                    }
                }
                foreach (int id in m_ParameterTypes.Keys)
                {
                    string name;
                    m_ParameterNames.TryGetValue(id, out name);
                    AnimatorControllerParameterType type;
                    m_ParameterTypes.TryGetValue(id, out type);
                    AnimatorControllerParameter parameter = new AnimatorControllerParameter();
                    parameter.name = name ?? string.Empty;
                    parameter.NameHash = id;
                    parameter.type = type;
                    result.Add(parameter);
                }
                return result.ToArray();
            }
        }

        /// <summary>The CRC-32 of the name, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        private int Named(string name, AnimatorControllerParameterType type)
        {
            int id = StringToHash(name);
            // Unity ignores a set of a parameter that the controller does not declare, with a
            // warning when logWarnings is on. This stub records any name, so the parameter then
            // appears in parameters.
            m_ParameterNames[id] = name;
            m_ParameterTypes[id] = type;
            return id;
        }

        // --- parameters ---------------------------------------------------------------------------

        public void SetFloat(string name, float value)
        {
            SetFloat(Named(name, AnimatorControllerParameterType.Float), value);
        }


        public void SetFloat(int id, float value)
        {
            m_ParameterTypes[id] = AnimatorControllerParameterType.Float;
            m_Floats[id] = value;
        }


        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            float value;
            return m_Floats.TryGetValue(id, out value) ? value : 0f;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(Named(name, AnimatorControllerParameterType.Int), value);
        }

        public void SetInteger(int id, int value)
        {
            m_ParameterTypes[id] = AnimatorControllerParameterType.Int;
            m_Ints[id] = value;
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            int value;
            return m_Ints.TryGetValue(id, out value) ? value : 0;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(Named(name, AnimatorControllerParameterType.Bool), value);
        }

        public void SetBool(int id, bool value)
        {
            if (!m_Triggers.ContainsKey(id))
            {
                m_ParameterTypes[id] = AnimatorControllerParameterType.Bool;
            }
            m_Bools[id] = value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        /// <summary>For a trigger: true in the frame it was set, used up after.</summary>
        public bool GetBool(int id)
        {
            int frame;
            if (m_Triggers.TryGetValue(id, out frame))
            {
                // Unity keeps a trigger set until a transition uses it or ResetTrigger clears it.
                // Here it reads true only through the frame that set it.
                return Time.frameCount <= frame;
            }
            bool value;
            return m_Bools.TryGetValue(id, out value) && value;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(Named(name, AnimatorControllerParameterType.Trigger));
        }

        public void SetTrigger(int id)
        {
            m_ParameterTypes[id] = AnimatorControllerParameterType.Trigger;
            m_Triggers[id] = Time.frameCount;
            // Unity would reach states through the controller's transitions instead. This stub
            // enters the base-layer state whose clip has the trigger's name, and leaves other
            // layers as they are.
            if (runtimeAnimatorController != null)
            {
                foreach (AnimationClip clip in runtimeAnimatorController.Clips)
                {
                    if (clip != null && StringToHash(clip.name) == id)
                    {
                        Enter(0, clip.name, 0, 0f);
                    }
                }
            }
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            if (m_Triggers.ContainsKey(id))
            {
                m_Triggers[id] = int.MinValue;
            }
        }

        // --- layers -------------------------------------------------------------------------------

        public void SetLayerWeight(int layerIndex, float weight)
        {
            // The weight is stored, but nothing here reads it, so it changes no state or event.
            // Unity blends the layer by it.
            m_LayerWeights[layerIndex] = weight;
        }

        private static string LayerName(int layerIndex)
        {
            return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        }

        // --- states -------------------------------------------------------------------------------

        private float Now
        {
            get { return Time.time + m_ManualTime; }
        }

        private LayerState State(int layer)
        {
            if (layer < 0)
            {
                layer = 0;
            }
            LayerState state;
            if (!m_States.TryGetValue(layer, out state))
            {
                state = MakeState(layer, EntryStateName, 0, 0f);
                m_States[layer] = state;
            }
            return state;
        }

        private LayerState MakeState(int layer, string name, int hash, float normalizedTime)
        {
            LayerState state = new LayerState();
            if (name != null)
            {
                int dot = name.LastIndexOf('.');
                state.ShortName = dot >= 0 ? name.Substring(dot + 1) : name;
                state.ShortNameHash = StringToHash(state.ShortName);
                state.FullPathHash = dot >= 0 ? StringToHash(name) : StringToHash(LayerName(layer) + "." + name);
            }
            else
            {
                state.FullPathHash = hash;
                state.ShortNameHash = hash;
            }
            state.StartTime = Now;
            state.StartNormalizedTime = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            return state;
        }

        private void Enter(int layer, string name, int hash, float normalizedTime)
        {
            // A layer below zero means the base layer here. Unity, given -1, plays the first state
            // of that name or hash in any layer.
            m_States[layer < 0 ? 0 : layer] = MakeState(layer < 0 ? 0 : layer, name, hash, normalizedTime);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Enter(layer, stateName, 0, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Enter(layer, null, stateNameHash, normalizedTime);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            // The transition duration and transition time are ignored, and the state is entered at
            // once. Unity would blend into it over the transition, with IsInTransition true
            // meanwhile.
            Enter(layer, stateName, 0, normalizedTimeOffset);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            Enter(layer, null, stateHashName, normalizedTimeOffset);
        }

        /// <summary>No transitions are run: never in one.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        private AnimationClip ClipOf(LayerState state)
        {
            if (runtimeAnimatorController == null || state.ShortName == null)
            {
                return null;
            }
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
            {
                if (clip != null && clip.name == state.ShortName)
                {
                    return clip;
                }
            }
            return null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState state = State(layerIndex);
            AnimationClip clip = ClipOf(state);
            // Speed scales the whole time since the state started, so changing speed also rescales
            // the time already played. Unity applies speed frame by frame.
            float elapsed = (Now - state.StartTime) * speed;
            float length = clip != null ? clip.length : 0f;
            float normalizedTime = length > 0f
                ? state.StartNormalizedTime + elapsed / length
                : state.StartNormalizedTime + 1f + elapsed;
            return new AnimatorStateInfo(state.FullPathHash, state.ShortNameHash, normalizedTime, length, speed,
                clip != null && clip.IsLooping);
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            return new AnimatorTransitionInfo();
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = ClipOf(State(layerIndex));
            return clip != null ? new[] { new AnimatorClipInfo(clip, 1f) } : new AnimatorClipInfo[0];
        }

        // --- IK (taken, not solved) --------------------------------------------------------------

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
        }

        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
        {
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
        {
        }

        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation)
        {
        }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value)
        {
        }

        public void SetIKRotationWeight(AvatarIKGoal goal, float value)
        {
        }

        // --- evaluation ---------------------------------------------------------------------------

        /// <summary>The frame's message: sends the events of each layer's clip up to the clip's time now.</summary>
        private void Update()
        {
            foreach (int layer in m_States.Keys)
            {
                LayerState state = State(layer);
                AnimationClip clip = ClipOf(state);
                if (clip == null || !fireEvents)
                {
                    continue;
                }
                float time = state.StartNormalizedTime * clip.length + (Now - state.StartTime) * speed;
                foreach (AnimationEvent e in clip.events)
                {
                    if (e.time > state.EventTime && e.time <= time && isActiveAndEnabled)
                    {
                        StandIn.MessageMethods.SendAnimationEvent(gameObject, e);
                    }
                }
                state.EventTime = time;
            }
        }

        /// <summary>Moves the animator's own clock on by deltaTime (the states' time grows).</summary>
        public void Update(float deltaTime)
        {
            // Unity's Update(deltaTime) evaluates the controller and the pose. Here it only adds
            // to the offset that Now reads, so the time of every state already entered, and of its
            // events, moves on by deltaTime.
            m_ManualTime += deltaTime;
        }

        /// <summary>Back to the entry state, with the parameters cleared.</summary>
        public void Rebind()
        {
            m_States.Clear();
            m_Floats.Clear();
            m_Ints.Clear();
            m_Bools.Clear();
            m_Triggers.Clear();
        }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3,
    }
}
