using QuateVia.player;
using QuateVia.Protobuf;
using UnityEngine;

namespace QuateVia.avatar
{
	/*
	 * PlayerAvatar.cs
	 * Avatar of a player: its looks come from the player's avatar settings
	 */

	//The avatar of the current player carries the tag "Player"
	public class PlayerAvatar : BaseAvatar
	{
		/// <summary>
		/// While true, the avatar of the current player takes up again a timed scaling that was
		/// saved in the player's progress. The player selector turns it off while no player is
		/// chosen and on again when one is.
		/// </summary>
		public static bool restoreScalerEffect = true;

		/// <summary>
		/// The player shown; the current player when none is given before Awake.
		/// </summary>
		public Player playerData;

		private PlayerAvatarSettings _playerAvatarSettings;
		private bool initialized;

		/// <summary>
		/// Settings given after Awake replace the ones the avatar listens to, and the avatar is
		/// updated to them at once.
		/// </summary>
		public PlayerAvatarSettings playerAvatarSettings
		{
			get { return _playerAvatarSettings; }
			set
			{
				if (value == _playerAvatarSettings)
					return;
				if (initialized && avatarCustomization != null)
				{
					avatarCustomization.genderChangedListener -= UpdateGender;
					avatarCustomization.colorChangedListener -= UpdateColors;
				}
				_playerAvatarSettings = value;
				avatarCustomization = value;
				if (initialized && value != null)
				{
					avatarCustomization.genderChangedListener += UpdateGender;
					avatarCustomization.colorChangedListener += UpdateColors;
					updated = UpdateType.Colors;
					UpdateGender();
				}
			}
		}

		public static GameObject FindActivePlayerAvatar()
		{
			return GameObject.FindWithTag("Player");
		}

		protected override void Awake()
		{
			if (_playerAvatarSettings == null)
			{
				if (playerData == null)
					playerData = PlayerHandler.CurrentPlayer;
				if (playerData != null)
					_playerAvatarSettings = playerData.avatarSettings;
			}
			// Must be set before base.Awake, which reads the customization.
			avatarCustomization = _playerAvatarSettings;

			base.Awake();
			initialized = true;
		}

		protected override void Start()
		{
			base.Start();
			if (restoreScalerEffect && CompareTag("Player"))
				RestoreScalerEffect();
		}

		/// <summary>
		/// A scaling saved in the current player's progress goes on, unless a scaler already runs.
		/// </summary>
		private void RestoreScalerEffect()
		{
			Player player = PlayerHandler.CurrentPlayer;
			if (player == null || player.progress == null || FindObjectOfType<TimedAvatarScaler>() != null)
				return;
			var scalerData = player.progress.GetSetting<ProtoTimedAvatarScaler>(ProgressID.avatarScalerData, null);
			if (scalerData == null || !Game.PersistentObjectExists())
				return;
			var scaler = Game.PersistentObject.AddComponent<TimedAvatarScaler>();
			scaler.ProtoData = scalerData;
			scaler.SetAvatar(gameObject);
		}
	}
}
