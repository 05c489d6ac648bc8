namespace QuateVia.game.Reward
{
	/// <summary>
	/// Kind of summary shown after a level.
	/// </summary>
	public enum LevelSummaryType
	{
		None,
		Stars,
		CorrectAndWrong,
		/// <summary>
		/// Used while testing: FreestyleForming keeps its items on screen at the level end.
		/// </summary>
		TEST
	}
}
