namespace QuateVia.game
{
	/// <summary>
	/// Settings read for research use.
	/// </summary>
	public struct ResearchSettings
	{
		// in seconds
		public float limitExtraActivitySeconds;
		// hide item description
		public bool hideItemDescription;
		/// <summary>
		/// Whether the profile is exported without being asked.
		/// </summary>
		public bool automaticProfileExport;
	}
}
