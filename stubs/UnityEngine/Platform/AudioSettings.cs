// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    public sealed class AudioSettings
    {
        /// <summary>The audio system's clock in seconds: the stand-in's unscaled time.</summary>
        public static double dspTime
        {
            get { return AudioClock.Raw; }
        }

        public static int outputSampleRate
        {
            get { return 48000; }
        }
    }
}
