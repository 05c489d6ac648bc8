namespace System {
	/// <summary>
	/// Unix time stamps in milliseconds, as the logs and the server keep them.
	/// </summary>
	public static class DateTimeExtensions {

		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Milliseconds since 1.1.1970 UTC. A local time is turned to UTC first.
		/// </summary>
		public static long UnixTimeStampMilliSeconds(this DateTime date) {
			if (date.Kind == DateTimeKind.Local)
				date = date.ToUniversalTime();
			return (date.Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
		}

		/// <summary>
		/// True for a date at or before 1.1.1970 UTC, which stands for "never" (also default(DateTime)).
		/// </summary>
		public static bool IsUnixZeroOrLess(this DateTime date) {
			return date.UnixTimeStampMilliSeconds() <= 0;
		}

		/// <summary>
		/// Reads a time stamp that is either Unix milliseconds or, as older logs kept it, DateTime ticks.
		/// Ticks of any date after 1970 are larger than the epoch's ticks; Unix milliseconds are not.
		/// </summary>
		public static DateTime CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(long timeStamp) {
			if (timeStamp >= UnixEpoch.Ticks)
				return new DateTime(timeStamp, DateTimeKind.Utc);
			return UnixEpoch.AddMilliseconds(timeStamp);
		}

		/// <summary>
		/// The date as a sortable stamp that can stand in a file name, e.g. "20261213-104055".
		/// </summary>
		public static string NormalizedTimeStamp(DateTime date) {
			return date.ToString("yyyyMMdd-HHmmss", Globalization.CultureInfo.InvariantCulture);
		}
	}
}
