/*
 * Runs the login screen module, which switches between the login, registration,
 * forgotten-password, EULA and intro panels. Awake clears the auto-login, forces the player list
 * to reload, hides the offline-play objects when local mode is not allowed, and opens the login
 * panel. Each matched ShowScreen case hides every panel first, so at most one is visible
 * afterwards. Both a successful login and offline play continue to the player selector.
 */
using Localization;
using QuateVia.login;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.login
{
	public class LoginScreen: GameModule
    {
        [Header("LoginScreen")]
        public GameObject loginUserGroup;
        public InputField loginDefaultInput;

        public GameObject registerUserGroup;
        public InputField registerDefaultInput;

        public GameObject forgottenPasswordGroup;
        public GameObject eulaGroup;
        public ScrollRect eulaScroll;

        public GameObject introGroup;

        [SerializeField] private GameObject[] offlinePlayRelated;

        private void Awake()
        {
            user.UserHandler.Instance.RemoveAutoLogin(true);

            playerselector.PlayerSelector.ForcePlayersReload();

            if(!game.GameSettings.onlineSettings.AllowLocalMode)
            {
                foreach(var obj in offlinePlayRelated)
                {
                    obj.SetActive(false);
                }
            }

            ShowScreen(LoginScreens.LoginUser);
        }

        public override bool ExitModule()
        {
            Ekapeli.ExitGame();
            return true;
        }

        /// <summary>
        /// Takes an int so that a UnityEvent set up in the Inspector can call it, since those calls
        /// can pass an int but not an enum. A value that matches no case leaves the panels as they
        /// were.
        /// </summary>
        public void ShowScreen(int screen)
        {
            ShowScreen((LoginScreens)screen);
        }

        public void ShowScreen(LoginScreens screen)
        {
            switch (screen)
            {
                case LoginScreens.RegisterUser:
                    Hide();
                    registerUserGroup.SetActive(true);

                    // Desktop users can start typing at once. On mobile platforms the field is
                    // left unselected.
                    if(!Application.isMobilePlatform)
                        registerDefaultInput.Select();
                    break;

                case LoginScreens.LoginUser:
                    Hide();
                    loginUserGroup.SetActive(true);

                    if (!Application.isMobilePlatform)
                        loginDefaultInput.Select();
                    break;

                case LoginScreens.ForgotPassword:
                    Hide();
                    forgottenPasswordGroup.SetActive(true);
                    break;

                case LoginScreens.eula:
                    Hide();
                    
                    // Without EULA text, the registration panel opens directly and the agreement
                    // step is skipped.
                    if (!EULAForm.HasEULAText)
                    {
                        registerUserGroup.SetActive(true);
                    }
                    else
                    {
                        eulaGroup.SetActive(true);
                        // A normalized position of 1 scrolls the agreement back to its top each
                        // time it is shown.
                        eulaScroll.verticalNormalizedPosition = 1;
                    }
                    break;
                case LoginScreens.intro:
                    Hide();
                    introGroup.SetActive(true);
                    break;
            }

            // Runs after every switch, including one where the value matched no case.
            ui.GUIHandler.DisabledUIObjects = false;
        }

        void Hide()
        {
            loginUserGroup.SetActive(false);
            forgottenPasswordGroup.SetActive(false);
            registerUserGroup.SetActive(false);
            eulaGroup.SetActive(false);
            introGroup.SetActive(false);
        }

        public void LoginSuccess()
        {
            Debug.Log("Got auth token, load player selector");
            playerselector.PlayerSelector.StartPlayerSelector();
        }

        /// <summary>
        /// Same sequence as LoginDialog.Logout: drop the auto-login, select user 0 and save that
        /// user as the new auto-login, then open the player selector.
        /// </summary>
        public void PlayOffline()
        {
            user.UserHandler.Instance.RemoveAutoLogin(true);
            user.UserHandler.Instance.SelectUser(0);
            user.UserHandler.Instance.SaveAutoLogin(user.UserHandler.Instance.CurrentUser);
            playerselector.PlayerSelector.StartPlayerSelector();
        }
    }
}
