/*
 * Holds online-mode flags. Setting forceLocalModeOnly overrides the others: it turns local mode on
 * and turns automatic sync and server use off.
 */
using QuateVia;
namespace QuateVia.game
{
	public class OnlineSettings
	{
		public bool allowIngameRegistration;

		private bool _allowLocalMode = true;

		private bool _syncAutomatically = true;

		public bool forceLocalModeOnly { get; set; }

		public bool AllowLocalMode
		{
			get
			{
				return _allowLocalMode || forceLocalModeOnly;
			}
			internal set
			{
				_allowLocalMode = value;
			}
		}

		public bool SyncAutomatically
		{
			get
			{
				return !forceLocalModeOnly && _syncAutomatically;
			}
			internal set
			{
				_syncAutomatically = value;
			}
		}

		public bool RequireLicenseCode { get; internal set; }

		public bool usePCAutoUpdater { get; internal set; }

		public string updateInfoURL { get; internal set; }

		public bool useServers
		{
			get
			{
				// Servers count as used only when LaunchConfig.Instance has auth server settings
				// with a non-null server name and local mode is not forced.
				return !forceLocalModeOnly && LaunchConfig.Instance.AuthServerSettings != null && LaunchConfig.Instance.AuthServerSettings.ServerName != null;
			}
		}
	}
}
