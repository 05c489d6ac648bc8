/*
 * Logging flags: mini logs default on; both send flags change only internally.
 */
namespace QuateVia.game
{
	public class LoggingSettings
	{
		public bool fullLogs;

		public bool miniLogs = true;

		public bool sendLogs { get; internal set; }

		public bool sendLogsAfterEachLevel { get; internal set; }
	}
}
