// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// A mixer: named groups (paths from "Master"), snapshots and the exposed float parameters,
    /// whose values it keeps. It mixes nothing. A placeholder mixer (one whose asset the build does
    /// not hold) makes a group or snapshot when one is first asked for by name.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly bool placeholder;
        private AudioMixerSnapshot[] transitionSnapshots = new AudioMixerSnapshot[0];
        private float[] transitionWeights = new float[0];

        /// <summary>A mixer with the given group paths ("Master", "Master/Effects", …) and snapshot names.</summary>
        internal AudioMixer(string name, IEnumerable<string> groupPaths, IEnumerable<string> snapshotNames)
            : this(name, groupPaths, snapshotNames, false)
        {
        }

        private AudioMixer(string name, IEnumerable<string> groupPaths, IEnumerable<string> snapshotNames, bool placeholder)
        {
            this.name = name ?? "";
            this.placeholder = placeholder;
            foreach (string path in groupPaths ?? new string[0])
            {
                groups.Add(new AudioMixerGroup(this, path));
            }
            if (groups.Count == 0)
            {
                groups.Add(new AudioMixerGroup(this, "Master"));
            }
            foreach (string snapshot in snapshotNames ?? new string[0])
            {
                snapshots.Add(new AudioMixerSnapshot(this, snapshot));
            }
            if (snapshots.Count == 0)
            {
                snapshots.Add(new AudioMixerSnapshot(this, "Snapshot"));
            }
            transitionSnapshots = new[] { snapshots[0] };
            transitionWeights = new[] { 1f };
        }

        /// <summary>The stand-in's mixer for a mixer asset that the build does not hold.</summary>
        internal static AudioMixer CreatePlaceholder(string name)
        {
            return new AudioMixer(name, new[] { "Master" }, new[] { "Default" }, true);
        }

        /// <summary>The groups whose path contains <paramref name="subPath"/> (all for an empty one).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in groups)
            {
                if (string.IsNullOrEmpty(subPath) || group.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found.Add(group);
                }
            }
            if (found.Count == 0 && placeholder)
            {
                var group = new AudioMixerGroup(this, "Master/" + subPath);
                groups.Add(group);
                found.Add(group);
            }
            return found.ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (AudioMixerSnapshot snapshot in snapshots)
            {
                if (snapshot.name == name)
                {
                    return snapshot;
                }
            }
            if (placeholder && !string.IsNullOrEmpty(name))
            {
                var snapshot = new AudioMixerSnapshot(this, name);
                snapshots.Add(snapshot);
                return snapshot;
            }
            return null;
        }

        /// <summary>Sets an exposed parameter; the value is kept for GetFloat.</summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            parameters[name] = value;
            return true;
        }

        /// <summary>The value last set for the parameter; false (and 0) for one never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (name != null && parameters.TryGetValue(name, out value))
            {
                return true;
            }
            value = 0f;
            return false;
        }

        /// <summary>Records the blend of snapshots that the mixer moves to; nothing is heard.</summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || weights == null || snapshots.Length != weights.Length)
            {
                throw new ArgumentException("The snapshots and weights arrays must be of the same length.");
            }
            transitionSnapshots = (AudioMixerSnapshot[])snapshots.Clone();
            transitionWeights = (float[])weights.Clone();
        }
    }
}
