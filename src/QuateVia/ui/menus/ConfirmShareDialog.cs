/*
 * Shows a pending share and reports the server's confirmation through a boolean listener. Init
 * picks one of two layouts. The owner layout lists the shared names with only a remove button. The
 * recipient layout names the sharer and shows accept and decline buttons. ConfirmShare shows a
 * progress dialog and queues a server confirmation with the share's auth code. The callback
 * records the outcome in wasAccepted and goes back, and CallListeners passes that flag to the
 * listener.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using Localization;

namespace QuateVia.ui.menus
{
    public class ConfirmShareDialog : BaseMenu
    {
        [SerializeField]
        private TMP_Text shareTitle;
        [SerializeField]
        private TMP_Text shareNames;
        [SerializeField]
        private TMP_Text shareQuestion;
        [SerializeField]
        private Button acceptButton = null;
        [SerializeField]
        private Button declineButton = null;
        [SerializeField]
        private Button removeButton = null;

        /// <summary>
        /// Set by Init; its authCode is what ConfirmShare sends.
        /// </summary>
        private PendingShare share;
        public BoolDelegate listener;
        /// <summary>
        /// The outcome handed to the listener; it stays false unless a confirmation succeeds.
        /// </summary>
        private bool wasAccepted;
        /// <summary>
        /// Set in Init; it switches both the layout and how the callback reads the result.
        /// </summary>
        private bool ownerDialog;

        public void Init(PendingShare share, bool ownerDialog = false)
        {          
            this.share = share;
            this.ownerDialog = ownerDialog;

            // Reset on every Init so a reused dialog does not report an earlier result.
            wasAccepted = false;

            if (ownerDialog)
            {
                // Group names take precedence over player names; if both lists are null, the title
                // and names keep whatever text they already had.
                if (share.groupNames != null)
                {
                    shareTitle.text = Language.Get("sharing_ownerGroupsTitle");
                    shareNames.text = share.groupNames.ListToString("\n");                
                }
                else if (share.playerNames != null)
                {
                    shareTitle.text = Language.Get("sharing_ownerPlayersTitle");
                    shareNames.text = share.playerNames.ListToString("\n");                
                }
                shareQuestion.text = Language.Get("sharing_ownerRemoveQuestion");
                acceptButton.gameObject.SetActive(false);
                declineButton.gameObject.SetActive(false);
                removeButton.gameObject.SetActive(true);
            } 
            else
            {
                if (share.groupNames != null)
                {
                    shareTitle.text = string.Format(Language.Get("sharing_confirmGroupShare"), share.sharerName);
                    shareNames.text = share.groupNames.ListToString("\n");                 
                }
                else if (share.playerNames != null)
                {
                    shareTitle.text = string.Format(Language.Get("sharing_confirmPlayerShare"), share.sharerName);
                    shareNames.text = share.playerNames.ListToString("\n");                  
                }
                shareQuestion.text = Language.Get("sharing_confirmShareQuestion");
                acceptButton.gameObject.SetActive(true);
                declineButton.gameObject.SetActive(true);
                removeButton.gameObject.SetActive(false);
            }
        }

        internal override void CallListeners()
        {
            // Invoked without a null check, so the listener must be assigned before this runs.
            listener(wasAccepted);
        }

        public void ConfirmShare(bool accept)
        {
            Debug.Log("Accept share: " + accept);

            ProgressDialogUI.ShowProgressDialog(string.Empty, true, false);
            GameServer.Instance.QueueNetworkCall(() => 
            { 
                // Both accept and decline go through this one call, differing only in the accept
                // flag.
                GameServer.Instance.ConfirmShare(UserHandler.Instance.CurrentUser, share.authCode, accept, ConfirmShareCallback); 
            }, 10d);
        }

        private void ConfirmShareCallback(GraphoStatusCode result, bool accepted)
        {
            ProgressDialogUI.CloseProgressDialog();

            if (result == GraphoStatusCode.OK)
            {
                if (ownerDialog)
                {
                    // For the owner, any successful call counts as accepted, whatever the server's
                    // accepted flag says.
                    wasAccepted = true;
                } 
                else
                {
                    wasAccepted = accepted;
                }
                BackToPreviousMenu();
            }
            else
            {
                Debug.LogError("Failed to confirm share on the server: " + result);
                // On failure the dialog stays open and wasAccepted keeps its value, so the user
                // can retry or cancel.
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_confirmShareFailed") + " " + result);
            }
        }

        public void Cancel()
        {
            // Cancelling needs no server call and always reports false.
            wasAccepted = false;
            BackToPreviousMenu();
        }
    }
}
