namespace QuateVia.adaptation
{
	/// <summary>
	/// Determines how the implementing item can be used in terms of its case.
	/// </summary>
	/// <remarks>
	/// Some items are always handled in one case (<b>LowerCase</b> or <b>UpperCase</b>).
	/// Some items may also have upper and lower cases but for some reason need to
	/// be handled differently (<b>CaseSensitive</b>).
	/// </remarks>
	public enum ItemCase : byte
	{
		/// <summary>
		/// No case is defined and thus no matter case.
		/// </summary>
		Undefined,

		/// <summary>
		/// The item is used in only lower case.
		/// </summary>
		LowerCase,

		/// <summary>
		/// The item is used in only upper case.
		/// </summary>
		UpperCase,

		/// <summary>
		/// The item can be used in both cases but handles upper and lower case differently.
		/// </summary>
		CaseSensitive,

		/// <summary>
		/// The item has its case defined automatically.
		/// </summary>
		Automatic
	}
}
