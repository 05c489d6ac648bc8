/*
 * Runs the change-password menu. Awake hooks up two InputFieldValidators: the new password must
 * pass PasswordValidator for the current user's name, and the repeat must match it while the first
 * one is valid. Update enables the submit button only while both are valid and the auth server
 * connection is available. Submitting shows a progress dialog and queues the request;
 * ServerAnswered closes the dialog and shows a message for the result.
 */
using System;
using static QuateVia.connection.AuthServer;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuateVia.ui.menus
{
    public class ChangePassword : BaseMenu
    {
        public InputField oldPass;
        public InputField newPass;
        public InputField newPass2;
        public Button submitButton;
        public Toggle logOutDevices;

        private InputFieldValidator password1Validator;
        private InputFieldValidator password2Validator;

        private void Awake()
        {
            password1Validator = newPass.GetComponent<InputFieldValidator>();
            password1Validator.textValidator = ValidateNewUserPassword;

            password2Validator = newPass2.GetComponent<InputFieldValidator>();
            // The repeat's validity depends on the first validator, so a weak new password also
            // keeps the repeat invalid even when the texts match.
            password2Validator.textValidator = text => password1Validator.isValid && newPass2.text == newPass.text;
        }

        private void OnEnable()
        {
            // Cleared each time the menu is shown, so nothing typed earlier survives a reopen.
            oldPass.text = string.Empty;
            newPass.text = string.Empty;
            newPass2.text = string.Empty;
            logOutDevices.isOn = false;
        }

        private void Update()
        {
            submitButton.interactable = password1Validator.isValid && password2Validator.isValid
            && connection.AuthServer.ConnectionAvailable;
        }

        public void SubmitToServer()
        {
            Debug.Log("Change password on server");
            // The thread-name and millisecond timestamp logs before queuing, after queuing and on
            // the answer show when the callback arrives compared with the submit call.
            Debug.Log(System.Threading.Thread.CurrentThread.Name + " start " + DateTime.Now.UnixTimeStampMilliSeconds());

            ProgressDialogUI.ShowProgressDialog(null, true, false);

            connection.AuthServer.Instance.QueueNetworkCall(() =>
                connection.AuthServer.Instance.ChangePassword(UserHandler.Instance.CurrentUser, oldPass.text, newPass.text, logOutDevices.isOn, ServerAnswered), 10d);

            Debug.Log(System.Threading.Thread.CurrentThread.Name + " end " + DateTime.Now.UnixTimeStampMilliSeconds());
        }

        public void ServerAnswered(ChangePasswordResult result)
        {
            Debug.Log(System.Threading.Thread.CurrentThread.Name + " server returned " + DateTime.Now.UnixTimeStampMilliSeconds());
            ProgressDialogUI.CloseProgressDialog();

            if (result == ChangePasswordResult.succeeded)
            {
                // Only success leaves the menu, and only once the dialog's callback runs. Errors
                // keep the user on the form.
                MenuManager.Instance.ShowMessageDialog(null, Language.Get("changePasswordSucceeded", "Servers"), () => BackToPreviousMenu());
            }
            else if (result == ChangePasswordResult.connectiondown)
            {
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("generalConnectionFailure", "Servers"), null);
            }
            else if (result == ChangePasswordResult.oldPasswordFailure)
            {
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("changePasswordPasswordFailed", "Servers"), null);
            }
            else if (result == ChangePasswordResult.passwordNotComplexEnough)
            {
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("newuser_password_tooltip", "Servers"), null);
            }
            else
            {
                // Any result not matched above falls through to the generic failure message.
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("changePasswordFailed", "Servers"), null);
            }

            Debug.Log("Server answered " + result);
        }

        private bool ValidateNewUserPassword(string password)
        {
            return PasswordValidator.ValidatePassword(password, UserHandler.Instance.CurrentUser.UserName);
        }
    }
}
