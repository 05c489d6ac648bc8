namespace QuateVia.game.Reward
{
	/// <summary>
	/// Kind of summary shown after a level.
	/// </summary>
	public enum LevelSummaryType
	{
		None,
		Stars,
		CorrectAndWrong
	}
}
