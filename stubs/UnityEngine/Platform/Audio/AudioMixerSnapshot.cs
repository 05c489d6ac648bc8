// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name ?? "";
        }

        public AudioMixer audioMixer { get; }

        public void TransitionTo(float timeToReach)
        {
            // The blend is only recorded and timeToReach is ignored, unlike Unity, which fades the
            // mix over that time.
            audioMixer.TransitionToSnapshots(new[] { this }, new[] { 1f }, timeToReach);
        }
    }
}
