/*
 * Level outcomes with explicit values, Passed being zero and default.
 */
namespace QuateVia.ingame
{
	public enum LevelResult
	{
		Passed = 0,
		Failed = 1,
		Quit = 2,
		Cheated = 3
	}
}
