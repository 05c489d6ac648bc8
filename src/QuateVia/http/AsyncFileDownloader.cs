/*
 * Downloads a list of files at the same time on the thread pool, and reports one result for the
 * whole batch on the main thread. DownloadFilesAsync fills a shared queue and starts the first
 * workers. Each worker takes one entry, reuses a local file that passes FileDownloader.FileOK, or
 * else sends an asynchronous GET guarded by a registered wait timeout. A file that completes, is
 * reused or is counted as failed goes through FileDownloadFinished. That method updates the
 * counters, tells the update listener, and then either starts the next worker or finishes the
 * batch through DoCallback. The running flag, cleared by DoCallback, stops reads and makes later
 * completions report false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using QuateVia.updater;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.http {
	public class AsyncFileDownloader {
		/// <summary>
		/// result is false after a cancel or a FAIL error; downloaded counts only successful files,
		/// and total is the size of the list passed in.
		/// </summary>
		public delegate void DownloadFilesAsyncResult (bool result, int downloaded, int total);

		/// <summary>
		/// Chooses how a failed file is handled: RETRY puts it back on the queue and starts a new
		/// worker, CONTINUE counts it as failed and moves on, and FAIL ends the whole batch with a
		/// false result.
		/// </summary>
		public enum ErrorType {
			RETRY,
			CONTINUE,
			FAIL
		};

		private bool running;
		private ErrorType errorType;

		private const int DEFAULT_TIMEOUT = 30000; // 30 sec timeout

		// This got a bit complicated with multiple downloads at once and resumes etc.
		// there should be only one DownloadFilesAsyncResult call per DownloadFilesAsync call
		// Typical cases for the result call:
		// * all the files downloaded succesfully
		// * cancel is called
		// * exception is thrown while downloading a file and ErrorType is FAIL
		private volatile int _filesToDownload;
		private DownloadFilesAsyncResult callback;
		/// <summary>
		/// Together with clearing callback, this makes sure the result callback is queued at most
		/// once per batch.
		/// </summary>
		private bool callbackDone = false;

		private volatile Queue<FileDownload> downloadQueue;
		private BoolDelegate updateListener;
		private int maxThreads;
		/// <summary>
		/// Counts workers that have been started but not finished; the RETRY path keeps it level by
		/// decrementing and then starting another worker.
		/// </summary>
		private volatile int currentDownloading;
		private int downloadsCount;
		private int downloaded;

		public AsyncFileDownloader (ErrorType errorType, BoolDelegate updateListener)
		{
			this.errorType = errorType;
			this.updateListener = updateListener;
		}

		public void DownloadFilesAsync (DownloadProgressListener progressListener, IList<FileDownload> files, DownloadFilesAsyncResult callback)
		{
			this.callback = callback;
			this.running = true;

			downloadsCount = files.Count;
			_filesToDownload = downloadsCount;
			downloadQueue = new Queue<FileDownload> (files);
			// With 2 processors this gives max(4, 4) = 4 workers, and with 8 it gives 16; at most
			// this many start here, and each finished file starts the next one.
			maxThreads = Math.Max (4, Game.processorCount * 2);
			for (var i = 0; i < maxThreads && i < downloadsCount; i++) {
				QueueNextDownload ();
			}
		}

		private void QueueNextDownload ()
		{
			currentDownloading++;
			ThreadPool.QueueUserWorkItem (new WaitCallback(ThreadPoolCallback));
		}

		private void ThreadPoolCallback (object state)
		{
			var fd = new FileDownload ();
			// Several pool threads dequeue at once; a worker that finds the queue empty ends
			// without downloading anything.
			lock (downloadQueue) {
				if (downloadQueue.Count <= 0) {
					return;
				}
				fd = downloadQueue.Dequeue ();
			}
			try {
				DownloadFileAsync (fd);
			} catch (Exception ex) {
				Debug.LogException (ex);
				// count as failed (or fail all with FAIL) if downloader is still running
				if (running) {
					if (errorType == ErrorType.FAIL) {
						DoCallback (false);
					} else {
						FileDownloadFinished (false);
					}
				}
			}
		}

		private void DownloadFileAsync (FileDownload fd)
		{
			if (fd.downloadInfo.fileURI == null || fd.downloadInfo.fileURI.Length <= 0
			    || fd.destinationFilePath == null || fd.destinationFilePath.Length <= 0) {
				throw new IOException ("Invalid FileDownload\n" + fd.destinationFilePath + "\n" + fd.downloadInfo.fileURI);
			}

			FileInfo file = new FileInfo (fd.destinationFilePath);

			if (file.Exists) {
				if (FileDownloader.FileOK (fd, file)) {
					if (Game.IsDebugBuild) {
						UnityEngine.Debug.Log ("File " + file.FullName + " already exists");
					}
					FileDownloadFinished (true);
					return;
				} else {
					file.Delete ();
					file.Refresh ();
				}
			}

			StartAsyncDownload (fd);
		}

		/// <summary>
		/// The registered wait calls this either when the response handle signals or after
		/// DEFAULT_TIMEOUT has passed.
		/// </summary>
		private void TimeoutCallback (object state, bool timedOut)
		{
			if (!running) { return; }

			// this gets called on success too
			if (timedOut) {
				// this causes the exception that gets logged
				// there doesn't seem to be a better way to stop the Wait callback and get the exception
				AyncDownloadRequestState requestState = (AyncDownloadRequestState)state;
				if (requestState != null) {
					// Abort makes EndGetResponse in RespCallback throw, so a timeout goes through
					// the normal ErrorType handling.
					requestState.webRequest.Abort ();
				}
			} else {
				RegisteredWaitHandle rwh = state as RegisteredWaitHandle;
				rwh?.Unregister (null);
			}
		}

		/**
		* Start async download.
		* Callback gets called when done.
		**/
		private void StartAsyncDownload (FileDownload fd)
		{
			HttpWebRequest request = WebRequest.Create (fd.downloadInfo.fileURI) as HttpWebRequest;
			request.AllowAutoRedirect = false;
			request.AllowWriteStreamBuffering = true;
			request.KeepAlive = false;
			request.Method = "GET";
			// 30000 - 5000 = 25000 ms, which is shorter than the 30000 ms wait registered below.
			request.Timeout = AsyncFileDownloader.DEFAULT_TIMEOUT - 5000;

			AyncDownloadRequestState aRS = new AyncDownloadRequestState ();
			aRS.webRequest = request;
			aRS.fd = fd;

			IAsyncResult _result = request.BeginGetResponse (new AsyncCallback (RespCallback), aRS);
			ThreadPool.RegisterWaitForSingleObject (_result.AsyncWaitHandle,
				new WaitOrTimerCallback (TimeoutCallback), aRS, DEFAULT_TIMEOUT, true);
		}

		/**
		 * Callback of BeginGetResponse
		 * This is called when the asynchronous request is done
		 * (or failed)
		 **/
		private void RespCallback (IAsyncResult asyncResult)
		{
			if (!running) { return; }

			var fd = new FileDownload ();
			try {
				AyncDownloadRequestState aRS = (AyncDownloadRequestState)asyncResult.AsyncState;
				WebRequest request = aRS.webRequest;
				fd = aRS.fd;
				var file = new FileInfo (fd.destinationFilePath);

				int size = -1;
				HttpWebResponse response = request.EndGetResponse (asyncResult) as HttpWebResponse;
				// The length is needed to check the written file, so a missing or non-numeric
				// header counts as a download error.
				if (!Int32.TryParse (response.Headers.Get ("Content-Length"), out size)) {
					throw new HTTPException ("Failed to get content length");
				}

				using (Stream dataStream = response.GetResponseStream ()) {
					// Ensure path exists
					if (!file.Directory.Exists) {
						file.Directory.Create ();
					}

					try {
						using (FileStream fileStream = new FileStream (file.FullName, FileMode.Create)) {
							int bufferSize = 2048 * 2;
							byte[] byteData = new byte[bufferSize];
							int bytesRead = 0, chunkBytes = 0;
							// running is checked before each read of up to 4096 bytes, so Cancel
							// stops the copy partway through a file.
							while (running && (chunkBytes = dataStream.Read (byteData, 0, bufferSize)) > 0) {
								bytesRead += chunkBytes;
								fileStream.Write (byteData, 0, chunkBytes);
							}
						}
					} catch (IOException ioe) {
						// If CheckDiskFullException returns, the size check below treats the short
						// file as incomplete.
						FileOperations.CheckDiskFullException (ioe);
					}
				}

				// All done
				response.Close ();
				file.Refresh ();

				// canceled while downloading -> delete file
				if (!running && file.Exists && file.Length != size) {
					Debug.LogWarning ("Canceled - deleting " + file.FullName);
					file.Delete (); file.Refresh ();
					FileDownloadFinished (false);
				} else if (!file.Exists || file.Length != size) {
					throw new IOException ("Incomplete download " + file.FullName);
				} else {
					FileDownloadFinished (true);
				}

			} catch (Exception e) {
				switch (errorType) {
				case ErrorType.RETRY:
					// fd keeps its default empty value if the exception came before the state was
					// read; in that case only a new worker is started.
					if (fd.downloadInfo != null) {
						lock (downloadQueue) {
							downloadQueue.Enqueue (fd);
						}
					}
					currentDownloading--;
					QueueNextDownload ();
					break;
				case ErrorType.CONTINUE:
					Debug.LogWarning ("Failed to download URL " + fd.downloadInfo.fileURI + "\nto file " + fd.destinationFilePath + ":\n" + e);
					FileDownloadFinished (false);
					break;
				case ErrorType.FAIL:
				default:
					Debug.Log (e);
					DoCallback (false);
					break;
				}
			}
		}

		private void FileDownloadFinished (bool success)
		{
			if (success) {
				Interlocked.Increment (ref downloaded);
			}
			Interlocked.Decrement (ref currentDownloading);

			if (updateListener != null) {
				updateListener (success);
			}

			if (!running) {
				DoCallback (false);
				return;
			}

			// Start new download (DoCallback if all done)
			if (Interlocked.Decrement (ref _filesToDownload) <= 0) {
				DoCallback (true);
			} else {
				QueueNextDownload ();
			}
		}

		private void DoCallback (bool success)
		{
			// running is cleared first so that workers stop reading; downloaded is read when the
			// queued action runs on the main thread.
			running = false;
			if (!callbackDone && this.callback != null) {
				callbackDone = true;
				DownloadFilesAsyncResult callbackCopy = callback;
				callback = null;
				Loom.QueueOnMainThread (() => {
					callbackCopy (success, downloaded, downloadsCount);
				});
			}
		}

		public void Cancel ()
		{
			DoCallback (false);
		}
	}
}
