/*
 * Shows the current user's saved logins, fetched from AuthServer, and lets the user revoke a
 * selection of them. Start calls LoadLogins, which queues a ListLogins call. ListCallback clones
 * the loginItemModel template once per login into loginContainer and keeps the SavedLoginEntry
 * components in entries. RevokeLogins sends the selected logins through a queued RemoveLogins
 * call, and RevokeCallback destroys the rows and reloads the list. SelectionsChanged and ToggleAll
 * keep applyButton interactable only while a row is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.connection;
using static QuateVia.connection.AuthServer;
using QuateVia.user;

namespace QuateVia.ui.menus
{
    public class ManageLoginsDialog : BaseMenu
    {
        [SerializeField]
        private GameObject loginsObj;
        [SerializeField]
        private Transform loginContainer;
        [SerializeField]
        private GameObject loginItemModel;
        [SerializeField]
        private GameObject loadingIcon;
        [SerializeField]
        private Button applyButton;

        /// <summary>
        /// Rows from the latest successful fetch; this is assigned only in ListCallback.
        /// </summary>
        private List<SavedLoginEntry> entries;
        /// <summary>
        /// Set by RevokeLogins when a selected login matches this device's name; read by
        /// RevokeCallback.
        /// </summary>
        private bool reauthNeeded;

        public ManageLoginsDialog()
        {
        }

        private void Start()
        {
            loginsObj.SetActive(false);
            loadingIcon.SetActive(true);
            LoadLogins();
        }

        /// <summary>
        /// The loading icon replaces the list until the callback arrives.
        /// </summary>
        private void LoadLogins()
        {
            loginsObj.SetActive(false);
            loadingIcon.SetActive(true);

            AuthServer.Instance.QueueNetworkCall(delegate
                 {
                  AuthServer.Instance.ListLogins(UserHandler.Instance.CurrentUser, ListCallback);
              },10);
        }

        private void ListCallback(User user, GraphoStatusCode result, List<SavedLogin> logins)
        {
            loadingIcon.SetActive(false);
            loginsObj.SetActive(true);

            if (result == GraphoStatusCode.OK)
            {
                Debug.Log("Fetched " + logins.Count + " logins");

                // The template is activated during cloning so each copy starts active, then
                // deactivated so only the copies show.
                loginItemModel.SetActive(true);

                // Negating CompareTo sorts in descending order, so a later access date comes
                // before an earlier one.
                logins.Sort(delegate(SavedLogin a, SavedLogin b)
                {
                    return -a.lastAccessDate.CompareTo(b.lastAccessDate);
                });

                entries = new List<SavedLoginEntry>();

                foreach (SavedLogin login in logins)
                {
                    GameObject entryObj = Instantiate(loginItemModel);
                    entryObj.transform.SetParent(loginContainer, false);
                    var entry = entryObj.GetComponent<SavedLoginEntry>();
                    entry.savedLogin = login;

                    entries.Add(entry);
                }

                loginItemModel.SetActive(false);
            }
            else
            {
                // On failure, an error dialog is shown and the dialog leaves through
                // BackToPreviousMenu instead of showing an empty list.
                MenuManager.Instance.ShowErrorDialog("Error", "Could not fetch logins from the server:\n" + result);
                BackToPreviousMenu();
            }
        }

        /// <summary>
        /// Collects the selected rows; nothing is sent when none are selected.
        /// </summary>
        public void RevokeLogins()
        {
            List<SavedLogin> logins = new List<SavedLogin>();
            string currentDevice = Ekapeli.deviceName;
            reauthNeeded = false;

            foreach (SavedLoginEntry entry in entries)
            {
                if (entry.selected)
                {
                    logins.Add(entry.savedLogin);

                    // A selected login whose deviceName equals Ekapeli.deviceName is this device's
                    // own login.
                    if (currentDevice == entry.savedLogin.deviceName)
                    {
                        reauthNeeded = true;
                    }
                }
            }

            if (logins.Count > 0)
            {
                loadingIcon.SetActive(true);
                AuthServer.Instance.QueueNetworkCall(delegate
                {
                    AuthServer.Instance.RemoveLogins(UserHandler.Instance.CurrentUser, logins, RevokeCallback);
                }, 10);
            }
        }

        private void RevokeCallback(User user, GraphoStatusCode result)
        {
            loadingIcon.SetActive(false);

            if (result == GraphoStatusCode.OK)
            {
                if (reauthNeeded)
                {
                    // The returned user's token is cleared only when this device's own login was
                    // among those revoked.
                    user.AuthToken = null;
                }

                // All rows are destroyed and rebuilt by LoadLogins, so the list reflects the
                // server rather than local removals.
                for (int i=entries.Count-1; i>=0; --i)
                {
                    Destroy(entries[i].gameObject);
                }
                entries.Clear();

                LoadLogins();
            }
            else
            {
                MenuManager.Instance.ShowErrorDialog("Error", "Failed to revoke logins:\n" + result);
            }
        }

        /// <summary>
        /// Enables applyButton as soon as one selected row is found; with no rows, or none
        /// selected, it is disabled.
        /// </summary>
        public void SelectionsChanged()
        {
            foreach (SavedLoginEntry entry in entries)
            {
                if (entry.selected)
                {
                    applyButton.interactable = true;
                    return;
                }
            }

            applyButton.interactable = false;
        }

        /// <summary>
        /// If every row is selected, deselects all; otherwise selects all. With 2 of 3 selected,
        /// all 3 become selected and apply is enabled. With 3 of 3, none stay selected and apply is
        /// disabled. An empty list counts as all selected, so apply ends disabled.
        /// </summary>
        public void ToggleAll()
        {
            bool anySelected = true;

            foreach (SavedLoginEntry entry in entries)
            {
                if (!entry.selected)
                {
                    anySelected = false;
                    break;
                }
            }

            bool selectAll = !anySelected;

            foreach (SavedLoginEntry entry in entries)
            {
                entry.selected = selectAll;
            }

            applyButton.interactable = selectAll;
        }
    }
}
