// Stand-in for the WaveLoader plug-in: not its code. Written from the game's callers.
using System;
using System.Text;
using UnityEngine;

namespace WaveLoader
{
	/// <summary>
	/// Reads a RIFF WAVE file (PCM of 8, 16, 24 or 32 bits, or 32-bit float) into an AudioClip.
	/// </summary>
	public static class WaveLoader
	{
		private const int FORMAT_PCM = 1;
		private const int FORMAT_FLOAT = 3;
		private const int FORMAT_EXTENSIBLE = 0xFFFE;

		/// <summary>
		/// The clip is named name and holds the file's samples, channels interleaved, in -1..1.
		/// Throws FormatException for data that is no wave file or in a format it does not read.
		/// </summary>
		public static AudioClip LoadWaveToAudioClip(byte[] data, string name)
		{
			if (data == null || data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
				throw new FormatException(name + " is not a wave file");

			int format = 0, channels = 0, frequency = 0, bits = 0;
			int dataStart = -1, dataLength = 0;
			int pos = 12;
			// Chunks: "fmt " gives the format, "data" the samples; others are skipped. Chunks are
			// padded to an even length.
			while (pos + 8 <= data.Length)
			{
				string id = Encoding.ASCII.GetString(data, pos, 4);
				int size = BitConverter.ToInt32(data, pos + 4);
				int body = pos + 8;
				if (id == "fmt ")
				{
					format = BitConverter.ToUInt16(data, body);
					channels = BitConverter.ToUInt16(data, body + 2);
					frequency = BitConverter.ToInt32(data, body + 4);
					bits = BitConverter.ToUInt16(data, body + 14);
					// WAVE_FORMAT_EXTENSIBLE names the real format in its sub-format's first two bytes.
					if (format == FORMAT_EXTENSIBLE && size >= 26)
						format = BitConverter.ToUInt16(data, body + 24);
				}
				else if (id == "data")
				{
					dataStart = body;
					dataLength = Math.Min(size, data.Length - body);
					break;
				}
				pos = body + size + (size & 1);
			}

			if (dataStart < 0 || channels <= 0 || frequency <= 0)
				throw new FormatException(name + ": wave file without format or data");
			if (!(format == FORMAT_PCM && (bits == 8 || bits == 16 || bits == 24 || bits == 32)) && !(format == FORMAT_FLOAT && bits == 32))
				throw new FormatException(name + ": wave format " + format + " with " + bits + " bits is not read");

			int bytesPerSample = bits / 8;
			int sampleCount = dataLength / bytesPerSample;
			float[] samples = new float[sampleCount];
			for (int i = 0; i < sampleCount; i++)
			{
				int p = dataStart + i * bytesPerSample;
				switch (bits)
				{
				case 8:
					// 8-bit samples are unsigned, centred on 128.
					samples[i] = (data[p] - 128) / 128f;
					break;
				case 16:
					samples[i] = BitConverter.ToInt16(data, p) / 32768f;
					break;
				case 24:
					samples[i] = ((data[p] | (data[p + 1] << 8) | ((sbyte)data[p + 2] << 16))) / 8388608f;
					break;
				default:
					samples[i] = format == FORMAT_FLOAT ? BitConverter.ToSingle(data, p) : BitConverter.ToInt32(data, p) / 2147483648f;
					break;
				}
			}

			AudioClip clip = AudioClip.Create(name, sampleCount / channels, channels, frequency, false);
			clip.SetData(samples, 0);
			return clip;
		}
	}
}
