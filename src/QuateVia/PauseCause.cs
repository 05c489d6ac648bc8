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
		automatic,
		/// <summary>
		/// Causes that the menus, screens and level selectors name.
		/// </summary>
		INGAME_PAUSE,
		Menu,
		Default,
		ScreenShow,
		SCREEN_MENU,
		TEMPORARY,
		AutoPause = automatic
	}
}
