using System;
using QuateVia.user;
using UnityEngine;
using Localization;

// This script checks if the current user needs entering one time passowrd when updating player progress.
namespace QuateVia.ui.menus
{
	public class PasswordChecker : MonoBehaviour
	{
		public delegate void PasswordDelegate(PasswordResult result);
		public enum PasswordResult { OK, WRONG, CANCELED};

		//Password is also asked when school switches back to wall-to-wall, this is way of checking it's done only once per timeout time.
		public const double PASSWORD_TIMEOUT = 120; //Seconds
		public static long lastUserID; //If it's 0 when we start, we ask for password.
		public static DateTime lastPWVerifiedTime = new DateTime(0);

		/// <summary>
		/// Local users never get a password prompt; the listener gets CANCELED, not OK, so callers
		/// treat a local user as not verified.
		/// </summary>
		public static void PasswordCheck(PasswordDelegate listener, string title = null)
		{
			if(UserHandler.Instance.CurrentUser.isLocal)
			{
				listener(PasswordResult.CANCELED);
				return;
			}
			else
			{
				// A verified password is reused only for the same user within PASSWORD_TIMEOUT
				// seconds, e.g. verified at 10:00:00, a new check at 10:01:30 is 90 s old and
				// passes without a dialog.
				if(lastUserID == UserHandler.Instance.CurrentUser.UserID)
				{
					if((DateTime.Now - lastPWVerifiedTime).TotalSeconds <= PASSWORD_TIMEOUT)
					{
						listener(PasswordResult.OK);
						return;
					}
				}
				
				if(String.IsNullOrEmpty(title))
				{
					title = Language.Get("general_enter_password");
				}
				
				TextFieldDialog.TextFieldDialogResult dialogCB = delegate (bool canceled, string password) 
				{
					// Set whatever the outcome, so a cancel or wrong password still records this
					// user; the timestamp is cleared when the user changes and only moves forward
					// on success, which keeps the reuse window closed.
					if(lastUserID != UserHandler.Instance.CurrentUser.UserID)
					{
						lastPWVerifiedTime = new DateTime(0);
					}
					lastUserID = UserHandler.Instance.CurrentUser.UserID;
					// With no AuthServer instance the entered password cannot be checked, so it is
					// reported as CANCELED rather than WRONG.
					if(!canceled && connection.AuthServer.hasInstance)
					{
						ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);
						
						connection.AuthServer.Instance.QueueNetworkCall( delegate () {
							connection.AuthServer.Instance.VerifyPassword(UserHandler.Instance.CurrentUser, password, delegate (connection.AuthServer.VerifyPasswordResult result) 
							{
								// Closed before the switch so the progress dialog never stays up
								// behind the error dialog.
								ProgressDialogUI.CloseProgressDialog();
								switch(result)
								{
									case connection.AuthServer.VerifyPasswordResult.passwordok:
									lastPWVerifiedTime = DateTime.Now;
									listener(PasswordChecker.PasswordResult.OK);
									
									break;
									case connection.AuthServer.VerifyPasswordResult.passwordwrong:
									// A server that cannot be reached is shown and reported the
									// same as a wrong password.
									case connection.AuthServer.VerifyPasswordResult.connectiondown:
									// WRONG is sent only after the user dismisses the error
									// dialog.
									MenuManager.Instance.ShowErrorDialog(Language.Get("loginscreen_passfield", "Servers"), Language.Get("playerManager_passwordVerifyFailed"), delegate() { 
										listener(PasswordChecker.PasswordResult.WRONG);
									});
									break;
								}
							});
						}, 10);
					}
					else
					{
						listener(PasswordChecker.PasswordResult.CANCELED);
					}
				};
				
				TextFieldDialog dialog = MenuManager.Instance.ShowTextFieldDialog(title, Language.Get("loginscreen_passfield", "Servers"), dialogCB);
				// Masks the typed text; set after the dialog is shown because the dialog instance
				// only exists then.
				dialog.IsPassword = true;
				
			}
		}
	}
}
