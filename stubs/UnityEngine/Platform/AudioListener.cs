// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The ear of the scene. <see cref="pause"/> stops the sound clock of every source that does not
    /// ignore it; <see cref="GetOutputData"/> gives the mix of the playing sources.
    /// </summary>
    public sealed class AudioListener : AudioBehaviour
    {
        private static float masterVolume = 1f;

        public static float volume
        {
            get { return masterVolume; }
            set { masterVolume = value; }
        }

        public static bool pause
        {
            get { return AudioClock.Paused; }
            set { AudioClock.Paused = value; }
        }

        /// <summary>The last samples.Length output samples of one channel: the sum of the playing sources.</summary>
        public static void GetOutputData(float[] samples, int channel)
        {
            if (samples == null)
            {
                throw new ArgumentNullException(nameof(samples));
            }
            Array.Clear(samples, 0, samples.Length);
            if (AudioClock.Paused)
            {
                return;
            }
            var part = new float[samples.Length];
            foreach (AudioSource source in AudioClock.Playing())
            {
                source.GetOutputData(part, channel);
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] += part[i] * masterVolume;
                }
            }
        }
    }
}
