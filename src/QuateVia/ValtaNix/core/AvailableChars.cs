namespace QuateVia.ValtaNix.core
{
	/// <summary>
	/// The characters that a name typed by a player may hold: letters and their marks in any
	/// script, digits, white space and the joining marks - ' . _
	/// </summary>
	public static class AvailableChars
	{
		/// <summary>
		/// Matches every character that is not available, so a Regex.Replace with an empty string
		/// leaves only the available ones. For example "Ann☺\u0007" becomes "Ann".
		/// </summary>
		public const string AvailableCharsRegex = @"[^\p{L}\p{M}\p{N}\s\-'._]";
	}
}
