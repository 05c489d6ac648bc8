/*
 * Runs the email/password login form. Validators on both inputs gate the submit button every
 * frame. Pressing it shows a progress dialog and queues a password login with the device name and
 * the stay-logged-in choice. The callback closes the dialog and maps the returned status either to
 * loginSuccessEvent or to a matching error dialog.
 */
using QuateVia.connection;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Localization;

namespace QuateVia.login
{
	public class UserLogin : MonoBehaviour
	{
		[Header("Login")]
		public InputField loginEmailInput;
		public InputField loginPasswordInput;
		public Button loginSubmitButton;
		public Toggle stayLoggedToggle;

		/// <summary>
		/// Listeners are notified once a login attempt reports OK or PasswordOkRequireChange.
		/// </summary>
		public UnityEvent loginSuccessEvent = new UnityEvent();

		private new InputFieldValidator emailValidator;
		private new InputFieldValidator passwordValidator;

		void Awake()
		{
			emailValidator = loginEmailInput.GetComponent<InputFieldValidator>();
			// Both checks only require at least three characters, so "ab" fails and "abc" passes.
			// The email format is not checked here.
			emailValidator.textValidator = (text) => { return text.Length > 2; };
			passwordValidator = loginPasswordInput.GetComponent<InputFieldValidator>();
			passwordValidator.textValidator = (text) => { return text.Length > 2; };
		}

		public void LoginButtonPressed()
		{
			ProgressDialogUI.ShowProgressDialog(Language.Get("login_wait", "Servers"), true, false);

			// The device name is read now and captured by the lambda, while the field texts and
			// toggle are read when the queued call runs.
			string devName = Ekapeli.deviceName;

			AuthServer.Instance.QueueNetworkCall(() =>
			{
				AuthServer.Instance.LoginWithPassword(loginEmailInput.text, loginPasswordInput.text, devName, stayLoggedToggle.isOn, LoginWithPasswordCallback);
			}, 10);
		}

		void LoginWithPasswordCallback(GraphoStatusCode result, long secondsLeftToLoginAgain)
		{
			ProgressDialogUI.CloseProgressDialog();
			switch (result)
			{
				case GraphoStatusCode.OK:
				// A login that demands a password change is treated the same as a plain success
				// here.
				case GraphoStatusCode.PasswordOkRequireChange:
					loginSuccessEvent?.Invoke();
					break;
				case GraphoStatusCode.NoConnection:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginFailedNoConnection", "Servers"), null);
					break;
				case GraphoStatusCode.UserNotActive:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginFailedUserInactive", "Servers"), null);
					break;
				case GraphoStatusCode.InvalidLogin:
					// Invalid credentials open a dedicated dialog instead of a generic one. Its
					// message is set and its forgot-password action is wired to the
					// forgotten-password screen.
					MenuManager.Instance.SwitchMenu("LoginErrorDialog", (go) =>
					{
						var dialog = go.GetComponent<LoginFailDialog>();
						dialog.message.text = Language.Get("loginscreen_usernameOrPasswordFailed", "Servers");
						dialog.forgotPasswordListener = () =>
						{
							GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
						};
					});
					break;
				case GraphoStatusCode.BruteForceIP:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_bruteforce", "Servers"), null);
					break;
				case GraphoStatusCode.BruteForceUser:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_bruteforce", "Servers"), null);
					break;
				// Unlisted statuses show an unlocalised message with the status name appended.
				default:
					MenuManager.Instance.ShowErrorDialog("Error", "Error during login - " + result, null);
					break;
			}
		}
		public void Update()
		{
			loginSubmitButton.interactable = emailValidator.isValid && passwordValidator.isValid;
		}
	}
}
