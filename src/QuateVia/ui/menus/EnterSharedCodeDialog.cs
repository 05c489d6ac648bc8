/*
 * Takes a share code from the user, asks the server for the matching pending share and hands it to
 * ConfirmShareDialog. The validator gates the accept button, and VerifyCode queues the lookup. The
 * callback opens the confirmation only when exactly one share comes back; otherwise it shows an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using Localization;

namespace QuateVia.ui.menus
{
    public class EnterSharedCodeDialog : ShareBaseMenu
    {
        [SerializeField]
        private TMP_InputField codeField;
        [SerializeField]
        private TMPInputFieldValidator validator;
        [SerializeField]
        private Button acceptButton = null;

        private string enteredCode;  

        private void Awake()
        {
            // Attaches the code format check to this field's validator.
            validator.textValidator += ValidateCode;
        }

        private bool ValidateCode(string text)
        {
            // Accepts three groups of four word characters with optional hyphens, after trimming;
            // \w already covers digits. For example, "ab12-cd34-ef56" and "ab12cd34ef56" pass, but
            // "ab12-cd3" fails.
            if (Regex.IsMatch(text.Trim(), @"\A(\w|\d){4}-?(\w|\d){4}-?(\w|\d){4}\Z"))
            {
                return true;
            }
            return false;
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();

            // Disabled each time the menu is shown, until the field validates.
            acceptButton.interactable = false;
        }

        public void UpdateButtonStatus()
        {
            acceptButton.interactable = validator.isValid;
        }

        public void VerifyCode()
        {
            // Copied into a field, so the queued call reads this value rather than the live input.
            enteredCode = codeField.text;
            ProgressDialogUI.ShowProgressDialog(string.Empty, true, false);
            GameServer.Instance.QueueNetworkCall(() => 
            { 
                GameServer.Instance.ListPendingShares(UserHandler.Instance.CurrentUser, enteredCode, PendingShareCallback); 
            }, 10d);
        }

        private void PendingShareCallback(GraphoStatusCode result, List<PendingShare> share)
        {
            ProgressDialogUI.CloseProgressDialog();

            // Any other count, even with an OK result, falls through to the error branch.
            if (result == GraphoStatusCode.OK && share.Count == 1)
            {
                // Cleared only on success, so a failing code stays in the field for editing.
                codeField.text = string.Empty;
                ConfirmShare(share[0]);              
            }
            else if (result == GraphoStatusCode.InvalidAuthCode)
            {        
                // A rejected code is logged at normal level rather than as an error; the user sees
                // the same message in both cases.
                Debug.Log("Failed to retrieve the share from the server: " + result);
                MenuManager.Instance.ShowErrorDialog(
                    Language.Get("playerGroups_error"), 
                    Language.Get("sharing_failedToGetShare"));
            }
            else
            {
                Debug.LogError("Failed to retrieve the share from the server: " + result);
                MenuManager.Instance.ShowErrorDialog(
                    Language.Get("playerGroups_error"), 
                    Language.Get("sharing_failedToGetShare"));
            }
        }

        private void ConfirmShare(PendingShare share)
        {
            MenuManager.Instance.SwitchMenu("ConfirmShareDialog", (dialog) =>
            {
                ConfirmShareDialog confim = dialog.GetComponent<ConfirmShareDialog>();
                confim.Init(share);
                // When the confirmation dialog reports, the listener goes back a menu and then
                // passes the result to HandleShareAccepted.
                confim.listener = (accepted) =>
                {
                    BackToPreviousMenu();
                    HandleShareAccepted(accepted);
                };
            });
        }
    }
}
