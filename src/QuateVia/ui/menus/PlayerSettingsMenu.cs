using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player;
using TMPro;
using UnityEngine;

namespace QuateVia.ui.menus
{
	/// <summary>
	/// Settings of one player: the reading level, when the game offers more than one. Opened from
	/// the settings menu for the current player, from a player manager card, or shown as a step of
	/// the new player form.
	/// </summary>
	public class PlayerSettingsMenu : BaseMenu
	{
		[SerializeField]
		private TMP_Dropdown readingLevelDropdown = null;

		private Player currentPlayer;

		/// <summary>
		/// The player manager the menu was opened from, or null.
		/// </summary>
		public PlayerManager ManagerRef { get; set; }

		public Player CurrentPlayer
		{
			get { return currentPlayer; }
			set { Initialize(value); }
		}

		public static bool HaveSettingsForPlayer(Player player)
		{
			var available = GameSettings.generalSettings.ReadingLevelSettingsAvailable;
			return player != null && available != null && available.Length > 1;
		}

		/// <summary>
		/// Shows the player's own values.
		/// </summary>
		public void Initialize(Player player)
		{
			currentPlayer = player;
			if (readingLevelDropdown == null)
				return;

			readingLevelDropdown.onValueChanged.RemoveListener(ReadingLevelChanged);
			readingLevelDropdown.ClearOptions();
			var available = GameSettings.generalSettings.ReadingLevelSettingsAvailable;
			if (player == null || available == null)
				return;

			var current = player.progress.GetReadingLevelSetting();
			var options = new List<string>(available.Length);
			int selected = 0;
			for (int i = 0; i < available.Length; i++)
			{
				options.Add(available[i].ToString());
				if (available[i] == current)
					selected = i;
			}
			readingLevelDropdown.AddOptions(options);
			readingLevelDropdown.value = selected;
			readingLevelDropdown.onValueChanged.AddListener(ReadingLevelChanged);
		}

		private void ReadingLevelChanged(int index)
		{
			var available = GameSettings.generalSettings.ReadingLevelSettingsAvailable;
			if (currentPlayer == null || available == null || index < 0 || index >= available.Length)
				return;
			currentPlayer.progress.SetSetting(ProgressID.readingLevelSetting, available[index]);
		}

		/// <summary>
		/// The menu has no inner view to step back from, so the Escape key is left to its owner.
		/// </summary>
		public bool CheckESCPress()
		{
			return false;
		}
	}
}
