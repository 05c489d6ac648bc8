/*
 * Shows who is logged in and lets them log out. The name label and logout button are refreshed on
 * enable and after Logout. Logout drops the auto-login, selects user 0, saves that user and then
 * raises userChangedEvent. Close raises closeEvent before returning to the previous menu.
 */
using Localization;
using QuateVia.login;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.user;
using UnityEngine.Events;

namespace QuateVia.ui.menus
{
	public class LoginDialog: BaseMenu
    {
        public QuateVia.login.UserLogin userLogin;
        public TMP_Text userNameField;
        public GameObject logoutButton;

        public UnityEvent closeEvent = new UnityEvent();
        public UnityEvent userChangedEvent = new UnityEvent();

        private void OnEnable()
        {
            UpdateUser();
        }

        public void Logout()
        {
            UserHandler.Instance.RemoveAutoLogin(true);
            UserHandler.Instance.SelectUser(0);
            UserHandler.Instance.SaveAutoLogin(UserHandler.Instance.CurrentUser);

            UserChanged();
        }

        void UpdateUser()
        {
            // Local users get a localized label instead of a name and no logout button.
            if (UserHandler.Instance.CurrentUser.isLocal)
            {
                logoutButton.SetActive(false);
                userNameField.text = Language.Get("playerSelector_localUser", "GraphoUnity");
            }
            else
            {
                logoutButton.SetActive(true);
                userNameField.text = UserHandler.Instance.CurrentUser.UserName;
            }
        }

        public void UserChanged()
        {
            UpdateUser();

            userChangedEvent.Invoke();
        }

        public void Close()
        {
            closeEvent.Invoke();

            BackToPreviousMenu();
        }
    }
}
