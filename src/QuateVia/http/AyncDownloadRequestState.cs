using System.Net;

namespace QuateVia.http
{
	/// <summary>
	/// This class stores the state of the request.
	/// </summary>
	public class AyncDownloadRequestState
	{
		public System.Net.WebRequest webRequest;
		public string errorMessage;
		public FileDownload fd;

		/// <summary>
		/// fd is not set here and also starts null.
		/// </summary>
		public AyncDownloadRequestState()
		{
			webRequest = null;
			errorMessage = null;
		}
	}
}
