/*
 * Byte alert kinds, from simple up to a custom letter-mistakes alert.
 */
namespace QuateVia.player.alerts
{
	public enum PlayerAlertType : byte
	{
		SimpleAlert = 0,
		DetailedAlert = 1,
		CustomAlert_LetterMistakes = 2
	}
}
