/*
 * Settings menu that shows the player-settings button only when a current player exists and has
 * settings, and opens the player settings menu for that player.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.ui.menus {
    public class SettingsMenu : BaseMenu {
        [SerializeField]
        private GameObject playerSettingsButton;

        internal override void OnShowMenu() {
            base.OnShowMenu();

            playerSettingsButton.SetActive(
                PlayerHandler.CurrentPlayer != null &&
                PlayerSettingsMenu.HaveSettingsForPlayer(PlayerHandler.CurrentPlayer)
            );
        }

        public void OpenPlayerSettings() {
            // The callback receives the switched-to menu and points it at the current player with
            // a null ManagerRef.
            MenuManager.Instance.SwitchMenu("PlayerSettingsMenu", menu => {
                var playerSettingsMenu = menu.GetComponent<PlayerSettingsMenu>();
                playerSettingsMenu.CurrentPlayer = PlayerHandler.CurrentPlayer;
                playerSettingsMenu.ManagerRef = null;
            });
        }
    }
}
