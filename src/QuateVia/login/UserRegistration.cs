/*
 * Drives the sign-up form on the login screen. Awake attaches a validation function to each of the
 * three input fields. Update enables the submit button only while all three are valid and
 * AuthServer reports a connection. CreateNewUser shows a progress dialog and queues the
 * registration call. UserRegisteredCallback closes that dialog and maps each result to a message
 * or screen.
 */
using QuateVia.connection;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.UI;
using Localization;

// Controls the user registration in the login screen.
namespace QuateVia.login 
{
	public class UserRegistration : MonoBehaviour
	{

		// New user.
		[Header("New user")] 
		public InputField newUserEmailInput;
		public InputField newUserPasswordInput;
		public InputField newUserPasswordInput2;

		public Button newUserSubmitButton;

		private InputFieldValidator emailValidator;
		private InputFieldValidator password1Validator;
		private InputFieldValidator password2Validator;


		private void Awake()
		{
			emailValidator = newUserEmailInput.GetComponent<InputFieldValidator>();
			// Email is checked only for format here; whether the account already exists is
			// reported later as userexists.
			emailValidator.textValidator = EmailValidator.ValidateEmail;

			password1Validator = newUserPasswordInput.GetComponent<InputFieldValidator>();
            // The password rule also receives the current email text, so editing the email can
            // change whether the same password passes.
            password1Validator.textValidator = ValidateNewUserPassword;

            password2Validator = newUserPasswordInput2.GetComponent<InputFieldValidator>();
            // The confirmation is valid only when the first password is itself valid and both
            // texts match exactly.
            password2Validator.textValidator = (text) => {
                return password1Validator.isValid && newUserPasswordInput2.text == newUserPasswordInput.text;
            };

		}


		// Create a new user.
		public void CreateNewUser()
		{
			Debug.Log("Create new user");

			// The progress dialog stays open until UserRegisteredCallback runs, which closes it
			// before handling any result.
			ProgressDialogUI.ShowProgressDialog(Language.Get("registering_wait", "Servers"), true, false);

			AuthServer.Instance.QueueNetworkCall(() => {
				AuthServer.Instance.RegisterUser(newUserEmailInput.text, newUserPasswordInput.text, UserRegisteredCallback);
			},10.0);

		}

		private void UserRegisteredCallback(AuthServer.RegisterUserResult result)
		{
			ProgressDialogUI.CloseProgressDialog();
			switch (result)
			{
				// On success, nothing is cleared until the user dismisses the message; the
				// clearing and screen switch happen in the dismissal callback.
				case AuthServer.RegisterUserResult.succeeded:

					// Clear input fields.
					MenuManager.Instance.ShowMessageDialog(null, Language.Get("registration_successInfo", "Servers"), () =>
					{
						newUserEmailInput.text = string.Empty;
						newUserPasswordInput.text = string.Empty;
						newUserPasswordInput2.text = string.Empty;
						newUserSubmitButton.interactable = false;

						// The switch to the login view is deferred to the next frame through
						// EventScheduler instead of running inside the dialog callback.
						EventScheduler.Instance.ScheduleNextFrame(() =>
						{
							LoginScreen loginScreen = GameModule.FindModule<LoginScreen>();
							loginScreen.ShowScreen(LoginScreens.LoginUser);
						});
						
					});
					break;
				case AuthServer.RegisterUserResult.userexists:
					// Unlike the other failures, this one opens a dialog with a link to the
					// forgot-password screen.
					MenuManager.Instance.SwitchMenu("LoginErrorDialog", delegate (GameObject go)
					{
						LoginFailDialog td = go.GetComponent<LoginFailDialog>();
						td.message.text = Language.Get("registrationFailedUserAlreadyExists", "Servers");
                        td.forgotPasswordListener = delegate ()
                        {
                            GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
                        };
					});
					break;
				case AuthServer.RegisterUserResult.usernamebad:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("registrationFailedBadUserName", "Servers"), null);
					break;
				case AuthServer.RegisterUserResult.passwordbad:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("passwordNotStrongEnough", "Servers") + " " + Language.Get("newuser_password_tooltip", "Servers"), null);
					break;
				case AuthServer.RegisterUserResult.connectiondown:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginFailedNoConnection", "Servers"), null);
					break;
				case AuthServer.RegisterUserResult.bruteforced:
					MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_bruteforce", "Servers"), null);
					break;
				case AuthServer.RegisterUserResult.otherfailure:
				// otherfailure and any result not listed above share the generic message.
				default:
					MenuManager.Instance.ShowErrorDialog("Error", "Unknown error.", null);
					break;
			}
		}

		

		/// <summary>
		/// Update recomputes interactable every frame, so any other assignment to it, such as the
		/// one after a successful registration, lasts at most one frame.
		/// </summary>
		public void Update()
		{
			bool shouldbeActive = emailValidator.isValid && password1Validator.isValid && password2Validator.isValid && AuthServer.ConnectionAvailable;

			newUserSubmitButton.interactable = shouldbeActive;
		}

		private bool ValidateNewUserPassword(string password)
		{
			return PasswordValidator.ValidatePassword(password, newUserEmailInput.text);
		}
	}

}
