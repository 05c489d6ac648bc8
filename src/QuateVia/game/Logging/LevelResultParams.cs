/*
 * Static holder for two nested enums: keys for level result parameters and the ways a level ends.
 */
namespace QuateVia.game.Logging
{
	public static class LevelResultParams
	{
		public enum ParamKey
		{
			LevelResult,
			LevelEndType,
			LevelPassType,
			PassParameter,
			PassValue,
			PerItemLimit,
			PerItemValue,
			SkipLimit
		}

		public enum LevelEndType
		{
			Finished,
			Cheated,
			Aborted,
			AppQuit
		}
	}
}
