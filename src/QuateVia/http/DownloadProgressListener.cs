/*
 * Progress callback that gets the bytes downloaded so far and the total.
 */
namespace QuateVia.http
{
	public delegate void DownloadProgressListener(long downloadedBytes, long totalBytes);
}
