/*
 * Opens the login management dialog on click, but only after PasswordChecker reports OK; any other
 * result leaves the menus unchanged.
 */
using UnityEngine;

namespace QuateVia.ui.menus
{
    public class ManageLoginsButton : MonoBehaviour
    {
        public ManageLoginsButton()
        {
        }

        public void OnClick()
        {
            PasswordChecker.PasswordCheck(pwResult =>
            {
                if (pwResult == PasswordChecker.PasswordResult.OK)
                {
                    MenuManager.Instance.SwitchMenu(MenuManager.MANAGE_LOGINS_DIALOG);
                }
            });
        }
    }
}
