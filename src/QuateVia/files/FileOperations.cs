using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using QuateVia.compression;
using QuateVia.encryption;

namespace QuateVia.files
{
	/// <summary>
	/// Class for generic file operations
	/// </summary>
	public class FileOperations
	{
		/// <summary>
		/// Raised by CheckDiskFullException just before it throws a DiskFullException. The listener
		/// runs synchronously on the thread that hit the failure.
		/// </summary>
		public static event DefaultDelegate DiskFullListener;
		private static readonly char[] splitChars = { '\r', '\n' };

		/// <summary>
		/// The default seed used by encrypt/decrypt operations.
		/// </summary>
		private const int DEFAULT_SEED = 6325361;

		/// <summary>
		/// Sizes above 10 MB (10,485,760 bytes) only log a warning. Sizes above MAX_FILE_SIZE
		/// (104,857,600 bytes) throw.
		/// </summary>
		private const long WARNING_FILE_SIZE = 10 * 1024 * 1024; //10MB
		private const long MAX_FILE_SIZE = 100 * 1024 * 1024; //100MB

		/// <summary>
		/// Debug builds use no flags and other builds compress. Encryption is never part of the
		/// default.
		/// </summary>
		public static FileFlags DefaultFileFlags
		{
			get
			{
				return Game.IsDebugBuild ? FileFlags.None : FileFlags.Compression;
			}
		}

		/// <summary>
		/// Writes a string to a text file in UTF-8.
		/// </summary>
		/// <param name="fileInfo">The target file.</param>
		/// <param name="text">The text.</param>
		public static void WriteTextFile(FileInfo fileInfo, string text)
		{
			if(fileInfo == null) throw new IOException("WriteTextFile - no file parameter");
			if(text == null || text.Length <= 0) throw new IOException(String.Format("WriteTextFile - Cannot write {0}, no text", fileInfo.FullName));
			fileInfo.Refresh();


			if(!fileInfo.Exists)
			{
				DirectoryInfo dir = fileInfo.Directory;
				CreateDirectory(dir);
			}

			// The limit is measured in UTF-16 bytes (two per char), although UTF-8 is written. For
			// example, 6,000,000 ASCII characters count as 12,000,000 bytes and trigger the
			// warning, yet only 6,000,000 bytes reach the disk.
			long byteCount = Encoding.Unicode.GetByteCount(text);
			if (byteCount > WARNING_FILE_SIZE)
			{
				if (byteCount > MAX_FILE_SIZE) throw new IOException(String.Format("WriteTextFile - Cannot write {0}, The string is too big ({1:0.00} MB)", fileInfo.FullName, byteCount / 1024f / 1024f));
				UnityEngine.Debug.LogWarning(String.Format("WriteTextFile - Writing {0}, but the string size is {1:0.00} MB and possibly corrupted", fileInfo.FullName, byteCount/ 1024f / 1024f));

			}
			//Always UTF-8
			byte[] data = Encoding.UTF8.GetBytes(text);
			WriteBinaryFileRaw(fileInfo, data);
		}


		/// <summary>
		/// Reads and return a content of the file as a string
		/// </summary>
		/// <param name="fileInfo">FileInfo instance</param>
		/// <returns>Content of text file as a single .net string</returns>
		public static string ReadTextFile(FileInfo fileInfo)
		{
			if(fileInfo == null) throw new IOException("FileInfo is null");
			fileInfo.Refresh();
			if(!fileInfo.Exists) throw new IOException(String.Format("File {0} does not exist", fileInfo.FullName));
			long fileLength = fileInfo.Length;
			if (fileLength > WARNING_FILE_SIZE)
			{
				if (fileLength > MAX_FILE_SIZE) throw new IOException(String.Format("ReadTextFile - The file {0} is too big ({1:0.00} MB)", fileInfo.FullName, fileLength / 1024f / 1024f));
				UnityEngine.Debug.LogWarning(String.Format("ReadTextFile - The size for file {0} is {1:0.00} MB, possibly corrupted?", fileInfo.FullName, fileLength/ 1024f / 1024f));
			}

			// This is checked after the size limits, so an existing empty file throws instead of
			// returning an empty string.
			if(fileLength <= 0) throw new IOException("File length is 0");
			return File.ReadAllText(fileInfo.FullName, Encoding.UTF8);
		}

		/// <summary>
		/// Writes through a ".tmp" file, then reads the file back and checks its length and that it
		/// is not all zero bytes. Any failure is retried after 100 ms, up to five retries (six
		/// attempts in all). The last failure goes to CheckDiskFullException, which always throws.
		/// Callers leave retryCount at 0.
		/// </summary>
		public static void WriteBinaryFileRaw(FileInfo destinationFile, byte[] binaryData, int retryCount = 0)
		{
			if(destinationFile == null || destinationFile.FullName.Length == 0) throw new IOException("WriteBinaryFileRaw - no file parameter");
			if(binaryData == null || binaryData.Length <= 0) throw new IOException(String.Format("WriteBinaryFileRaw - Cannot write {0}, no data", destinationFile.FullName));

			long binaryDataLength = binaryData.Length;
			if (binaryDataLength > WARNING_FILE_SIZE)
			{
				if (binaryDataLength > MAX_FILE_SIZE) throw new IOException(String.Format("WriteBinaryFileRaw - Cannot write {0}, The data size is too big ({1:0.00} MB)", destinationFile.FullName, binaryDataLength / 1024f / 1024f));
				UnityEngine.Debug.LogWarning(String.Format("WriteBinaryFileRaw - Writing {0}, but the data size is {1:0.00} MB and possibly corrupted", destinationFile.FullName, binaryDataLength/ 1024f / 1024f));
			}

			// Data made only of zero bytes is refused before the disk is touched, except under
			// GameID.Test. AnalysisToolNew only logs it.
			bool allZeroes = true;
			for (int i = 0; i < binaryData.Length; i++)
			{
				if (binaryData[i] != 0)
				{
					allZeroes = false;
					break;
				}
			}
			if (allZeroes && LaunchConfig.Instance.gameID != GameID.Test)
			{
				UnityEngine.Debug.LogError("File to write is all zeroes. Length " + binaryDataLength + ", destfile: " + destinationFile.Name);
				if (LaunchConfig.Instance.gameID != GameID.AnalysisToolNew)
					throw new Exception("File to write is all zeroes. Length " + binaryDataLength);
			}
			try
			{
				destinationFile.Refresh();
				if(!destinationFile.Exists)
				{
					DirectoryInfo dir = destinationFile.Directory;
					CreateDirectory(dir);
				}
				//On iOS and Android platforms, WriteAllBytes does not throw on disk full error but leaves an empty file.
				//We take different action when going to felt the disk full condition -> do a move rather than delete/new copy.

				bool useMoveOrReplace = true;
				// Attempts with retryCount 0 to 3 go through the temporary file. Attempts 4 and 5
				// write in place.
				if (retryCount > 3)
					useMoveOrReplace = false; //If too many retries already, do not risk the operation to fail again. Retain the old file _if_ the file still exists.

				if (useMoveOrReplace)
				{
					try
					{
						FileInfo tmpFile = new FileInfo(destinationFile.FullName + ".tmp");
						File.WriteAllBytes(tmpFile.FullName, binaryData);
						tmpFile.Refresh();
						// MoveOrReplace deletes the destination before moving, so for a moment no
						// file exists under that name.
						MoveOrReplace(tmpFile, destinationFile);
					}
					catch (Exception)
					{
						// Also reached when MoveOrReplace rethrows, for example when the old file
						// could not be deleted and the move found it still there.
						File.WriteAllBytes(destinationFile.FullName, binaryData); //fallback if the fancy method fails
					}
				}
				else
				{
					File.WriteAllBytes(destinationFile.FullName, binaryData);
				}

				// Any mismatch found here throws into the catch below and starts a retry.
				byte[] testReadArray = File.ReadAllBytes(destinationFile.FullName);
                if(testReadArray.Length != binaryData.Length)
                    throw new Exception("Written file is wrong length");
				// Cleared at the first nonzero byte, so it stays true only when every byte read
				// back is zero.
				bool anyZeroes = true;
				for (int i = 0; i < testReadArray.Length; i++)
				{
					if (testReadArray[i] != 0)
					{
						anyZeroes = false;
						break;
					}
				}
				if (anyZeroes && LaunchConfig.Instance.gameID != GameID.Test)
				{
					UnityEngine.Debug.LogError("Written file is all zeroes. Length " + testReadArray.Length);
					if (LaunchConfig.Instance.gameID != GameID.AnalysisToolNew)
						throw new Exception("Written file is all zeroes");
				}


				// Refreshed so the caller's FileInfo reports the new existence and length.
				destinationFile.Refresh();
			}
			catch (System.Exception e)
			{
				// If it failed, wait a short while and try again
				if (retryCount < 5)
				{
					// Blocks the calling thread, so five retries add at least 500 ms.
					Thread.Sleep(100);
					WriteBinaryFileRaw(destinationFile, binaryData, retryCount+1);
				}
				else
				{
					UnityEngine.Debug.LogException(e);
					UnityEngine.Debug.LogError("Error writing "+destinationFile.FullName);
					// Always throws, so the final failure reaches the caller.
					CheckDiskFullException(e);
				}
			}
		}


		/// <summary>
		/// A failed delete is ignored. File.Move then throws because the destination is still
		/// there, and the error goes through CheckDiskFullException back to the caller.
		/// </summary>
		private static void MoveOrReplace(FileInfo source, FileInfo destination)
		{
			try
			{
				try
				{
					destination.Delete();
				}
				catch (Exception) { } //No need to abort if it fails

				DirectoryInfo dir = destination.Directory;
				CreateDirectory(dir);

				File.Move(source.FullName, destination.FullName);
			}
			catch (Exception e)
			{
				CheckDiskFullException(e);
			}

		}

		/// <summary>
		/// Returns as soon as the directory is seen to exist. Exceptions from Create propagate, and
		/// running out of tries only logs.
		/// </summary>
		private static void CreateDirectory(DirectoryInfo dir) 
		{
			for (int i = 0; i < 10; i++) //max 10 tries, in case of directory deletion race conditions
			{
				// From the third try on it waits i*i ms: 4, 9, ... 81 ms, at most 284 ms in total.
				if (i >= 2) Thread.Sleep(i * i); //"sleep sort"
				dir.Refresh();
				if (!dir.Exists) dir.Create();
				else
					return;
			}
			UnityEngine.Debug.Log("Could not create directory " + dir.FullName);
		}

		/// <summary>
		/// Reads and return a content of the file as a byte array
		/// </summary>
		/// <param name="fileInfo">FileInfo instance</param>
		/// <returns>Content of file as bytes</returns>
		public static byte[] ReadBinaryFileRaw(FileInfo fileInfo)
		{
			if(fileInfo == null) throw new IOException("ReadBinaryFileRaw - FileInfo is null");
			fileInfo.Refresh();

			if(!fileInfo.Exists) throw new IOException(String.Format("ReadBinaryFileRaw - File {0} does not exist", fileInfo.FullName));
			long fileLength = fileInfo.Length;
			if (fileLength > WARNING_FILE_SIZE)
			{
				if (fileLength > MAX_FILE_SIZE) throw new IOException(String.Format("ReadBinaryFileRaw - The file {0} is too big ({1:0.00} MB)", fileInfo.FullName, fileLength / 1024f / 1024f));
				UnityEngine.Debug.LogWarning(String.Format("ReadBinaryFileRaw - The size for file {0} is {1:0.00} MB, possibly corrupted?", fileInfo.FullName, fileLength/ 1024f / 1024f));
			}

			if(fileLength <= 0) throw new IOException(String.Format("ReadBinaryFileRaw - File {0} is empty", fileInfo.FullName));
			return File.ReadAllBytes(fileInfo.FullName);
		}

		public static string[] ReadTextLines(FileInfo file, bool trimmed = true)
		{
			string fileText = ReadTextFile(file);
			// trimmed only drops empty entries; it does not strip whitespace. Because '\r' and
			// '\n' split separately, "a\r\nb" gives "a", "", "b" when trimmed is false.
			string[] lines = fileText.Split(splitChars, trimmed ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
			return lines;
		}

		/// <summary>
		/// Deletes the specified directories. All files and sub directories are deleted.
		/// </summary>
		/// <param name="deleteRoot">remove request directories as well as the contained data?</param>
		/// <param name="dirs">Directories to remove.</param>
		public static void DelTree(bool deleteRoot, params DirectoryInfo[] dirs)
		{
			// Missing directories are skipped. This also covers subdirectories already removed by
			// an earlier recursive call.
			foreach(DirectoryInfo dir in dirs)
			{
				dir.Refresh();
				if(!dir.Exists) continue;

				FileInfo[] files = dir.GetFiles("*", SearchOption.AllDirectories);
				foreach(FileInfo file in files)
				{
					file.Delete();
				}

				// AllDirectories lists every nested level, so deeper directories can be visited
				// more than once. Those already deleted fail the Exists check above.
				DirectoryInfo[] subdirs = dir.GetDirectories("*", SearchOption.AllDirectories);
				DelTree(true, subdirs); //get also subdirectory files
				if(deleteRoot)
				{
					dir.Delete(true); //true == that means that everything beneath it will be removed
				}
			}
		}

		/// <summary>
		/// Unlike ReadTextLines, trimmed defaults to false here. When set, it also drops
		/// whitespace-only lines, but kept lines are not trimmed. ReadLine treats "\r\n" as one
		/// break. A null array throws.
		/// </summary>
		public static List<string> ReadTextLinesList(byte[] data, bool trimmed = false)
		{
			var stringList = new List<string>();
			using (MemoryStream memoryStream = new MemoryStream(data, 0, data.Length))
			using (StreamReader streamReader = new StreamReader(memoryStream, Encoding.UTF8)) {
				string line;
				while ((line = streamReader.ReadLine()) != null)
				{
					if(trimmed && line.Trim().Length <= 0) continue;
					stringList.Add(line);
				}
				return stringList;
			}
		}

		/// <summary>
		/// Writes byte data to file using default flags.
		/// </summary>
		/// <param name="data">Data to write</param>
		/// <param name="file">File to write to</param>
		public static void WriteBinaryFileAuto(byte[] data, FileInfo file)
		{
			WriteBinaryFileAuto(data, file, DefaultFileFlags);
		}

		/// <summary>
		/// File layout is one flag byte, then the payload, compressed first and then encrypted.
		/// ProcessBinaryBytesAuto undoes the steps in reverse order.
		/// </summary>
		public static void WriteBinaryFileAuto(byte[] data, FileInfo file, FileFlags flags)
		{
			byte[] newData;
			if(flags.CheckFileFlag(FileFlags.Compression))
			{
				newData = GZipTool.CompressGZip(data);
			}
			else
			{
				newData = data;
			}
			if(flags.CheckFileFlag(FileFlags.Encryption))
			{
				newData = EncryptionTool.EncryptInsecure(newData, DEFAULT_SEED);
			}

			int totalFileLength = newData.Length;
			// One extra byte holds the flag header. With no flags and empty data the result is a
			// single zero byte, which WriteBinaryFileRaw refuses outside GameID.Test.
			byte[] writeData = new byte[totalFileLength + 1];
			// Only the low eight bits of the flags survive the cast.
			writeData[0] = (byte) flags;
			Array.Copy(newData, 0, writeData, 1, totalFileLength);
			WriteBinaryFileRaw(file, writeData);
		}

		public static byte[] ReadBinaryFileBytesAuto(FileInfo file)
		{
			byte[] rawBytes = ReadBinaryFileRaw(file);
			if(rawBytes == null || rawBytes.Length <= 0) throw new IOException("Could not read byte data from file " + file.FullName);
			return ProcessBinaryBytesAuto(rawBytes);
		}

		/// <summary>
		/// Flag bits other than Encryption and Compression are ignored. A one-byte file yields an
		/// empty payload.
		/// </summary>
		private static byte[] ProcessBinaryBytesAuto(byte[] rawBytes)
		{
			FileFlags flags = (FileFlags)rawBytes[0];
			byte[] newData = new byte[rawBytes.Length - 1];
			Array.Copy(rawBytes, 1, newData, 0, newData.Length);

			// Decryption comes before decompression, the reverse of the write order.
			if(flags.CheckFileFlag(FileFlags.Encryption))
			{
				newData = EncryptionTool.DecryptInsecure(newData, DEFAULT_SEED);
			}
			if(flags.CheckFileFlag(FileFlags.Compression))
			{
				newData = GZipTool.UncompressBytesGZip(newData);
			}
			return newData;
		}

		/// <summary>
 		/// Copies the contents of input directory to Target directory.
		/// </summary>
		/// <param name="sourceDirName">Directory containing the original source files.</param>
		/// <param name="destDirName">Directory where the copied files are allocated.</param>
		/// <param name="copySubDirs">Whether to include sub directories</param>
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			try
			{
				DirectoryInfo sourceDir = new DirectoryInfo(sourceDirName);
				DirectoryInfo[] sourceSubDirs = sourceDir.GetDirectories();

				if (!sourceDir.Exists)
				{
					throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
				}

				if (!Directory.Exists(destDirName))
				{
					Directory.CreateDirectory(destDirName);
				}

				FileInfo[] files = sourceDir.GetFiles();
				foreach (FileInfo file in files)
				{
					string temppath = Path.Combine(destDirName, file.Name);
					FileInfo check = new FileInfo(temppath);
					// Files already present in the destination are kept, not overwritten.
					if (!check.Exists) file.CopyTo(temppath, false);
				}

				if (copySubDirs)
				{
					foreach (DirectoryInfo subdir in sourceSubDirs)
					{
						string temppath = Path.Combine(destDirName, subdir.Name);
						DirectoryCopy(subdir.FullName, temppath, copySubDirs);
					}
				}
			}
			catch (System.IO.IOException exception)
			{
				// Only IOExceptions come here, including DirectoryNotFoundException. They are
				// always rethrown, as DiskFullException when the message matches.
				CheckDiskFullException(exception);
			}
		}

		/// <summary>
		/// Check if the game can write to given directory.
		/// </summary>
		/// <param name="directory"></param>
		/// <returns>True if the game can write to given directory.</returns>
		public static bool CheckWriteAccess(DirectoryInfo directory)
		{
			try
			{
				DirectoryInfo tmp = directory.CreateSubdirectory("tmp" + DateTime.Now.Ticks);
				tmp.Refresh();
				if (tmp.Exists)
				{
					// A failed delete also ends in false, even though the directory was created.
					tmp.Delete(false);
					return true;
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Always throws. Disk full is recognised only by message text, so any other wording is
		/// rethrown unchanged.
		/// </summary>
		public static void CheckDiskFullException(System.Exception e)
		{
			bool diskFullListenerIsSet = false;
			if (e.Message.Contains("Disk full") || e.Message.Contains("No space left on device"))//System.IO.IOException was thrown because of disk full while performing file operations
			{
				UnityEngine.Debug.LogWarning("DISK FULL! Invoking DiskFullListener");
				if (FileOperations.DiskFullListener != null)
				{
					FileOperations.DiskFullListener();
					diskFullListenerIsSet = true;
				}
				// The last argument records whether a listener was called.
				throw new DiskFullException("Disk full!", e, diskFullListenerIsSet);
			}
			else 
			{
                throw e;
			}
		}

		public static string GetBakFileName(string filePath)
		{
			// For example, "save.dat" becomes "save.dat.<timestamp>.bak", with the timestamp taken
			// in UTC.
			return String.Format("{0}.{1}.bak", filePath, DateTimeExtensions.NormalizedTimeStamp(DateTime.UtcNow));
		}

		/// <summary>
		/// Logs the text and its FormD and FormC normalisations as hex. Nothing is returned or
		/// written.
		/// </summary>
		public static void TestStringComposition(string text)
		{
			UnityEngine.Debug.Log("Text: '" + text + "' ->\n" + StringExtensions.ToHexString(text));

			var decomposed = text.Normalize(NormalizationForm.FormD);
			UnityEngine.Debug.Log("D-form text: '" + decomposed + "' ->\n" + StringExtensions.ToHexString(decomposed));

			var composed = text.Normalize(NormalizationForm.FormC);
			UnityEngine.Debug.Log("C-form text: '" + composed + "' ->\n" + StringExtensions.ToHexString(composed));
		}
	}
}
