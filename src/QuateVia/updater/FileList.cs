using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using QuateVia.files;
using QuateVia.encryption;

namespace QuateVia.updater {
	public class FileListEntry : IComparable<FileListEntry> {
		protected const char DENOMINATOR = '|';

		public string fileURI;
		// file size in bytes
		public long fileSize;
		public string fileCheckSum;

		public FileListEntry ()
		{
		}

		public FileListEntry (string fileURI, long size, string hashStr)
		{
			this.fileURI = fileURI;
			this.fileSize = size;
			this.fileCheckSum = hashStr;
		}

		/// <summary>
		/// Orders by URI alone, using culture-sensitive comparison. The signed text that FileList
		/// produces depends on this order.
		/// </summary>
		public virtual int CompareTo (FileListEntry o)
		{
			return fileURI.CompareTo (o.fileURI);
		}

		/**
		 * Format to string
		 **/
		public override string ToString ()
		{
			var sb = new StringBuilder ();
			sb.Append (fileURI);
			sb.Append (DENOMINATOR);
			sb.Append (fileSize);
			sb.Append (DENOMINATOR);
			sb.Append (fileCheckSum);
			return sb.ToString ();
		}

		/**
		 * Parse from string
		 **/
		public virtual void Parse (string str)
		{
			// No field may contain '|'. Fewer than three parts throws, and a non-numeric size
			// makes long.Parse throw.
			string[] parts = str.Split (new []{ DENOMINATOR });
			int i = 0;
			fileURI = parts [i++];
			fileSize = long.Parse (parts [i++]);
			fileCheckSum = parts [i++];
		}
	}


	public class FileList : List<FileListEntry>, IFileList {
		
		public FileList ()
		{
		}

		/**
		 * Format to string
		 **/
		public override string ToString ()
		{
			// ensure consistent order
			Sort ();
			var sb = new StringBuilder ();
			for (int i = 0; i < this.Count; i++) {
				var e = this [i];
				// Entries are separated by newlines with none trailing. This exact text is what
				// gets signed.
				if (i > 0) {
					sb.Append ('\n');
				}
				sb.Append (e.ToString ());
			}
			return sb.ToString ();
		}

		/**
		 * Load signed and sorted list
		 */
		public void Load (FileInfo fileListFile)
		{
			// Clear existing content
			Clear ();

			// Read from file
			string[] lines = FileOperations.ReadTextLines (fileListFile, true);

			// Get signature - should be the first line!
			string signature = lines [0];

			// Save rest of the lines to file list
			for (int i = 1; i < lines.Length; i++) {
				string line = lines [i];
				var entry = new FileListEntry ();
				entry.Parse (line);
				Add (entry);
			}

			// Verify, throws IO exception if not OK!
			bool isSignatureOK = UpdaterPublicKey.VerifySignature (signature, ToString ());
			if (!isSignatureOK) {
				throw new IOException ("File signature verification failed!");
			}
		}
	}
}
