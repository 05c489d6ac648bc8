// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A clip of sound that holds its samples: interleaved floats, <see cref="samples"/> frames of
    /// <see cref="channels"/> values each.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        private float[] data = new float[0];
        private int lengthSamples;
        private int channelCount = 1;
        private int sampleRate = 44100;
        private bool isStream;
        private PCMReaderCallback pcmReader;
        private PCMSetPositionCallback pcmSetPosition;
        private AudioDataLoadState state = AudioDataLoadState.Loaded;

        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return sampleRate > 0 ? (float)lengthSamples / sampleRate : 0f; }
        }

        /// <summary>Length in frames (samples per channel).</summary>
        public int samples
        {
            get { return lengthSamples; }
        }

        public int channels
        {
            get { return channelCount; }
        }

        public int frequency
        {
            get { return sampleRate; }
        }

        public AudioDataLoadState loadState
        {
            get { return state; }
        }

        public AudioClipLoadType loadType
        {
            get { return isStream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad; }
        }

        /// <summary>
        /// These three can be set here, unlike Unity, where preloadAudioData, loadInBackground and
        /// ambisonic are read-only and come from the clip's import settings.
        /// </summary>
        public bool preloadAudioData { get; set; } = true;

        public bool loadInBackground { get; set; }

        public bool ambisonic { get; set; }

        public bool LoadAudioData()
        {
            state = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            state = AudioDataLoadState.Unloaded;
            return true;
        }

        /// <summary>
        /// Fills <paramref name="data"/> with interleaved samples from frame
        /// <paramref name="offsetSamples"/> on, wrapping round to the start as Unity does.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null)
            {
                Debug.LogError("AudioClip.GetData: the data array is null.");
                return false;
            }
            if (state != AudioDataLoadState.Loaded)
            {
                Debug.LogError("AudioClip.GetData: the audio data of clip '" + name + "' is not loaded.");
                return false;
            }
            if (isStream && pcmReader != null)
            {
                pcmSetPosition?.Invoke(offsetSamples);
                pcmReader(data);
                return true;
            }
            int total = this.data.Length;
            if (total == 0)
            {
                Array.Clear(data, 0, data.Length);
                return true;
            }
            int start = Wrap((long)offsetSamples * channelCount, total);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(start + i) % total];
            }
            return true;
        }

        /// <summary>
        /// Writes interleaved samples from frame <paramref name="offsetSamples"/> on, wrapping
        /// round to the start.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null)
            {
                Debug.LogError("AudioClip.SetData: the data array is null.");
                return false;
            }
            // Here an offset outside the clip, like a null array above, logs an error and returns
            // false, and an empty array writes nothing and returns true; Unity throws an
            // ArgumentException in each of these cases.
            if (offsetSamples < 0 || offsetSamples >= lengthSamples)
            {
                Debug.LogError("AudioClip.SetData: offsetSamples " + offsetSamples + " is out of range.");
                return false;
            }
            int total = this.data.Length;
            int start = offsetSamples * channelCount;
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(start + i) % total] = data[i];
            }
            return true;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (name == null)
            {
                throw new NullReferenceException();
            }
            if (lengthSamples <= 0)
            {
                Debug.LogError("Length of created clip must be larger than 0");
                return null;
            }
            if (channels <= 0)
            {
                Debug.LogError("Number of channels in created clip must be greater than 0");
                return null;
            }
            if (frequency <= 0)
            {
                Debug.LogError("Frequency in created clip must be greater than 0");
                return null;
            }
            var clip = new AudioClip();
            clip.name = name;
            clip.lengthSamples = lengthSamples;
            clip.channelCount = channels;
            clip.sampleRate = frequency;
            clip.isStream = stream && pcmreadercallback != null;
            clip.pcmReader = pcmreadercallback;
            clip.pcmSetPosition = pcmsetpositioncallback;
            clip.data = new float[(long)lengthSamples * channels];
            if (!clip.isStream && pcmreadercallback != null)
            {
                // A clip that is not streamed reads its whole content through the callback at once.
                pcmsetpositioncallback?.Invoke(0);
                const int chunkFrames = 4096;
                int frame = 0;
                while (frame < lengthSamples)
                {
                    int frames = Math.Min(chunkFrames, lengthSamples - frame);
                    var chunk = new float[frames * channels];
                    pcmreadercallback(chunk);
                    Array.Copy(chunk, 0, clip.data, (long)frame * channels, chunk.Length);
                    frame += frames;
                }
            }
            return clip;
        }

        /// <summary>
        /// The stand-in's silent clip for a sound that is not in the build (Resources and
        /// downloads use it): half a second of silence, mono, 44100 Hz.
        /// </summary>
        internal static AudioClip CreatePlaceholder(string name)
        {
            return Create(name ?? "", 22050, 1, 44100, false);
        }

        /// <summary>Reads a RIFF/WAVE file (8, 16, 24 or 32-bit PCM, 32-bit float) into a clip, or null.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            return WavReader.Read(name, bytes);
        }

        /// <summary>The interleaved value at frame <paramref name="frame"/> and channel <paramref name="channel"/>.</summary>
        internal float SampleAt(long frame, int channel)
        {
            if (data.Length == 0 || frame < 0 || frame >= lengthSamples)
            {
                return 0f;
            }
            return data[frame * channelCount + Math.Min(channel, channelCount - 1)];
        }

        private static int Wrap(long index, int total)
        {
            long r = index % total;
            return (int)(r < 0 ? r + total : r);
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2,
    }
}
