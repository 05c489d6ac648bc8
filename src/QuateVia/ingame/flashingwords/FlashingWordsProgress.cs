/*
 * Keeps flashing-words progress for one word length at a time: a presentation time plus a single
 * ContentProgress record. GetContentProgress swaps in a fresh zeroed record whenever a different
 * word length is asked for, so stats for the previous length are dropped. SerializeToBytes and
 * DeserializeFromBytes share one fixed field order that both must keep in step, and progressName
 * is only logged, never stored.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.ingame.flashingwords {
    public class FlashingWordsProgress  {

        private const byte BIN_VERSION = 0;
		public string progressName;

		public float currentPresentationTime;
		
		public ContentProgress currentProgress = new ContentProgress();

		
		public FlashingWordsProgress()  {
		}

		
		public void PrintState() {
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("FlashingWords PROGRESS ({0}):\n", progressName);
			sb.AppendFormat(" - current presentation time: {0}\n", currentPresentationTime);
			sb.AppendLine(" - Current word length progress:");
			sb.AppendFormat("   -- {0}: levels played:{1}, best result:{2}, levels in row without new record: [{3}]\n", 
				currentProgress.wordLength, currentProgress.levelsPlayed, currentProgress.bestResult, currentProgress.levelsWithoutNewRecord);
			Debug.Log(sb.ToString());
		}
		
		
		public ContentProgress GetContentProgress(int wordLength) {
			// Asking for length 6 while length 5 is stored returns a new record with levelsPlayed
			// 0 and bestResult 0, while asking for 5 again returns the same object.
			if(currentProgress == null || currentProgress.wordLength != wordLength) {
				currentProgress = new ContentProgress();
				currentProgress.wordLength = wordLength;
			}
			return currentProgress;
		}
		
		
		public byte[] SerializeToBytes() {
			using (var memoryStream = new MemoryStream()) {
				using (var binaryWriter = new BinaryWriter(memoryStream)) {
					// The layout is 21 bytes: the version byte, then float, int, int, float, int,
					// each four bytes.
					binaryWriter.Write(BIN_VERSION);
					binaryWriter.Write(currentPresentationTime);
					binaryWriter.Write(currentProgress.wordLength);
					binaryWriter.Write(currentProgress.levelsPlayed);
					binaryWriter.Write(currentProgress.bestResult);
					binaryWriter.Write(currentProgress.levelsWithoutNewRecord);
				}
		
				// This runs after disposing the writer has flushed it, and MemoryStream.ToArray
				// still works on the closed stream.
				return memoryStream.ToArray();
			}
		}
		
		
		public void DeserializeFromBytes(byte[] data) {
			// Null or empty input leaves every field as it was.
			if(data == null || data.Length <= 0)  return;
		
			using (var memoryStream = new MemoryStream(data)) {
				using (var binaryReader = new BinaryReader(memoryStream)) {
					// Read first bin version
					binaryReader.ReadByte();
		
					currentPresentationTime = binaryReader.ReadSingle();
					// Values go into the existing currentProgress object rather than a new one.
					currentProgress.wordLength = binaryReader.ReadInt32();
					currentProgress.levelsPlayed = binaryReader.ReadInt32();
					currentProgress.bestResult = binaryReader.ReadSingle();
					currentProgress.levelsWithoutNewRecord = binaryReader.ReadInt32();
				}
			}
		}
		

		
		public class ContentProgress {
			public int wordLength;
			public int levelsPlayed;
			public float bestResult;
			public int levelsWithoutNewRecord;
		}

    }

}
