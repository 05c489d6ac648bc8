using System.IO;

namespace QuateVia.http
{
	/// <summary>
	/// Delegate handling download done event.
	/// </summary>
	/// <param name="result">The download result.</param>
	/// <param name="files">The downloaded files, if the result was OK, otherwise this value is null.</param>
	public delegate void DownloadDoneDelegate(ProcessDoneResult result, params FileInfo[] files);
}
