namespace QuateVia
{
	/// <summary>
	/// Records why a pause happened.
	/// </summary>
	public enum PauseCause
	{
		game,
		manual,
		system,
		automatic
	}
}
