// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            this.path = path ?? "";
            int slash = this.path.LastIndexOf('/');
            name = slash >= 0 ? this.path.Substring(slash + 1) : this.path;
        }

        public AudioMixer audioMixer { get; }

        /// <summary>The path from the master group, e.g. "Master/Effects".</summary>
        internal string path { get; }
    }
}
