namespace QuateVia.compression
{
	/// <summary>
	/// Delegate method for listening the progress of archiving.
	/// </summary>
	/// <param name="progress">Progress in the range of [0, 1].</param>
	public delegate void ArchivingProgressDelegate(float progress);

	/// <summary>
	/// Delegate method for listening the progress of file extraction.
	/// </summary>
	/// <param name="progress">Progress in the range of [0, 1].</param>
	public delegate void ExtractionProgressDelegate(float progress);
}
