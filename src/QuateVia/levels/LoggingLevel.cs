using System;

namespace QuateVia.levels
{
	/// <summary>
	/// This enum defines what logging level to use to save in the logs.
	/// </summary>
	[Flags]
	public enum LoggingLevel
	{
		/// <summary>
		/// Marked Flags, yet MiniLogs is 1 and FullLogs is 2, so together they give 3.
		/// </summary>
		None = 0,
		MiniLogs,
		FullLogs
	}
}
