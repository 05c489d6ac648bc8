/*
 * Options for creating a player: which scene to open, whether to ask for a code, the PIN type and
 * test-player permission.
 */
using QuateVia.player;
namespace QuateVia.levels
{
	public class PlayerCreationSettings
	{
		public bool askPlayerCode;

		public SceneName playerCreationScene = SceneName.NewPlayerForm;

		private PINType _pinSettingType = PINType.None;

		/// <summary>
		/// Code validation defaults on, and only this assembly can change it.
		/// </summary>
		internal bool validatePlayerCode = true;

		private bool _allowTestPlayer;

		public PINType PinSettingType
		{
			get
			{
				return _pinSettingType;
			}
			internal set
			{
				_pinSettingType = value;
			}
		}

		public bool allowTestPlayer
		{
			get
			{
				return _allowTestPlayer;
			}
			internal set
			{
				_allowTestPlayer = value;
			}
		}
	}
}
