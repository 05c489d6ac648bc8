// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>Decodes RIFF/WAVE bytes into an <see cref="AudioClip"/> for the stand-in's loaders.</summary>
    internal static class WavReader
    {
        internal static AudioClip Read(string name, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return null;
            }
            int format = 0, channels = 0, rate = 0, bits = 0;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (size < 0 || body + size > bytes.Length)
                {
                    size = bytes.Length - body;
                }
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                    if (format == 0xFFFE && size >= 26)
                    {
                        format = BitConverter.ToUInt16(bytes, body + 24);
                    }
                }
                else if (id == "data" && channels > 0 && rate > 0 && bits > 0)
                {
                    int bytesPerValue = bits / 8;
                    int values = size / bytesPerValue;
                    int frames = values / channels;
                    if (frames <= 0)
                    {
                        return null;
                    }
                    var samples = new float[frames * channels];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        samples[i] = Decode(bytes, body + i * bytesPerValue, format, bits);
                    }
                    AudioClip clip = AudioClip.Create(name ?? "", frames, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }

        private static float Decode(byte[] b, int i, int format, int bits)
        {
            if (format == 3 && bits == 32)
            {
                return BitConverter.ToSingle(b, i);
            }
            switch (bits)
            {
                case 8:
                    return (b[i] - 128) / 128f;
                case 16:
                    return BitConverter.ToInt16(b, i) / 32768f;
                case 24:
                    return ((b[i] << 8 | b[i + 1] << 16 | b[i + 2] << 24) >> 8) / 8388608f;
                case 32:
                    return BitConverter.ToInt32(b, i) / 2147483648f;
                default:
                    return 0f;
            }
        }
    }
}
