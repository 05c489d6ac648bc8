using System.IO;
using System;
using System.Security.Cryptography;
using System.Net;
using System.Threading;
using QuateVia.updater;
using QuateVia.files;
using QuateVia.encryption;
using Loom = QuateVia.Loom;
using UnityEngine;

namespace QuateVia.http {
	public struct FileDownload {
			public string destinationFilePath;
			public FileListEntry downloadInfo;

		public FileDownload (string destinationFilePath, FileListEntry downloadInfo)
		{
			this.destinationFilePath = destinationFilePath;
			this.downloadInfo = downloadInfo;
		}

		public FileDownload (string url, string destinationFilePath, long fileSize, string checkSum)
		{
			this.destinationFilePath = destinationFilePath;
			downloadInfo = new FileListEntry (url, fileSize, checkSum);
		}
	}

	/**
	* Implement logic for accessing not so trust worthy HTTP
	*
	* Notes: first revision only support downloading ONE file or list of files per instance.
	**/
	public class FileDownloader {
				
		private volatile bool running;

		private const int MAX_TRIES = 2;

		// Mininum time between progress updates
		public float progressUpdateInterval = 0.1f;

		public FileDownloader ()
		{
		}

		public bool Running {
			get {
				return running;
			}
			set {
				running = false;
			}
		}

		public FileInfo DownloadFile (DownloadProgressListener progressListener, FileDownload file)
		{
			FileInfo[] ret = DownloadFiles (progressListener, new[] { file });
			return ret [0];
		}

		/**
		* Synchronuous file download.
		*
		* Exception will be thrown if some unexpected stuff happens in Downloading
		* progressListener is called in same thread that DownloadFiles is called
		*
		* ProgressListener IS always called multiple times with ZERO current state.
		* This listener is used to indicate the downloaded file ot other relevant meta event(s) on the process.
		*
		* Returns list of downloaded files
		**/
		public FileInfo[] DownloadFiles (DownloadProgressListener progressListener, params FileDownload[] files)
		{
			running = true;
			int bufferSize = 4096;
			byte[] byteData = new byte[bufferSize];
			int n = files.Length;
			FileInfo[] infos = new FileInfo[n];

			int dCounter = 0;
			bool wasProgresComputeEnabled = progressListener != null;
			long totalReceived = 0;
			long totalToBeDownloaded = 0;
			for (int i = 0; i < n; i++) {
				totalToBeDownloaded += files [i].downloadInfo.fileSize;
			}

			for (var i = 0; i < n && Running; i++) {
				FileDownload fileDownload = files [i];
				if (fileDownload.downloadInfo.fileURI == null || fileDownload.downloadInfo.fileURI.Length <= 0
				    || fileDownload.destinationFilePath == null || fileDownload.destinationFilePath.Length <= 0) {
					throw new IOException ("Invalid FileDownload");
				}

				FileInfo file = new FileInfo (fileDownload.destinationFilePath);
				infos [i] = file;

				// existing local file?
				if (file.Exists) {
					if (FileDownloader.FileOK (fileDownload, file)) {
						if (Game.IsDebugBuild) {
							Debug.Log ("File " + file.FullName + " already exists");
						}
						// just skip it
						continue;
					} else {
						// incomplete or corrupted file
						// resume broken download later
						if (fileDownload.downloadInfo.fileSize > 0 && file.Length > fileDownload.downloadInfo.fileSize) {
							if (Game.IsDebugBuild) {
								Debug.LogWarning ("File " + file.FullName + " already exists and is larger than expected size, deleting");
							}
							file.Delete ();
							file.Refresh ();
						}
					}
				}

				if (Game.IsDebugBuild) {
					Debug.Log ("Start downloading " + fileDownload.downloadInfo.fileURI + " to " + fileDownload.destinationFilePath);
				}

				// request for download
				HttpWebRequest request = WebRequest.Create (fileDownload.downloadInfo.fileURI) as HttpWebRequest;
				if (request == null) {
					throw new Exception ("Could not create HttpWebRequest to " + fileDownload.downloadInfo.fileURI);
				}
				request.AllowAutoRedirect = false;
				request.AllowWriteStreamBuffering = true;
				request.KeepAlive = false;
				request.Method = "HEAD";

				// get total size
				int serverContentLength = -1;
				using (HttpWebResponse response = request.GetResponse () as HttpWebResponse) {
					if (!Int32.TryParse (response.Headers.Get ("Content-Length"), out serverContentLength)) {
						throw new HTTPException ("Failed to get content length");
					}

				}

				if (fileDownload.downloadInfo.fileSize > 0 && serverContentLength != fileDownload.downloadInfo.fileSize) {
					throw new Exception ("Expected file size is " + fileDownload.downloadInfo.fileSize + " but size on server is " + serverContentLength);
				}
				// the ideal solution would be to update the remote filesize in the server side, but due to website file size this is the
				// easier way to ensure complete downloads without resuming or corrupted content
				if (fileDownload.downloadInfo.fileSize <= 0) {
					fileDownload.downloadInfo.fileSize = serverContentLength;
				}

				// resume
				int offset = 0;
				if (file.Exists) {
					offset = (int)file.Length;
					if (offset == serverContentLength && FileOK (fileDownload, file)) {
						if (wasProgresComputeEnabled) {
							progressListener (totalReceived + serverContentLength, totalToBeDownloaded);
						}
						continue;
					} else if (offset > serverContentLength) {
						Debug.LogWarning (file.FullName + " size exceeds server file size");
						offset = 0;
					}
				}

				// we have to do new request object with range
				request = WebRequest.Create (fileDownload.downloadInfo.fileURI) as HttpWebRequest;
				request.AllowAutoRedirect = false;
				request.AllowWriteStreamBuffering = true;
				request.KeepAlive = false;
				request.Method = "GET";
				FileMode fileMode;
				if (offset > 0) {
					fileMode = FileMode.Append;
					request.AddRange (offset);
				} else {
					DirectoryInfo parent = file.Directory;
					if (!parent.Exists) {
						parent.Create ();
					}
					fileMode = FileMode.Create;
				}

				// Execute the request
				using (HttpWebResponse response = request.GetResponse () as HttpWebResponse) {
					long fileReceived = offset;
					// Initial progress?
					if (wasProgresComputeEnabled) {
						progressListener (totalReceived + fileReceived, totalToBeDownloaded);
					}

					using (Stream dataStream = response.GetResponseStream ()) {
						try {
							using (FileStream fileStream = new FileStream (file.FullName, fileMode)) {

								int readChunk = 0;
								long prevTicks = DateTime.Now.Ticks;
								long ticksPassed = 0;
								long maxProgressInterval = (long)(progressUpdateInterval * TimeSpan.TicksPerMillisecond);

								while (running && (readChunk = dataStream.Read (byteData, 0, bufferSize)) > 0) {
									// Count
									fileReceived += readChunk;

									// write
									fileStream.Write (byteData, 0, readChunk);

									// Progress computation took 50% of processing time on android!
									// Optimize progress compute interval
									// With the CPU usage optimization we can have smooth progress indicator that only updates when needed,
									// while still handling all data as soon as possible
									if (wasProgresComputeEnabled) {
										// Progress?
										long ticksNow = DateTime.Now.Ticks;
										ticksPassed = ticksPassed + (ticksNow - prevTicks);

										// Significant progress to report?
										if (ticksPassed >= maxProgressInterval) {
											ticksPassed = 0L;
											prevTicks = ticksNow;
											progressListener (totalReceived + fileReceived, totalToBeDownloaded);
										}
									}
								}

								if (!Running) {
									break;
								}
							}
						} catch (IOException ioe) {
							FileOperations.CheckDiskFullException (ioe);
						}
					}

					if (Running && !FileOK (fileDownload, file)) {
						// Since file exists, try again!
						Debug.LogWarning ("Corrupted file " + file.FullName + ", need to redownload");
						file.Delete ();
						file.Refresh ();
						// java version seems to do this by the contract, but to keep a iteration constant between right and wrong version should re-download in accouring to java contract
						i--;
						dCounter++;
						if (dCounter > MAX_TRIES) {
							throw new Exception (String.Format ("Failed to download {0} {1} times, aborting", fileDownload.downloadInfo.fileURI, MAX_TRIES));
						}
					} else {
						dCounter = 0;
						totalReceived += fileReceived;
					}
				}
			}

			if (!Running) {
				// Force user cancel -exception
				throw new OperationCanceledException ();
			}

			return infos;
		}

		/**
		 * Implement file integrity logic
		 **/
		public static bool FileOK (FileDownload fd, FileInfo file)
		{
			if (file == null) {
				return false;
			}
			file.Refresh ();
			// Not OK if:
			// * file is empty
			if (file.Length <= 0) {
				return false;
			}
			// * size is unknown and hash is missing
			if (fd.downloadInfo.fileSize <= 0 && string.IsNullOrEmpty (fd.downloadInfo.fileCheckSum)) {
				return false;
			}
			// * size doesn't match
			if (fd.downloadInfo.fileSize > 0 && fd.downloadInfo.fileSize != file.Length) {
				return false;
			}
			if (!string.IsNullOrEmpty (fd.downloadInfo.fileCheckSum)) {
				string md5 = EncryptionTool.CalculateFileMD5Hash (file);
				if (fd.downloadInfo.fileCheckSum != md5) {
					using (var crypoProvider = new SHA1Managed ()) {
						using (FileStream stream = new FileStream (file.FullName, FileMode.Open)) {
							var hash = crypoProvider.ComputeHash (stream);
							var sha1 = Convert.ToBase64String (hash).Replace ("-", string.Empty);
							if (fd.downloadInfo.fileCheckSum != sha1) {
								Debug.Log (fd.downloadInfo.fileCheckSum + " expected");
								Debug.Log (md5 + " got");
								return false; // no match
							}
						}
					}
				}
			}
			// OK!
			return true;
		}

		/**
		* Asynchronous threaded download
		**/
		public Thread DownloadFilesInThread (DownloadDoneDelegate doneListener,
		DownloadProgressListener progressListener, params FileDownload[] files)
		{

			if (files == null || files.Length <= 0) {
				throw new Exception ("No files");
			}
				
			// Initialize this to thread main
			Loom.Initialize ();

			return Loom.RunAsync (() => {
				try {
					FileInfo[] downloadedFiles = DownloadFiles (progressListener, files);
					if (doneListener != null) {
						Loom.QueueOnMainThread (() => {
							doneListener (ProcessDoneResult.OK, downloadedFiles);
						});
					}
				} catch (OperationCanceledException) {

					// User cancel
					if (doneListener != null) {
						Loom.QueueOnMainThread (() => {
							doneListener (ProcessDoneResult.CANCELED, new FileInfo[0]);
						});
					}
				} catch (Exception ex) {
					Debug.LogException (ex);

					if (doneListener != null) {
						Loom.QueueOnMainThread (() => {
							doneListener (ProcessDoneResult.FAILED, new FileInfo[0]);
						});
					}
				}
			});
		}
	}
}
