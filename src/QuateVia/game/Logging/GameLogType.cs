/*
 * Distinguishes session logs from level logs; Session is the zero default.
 */
namespace QuateVia.game.Logging
{
	public enum GameLogType
	{
		Session, 
		Level
	}
}
