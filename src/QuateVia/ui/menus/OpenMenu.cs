/*
 * Connects UI events and the Menu key to MenuManager. Update invokes onActivate when the Menu key
 * is pressed while no menu or progress dialog is open. The public methods switch to specific
 * menus, and PauseMenu refuses to open the pause menu twice and picks its type from the running
 * module.
 */
using QuateVia.sound;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace QuateVia.ui.menus
{
    public class OpenMenu : MonoBehaviour
    {
        public UnityEvent onActivate;

        /// <summary>
        /// Runs every listener attached to onActivate.
        /// </summary>
        public void Activate()
        {          
            onActivate.Invoke();
        }

        /// <summary>
        /// The level selector type is used when no module is found or the module is a
        /// BaseLevelSelector. The type is set in preShowAction, so it is in place before the menu
        /// is shown.
        /// </summary>
        public void PauseMenu()
        {
            if (!MenuManager.Instance.CanSwitchToMenu(MenuManager.PAUSE_MENU))
            {
                Debug.LogWarning("Tried to switch to PauseMenu while it was already open!");
                return;
            }
            bool isLevelSelector = true;
            GameModule module = GameModule.FindModule();
            if (module != null && !(module is levelselector.BaseLevelSelector))
                isLevelSelector = false;
            if (isLevelSelector)
            {
                MenuManager.Instance.SwitchMenu(MenuManager.PAUSE_MENU,

                   delegate(GameObject m)
                {
                    m.GetComponent<QuateVia.ui.menus.PauseMenu>().menuType = QuateVia.ui.menus.PauseMenu.MenuType.LevelSelectorPauseMenu;
                });
            }
            else {
                MenuManager.Instance.SwitchMenu(MenuManager.PAUSE_MENU);
		    }
        }

        public void PlayerSelectorExitMenu()
        {
            MenuManager.Instance.SwitchMenu(MenuManager.PLAYER_SELECTOR_EXIT_MENU);
        }

        public void LoginMenu()
        {
            MenuManager.Instance.SwitchMenu(MenuManager.LOGIN_MENU);
        }

        public void PlayerManagerExitMenu()
        {
            MenuManager.Instance.SwitchMenu(MenuManager.PLAYERMANAGER_EXIT_MENU);
        }

        private void Update()
        {
            if (GInput.GetKeyDown(KeyCode.Menu) && !MenuManager.Instance.InMenus() && !ProgressDialogUI.progressDialogVisible)
            {
                SoundEngine.Instance.PlayClickEffect();
                Activate();
            }
        }
    }
}
