namespace QuateVia.ingame
{
	/// <summary>
	/// Zero ends the trial with no feedback after a wrong answer.
	/// </summary>
	public enum TrialWrongFeedback
	{
		EndNoFeedback = 0,
		EndShowCorrect = 1,
		ForceCorrect = 2,
		DisableAnswer = 3,
		/// <summary>
		/// Ends the trial after a wrong answer without filling in the correct one (BaseWritingGame).
		/// </summary>
		RemoveStimAndSound = 4,
	}
}
