/*
 * Extra quiz camera names, with none first as the zero default.
 */
namespace QuateVia.ingame.quizgame
{
	public enum ExtraCamName
	{
		none,
		player,
		host,
		audience,
	}
}
