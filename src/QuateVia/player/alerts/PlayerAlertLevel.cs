/*
 * Byte alert levels spaced ten apart, from NoAlert at 0 to HighAlert at 30.
 */
namespace QuateVia.player.alerts
{
	public enum PlayerAlertLevel : byte
	{
		NoAlert = 0,
		LowAlert = 10,
		MediumAlert = 20,
		HighAlert = 30
	}
}
