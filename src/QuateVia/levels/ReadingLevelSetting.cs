namespace QuateVia.levels
{
	/// <summary>
	/// Use this enum to define a task subject e.g. a group of phenome / letters / words / sentences
	/// </summary>
	public enum ReadingLevelSetting
	{
		/// <summary>
		/// Automatic is zero and so the default.
		/// </summary>
		Automatic,
		Letters,
		Words,
		Fluency,
		AuditoryDuration,
		Undefined
	}
}
