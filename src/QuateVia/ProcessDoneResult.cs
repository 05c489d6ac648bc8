namespace QuateVia
{
	/// <summary>
	/// OK is value 0, so an unset result reads as success.
	/// </summary>
	public enum ProcessDoneResult
	{
		/// <summary>
		/// Indicates that the operation was successfully finished.
		/// </summary>
		OK,

		/// <summary>
		/// Indicates that the operation has failed.
		/// </summary>
		FAILED,

		/// <summary>
		/// Indicates that the operations was canceled externally (e.g. interrupted).
		/// </summary>
		CANCELED
	}
}
