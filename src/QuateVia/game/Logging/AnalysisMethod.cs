namespace QuateVia.game.Logging
{
	/// <summary>
	/// Enumeration of analysis methods.
	/// </summary>
	public enum AnalysisMethod
	{
		/// <summary>
		/// Normal analysis, where the syllabification algorith is used when determining e.g. correct letters.
		/// </summary>
		Default,
		/// <summary>
		/// Analysis method for the letter sound test mini-game.
		/// </summary>
		LetterSoundTest,
		/// <summary>
		/// Analysis method for simple word recognition tests, which considers all letters independently.
		/// </summary>
		WordRecognition,
		/// <summary>
		/// Analysis method for non-standard phonology tests.
		/// </summary>
		PhonologyTest
	}
}
