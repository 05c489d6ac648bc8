/*
 * Holds the SoundAssembly phase progress and converts it to and from a compact binary form. The
 * layout is a version byte, a phase byte, two 16-bit counters (in phase, then in row) and a 32-bit
 * pause in milliseconds.
 */
using QuateVia.adaptation;

using System.IO;
using UnityEngine;

namespace QuateVia.ingame.soundassembly
{
	public class SoundAssemblyProgress
	{
		const byte BIN_VERSION = 0;

		public int correctAnswersInRow;
		public SoundAssemblyAdaptation.AdaptationPhase currentPhase = SoundAssemblyAdaptation.AdaptationPhase.WholeWords;
		public int correctAnswersInPhase;

		/// <summary>
		/// Default equals the syllable-phase starting pause.
		/// </summary>
		public int pauseMilliseconds = 100;

		public void PrintState()
		{
			var builder = new System.Text.StringBuilder();
			builder.Append("<color=yellow>SoundAssembly PROGRESS\n  Current phase: ");
			builder.Append(currentPhase.ToString());
			builder.Append(", pause between parts: ");
			builder.Append(pauseMilliseconds);
			builder.Append(" ms");
			builder.AppendFormat(", correct answers, in row: {0}, total during phase: {1}</color>", correctAnswersInRow, correctAnswersInPhase);
			Debug.Log(builder.ToString());
		}

		public byte[] SerializeToBytes()
		{
			using (var memory = new MemoryStream())
			{
				using (var bin = new BinaryWriter(memory))
				{
					bin.Write(BIN_VERSION);
					bin.Write((byte)currentPhase);

					// Counters are truncated to 16 bits on write.
					bin.Write((short)correctAnswersInPhase);
					bin.Write((short)correctAnswersInRow);

					bin.Write(pauseMilliseconds);
				}
				return memory.ToArray();
			}
		}

		public void DeserializeFromBytes(byte[] data)
		{
			// Null or empty data leaves the current values as they are.
			if (data == null || data.Length <= 0)
			{
				return;
			}
			using (var memory = new MemoryStream(data))
			{
				using (var bin = new BinaryReader(memory))
				{
					// The version byte is read only to advance the stream.
					bin.ReadByte();
					currentPhase = (SoundAssemblyAdaptation.AdaptationPhase)bin.ReadByte();

					correctAnswersInPhase = bin.ReadInt16();
					correctAnswersInRow = bin.ReadInt16();

					pauseMilliseconds = bin.ReadInt32();

					// The saved streak is read to keep the layout aligned, then discarded, so each
					// session starts a fresh streak.
					correctAnswersInRow = 0;
				}
			}
		}
	}
}
