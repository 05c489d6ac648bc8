/*
 * Drives the forgotten-password form. Its email field is checked by an InputFieldValidator, and
 * the submit button is enabled only for a valid email while the auth server is idle. Submitting
 * shows a progress dialog and queues a reset request. ServerAnswered closes the dialog and reports
 * the outcome, returning to the login screen after a success message.
 */
using QuateVia.connection;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuateVia.login
{
	public class ForgotPassword : MonoBehaviour
	{
		[Header("Forgotten password")]
		public InputField forgotPassInput;
		public Button forgotPassButton;

		private new InputFieldValidator forgotPassValidator;

		private void Awake()
		{
			// The input field must carry an InputFieldValidator; the email check is attached to it
			// here.
			forgotPassValidator = forgotPassInput.GetComponent<InputFieldValidator>();
			forgotPassValidator.textValidator = EmailValidator.ValidateEmail;
		}

		public void RetrievePasswordFromServer()
		{
			Debug.Log("Retrieve pass");

			ProgressDialogUI.ShowProgressDialog(null, true, false);

			// The field text is read inside the queued lambda, so it is taken when the call runs
			// rather than when it is queued.
			AuthServer.Instance.QueueNetworkCall(() =>
			{
				AuthServer.Instance.RequestNewPasswordToEmail(forgotPassInput.text, ServerAnswered);
			}, 10);
		}

		public void Update()
		{
			forgotPassButton.interactable = forgotPassValidator.isValid && !AuthServer.InstanceProcessing;
		}

		public void ServerAnswered(AuthServer.RequestPasswordResult result)
		{
			ProgressDialogUI.CloseProgressDialog();
			if (result == AuthServer.RequestPasswordResult.succeeded)
			{
				MenuManager.Instance.ShowMessageDialog(null, Language.Get("loginscreen_retrievePassSucceeded", "Servers"),
				() =>
				{
					// Switching screens is deferred by one frame, after the message dialog's close
					// callback has returned.
					EventScheduler.Instance.ScheduleNextFrame(() =>
					{
						GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.LoginUser);
					});
				});
			}
			else
			{
				MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_retrievePassFailed", "Servers"), null);
			}
			Debug.Log("Server answered " + result);
		}
	}
}
