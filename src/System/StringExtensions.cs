namespace System {
	/// <summary>
	/// Helpers for looking into strings.
	/// </summary>
	public static class StringExtensions {

		/// <summary>
		/// The string's UTF-16 code units as hex, e.g. "a\u0308" gives "0061 0308", so composed and
		/// decomposed forms can be told apart.
		/// </summary>
		public static string ToHexString(string text) {
			Text.StringBuilder sb = new Text.StringBuilder();
			foreach (char c in text) {
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append(((int)c).ToString("X4"));
			}
			return sb.ToString();
		}
	}
}
