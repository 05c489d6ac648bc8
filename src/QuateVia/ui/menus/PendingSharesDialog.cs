/*
 * Lists the player shares the current user has received or sent, fetched from the game server the
 * first time the dialog is shown after Init. Init picks the purpose and arms a one-shot fetch
 * flag, OnShowMenu consumes it, FetchShares queues the server call behind a progress dialog, and
 * ListSharesCallback turns the reply into rows cloned from a hidden template child of the list.
 * Each row's details button opens ConfirmShareDialog, and its answer triggers a refetch. Leaving
 * the menus destroys the rows, and entries mirrors the rows currently shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

using QuateVia.connection;
using QuateVia.player;
using Localization;

namespace QuateVia.ui.menus {
	/// <summary>
	/// CMS dialog: shows a list of shares which you've received or sent
	/// </summary>
	public class PendingSharesDialog : ShareBaseMenu {

		/// <summary>
		/// share dialog purpose
		/// </summary>
		public enum ShareDialogType {
			/// <summary>
			/// shares which I've received
			/// </summary>
			PendingShares,

			/// <summary>
			/// shares which I've sent: these are marked as "created" in the server side
			/// </summary>
			SentShares
		}

		[SerializeField] private GameObject shareItemModel;
		[SerializeField] private RectTransform sharesListContents;
		[SerializeField] private Button doneButton;
		[SerializeField] private TMP_Text infoText;

		public ShareDialogType dialogPurpose { get; set; }

		private bool fetchShares;

		private List<PendingShareUIEntry> entries = new List<PendingShareUIEntry>();

		public void Init(ShareDialogType purpose) {
			dialogPurpose = purpose;
			shareItemModel.SetActive(false);

			fetchShares = true; //fetch shares the first time the dialog would get shown
			// Done stays disabled until the server replies; ListSharesCallback re-enables it on
			// success and on failure alike.
			doneButton.interactable = false;
		}

		internal override void OnShowMenu() {
			base.OnShowMenu();
			// Only the first show after Init queries the server; the flag is cleared so later
			// shows keep the existing rows.
			if (fetchShares) {
				FetchShares();
				fetchShares = false;
			}

			string infoTextCode = dialogPurpose == ShareDialogType.PendingShares ? "sharing_incomingShares" : "sharing_createdShares";
			infoText.text = Language.Get(infoTextCode);
		}

		private void FetchShares() {
			ClearShares();

			ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"));

			if(dialogPurpose == ShareDialogType.PendingShares) {
				GameServer.Instance.QueueNetworkCall(() => {
					GameServer.Instance.ListPendingShares(QuateVia.user.UserHandler.Instance.CurrentUser, null, ListSharesCallback);
				}, 10);
			} else if(dialogPurpose == ShareDialogType.SentShares) {
				GameServer.Instance.QueueNetworkCall(() => {
					GameServer.Instance.ListCreatedShares(QuateVia.user.UserHandler.Instance.CurrentUser, ListSharesCallback);
				}, 10);
			}
		}

		/// <summary>
		/// On failure the list is populated with an empty list, so old rows are removed and the
		/// dialog shows no shares instead of stale ones.
		/// </summary>
		private void ListSharesCallback(GraphoStatusCode result, List<PendingShare> shares) {
			ProgressDialogUI.CloseProgressDialog();
			doneButton.interactable = true;

			if(result == GraphoStatusCode.OK) {
				print("List shares: " + result + ", " + shares.Count + " shares");
				PopulateShares(shares);
			} else {
				Debug.LogError("Could not get pending/created shares: " + result);
				PopulateShares(new List<PendingShare>());
			}
		}

		internal override void OnLeavingMenus() {
			base.OnLeavingMenus();
			ClearShares();
		}

		private void PopulateShares(List<PendingShare> shares) {
			// The template is activated while cloning so each Instantiate copy starts active, then
			// hidden again so it never appears as a row itself.
			shareItemModel.SetActive(true);
			ClearShares();
			if(shares != null) {
				foreach(var share in shares) {
					AddShare(share);
				}
			}
			shareItemModel.SetActive(false);
		}

		private void ClearShares() {
			// clear all items except the model
			for(int i = sharesListContents.childCount - 1; i > 0; i--) {
				Destroy(sharesListContents.GetChild(i).gameObject);
			}
			entries.Clear();
		}

		private void AddShare(PendingShare share) {
			print(" - got share: " + share.authCode + ", " + share.sharerName);
			GameObject newItem = Instantiate(shareItemModel);
			PendingShareUIEntry entry = newItem.GetComponent<PendingShareUIEntry>();

			// player or group names?
			bool isGroupShare = share.groupNames != null && share.groupNames.Count > 0;
			// Group names win when present; for example, an empty groupNames with 3 player names
			// gives 3, formatted into the players unit text.
			int unitCount = isGroupShare ? share.groupNames.Count : share.playerNames.Count;
			string shareUnits = string.Format(Language.Get(isGroupShare ? "sharing_unitGroups": "sharing_unitPlayers"), unitCount);

			if(dialogPurpose == ShareDialogType.PendingShares) {
				entry.shareName.text = shareUnits;
				entry.shareInfo.text = string.Format(Language.Get("sharing_fromUser"), share.sharerName);

				entry.detailsButton.gameObject.SetActive(true);
				entry.shareCode.gameObject.SetActive(false);
			} else if(dialogPurpose == ShareDialogType.SentShares) {
				// Sent shares without a target email show "-" as their name, with the auth code
				// shown beside them.
				entry.shareName.text = string.IsNullOrEmpty(share.targetEmail) ? "-" : share.targetEmail;
				entry.shareInfo.text = shareUnits;
				entry.shareCode.text = share.authCode;

				entry.detailsButton.gameObject.SetActive(true);
				entry.shareCode.gameObject.SetActive(true);
			}


			// The lambda captures this row's share, so each details button opens its own share.
			entry.detailsButton.onClick.AddListener(() => {
				ViewShare(share);
			});

			// Passing false keeps the clone's local layout values instead of preserving its world
			// position under the new parent.
			newItem.transform.SetParent(sharesListContents, false);
			entries.Add(entry);
		}

		private void ViewShare(PendingShare share) {
			// show confirmation dialog
			MenuManager.Instance.SwitchMenu("ConfirmShareDialog", (go) => {
				ConfirmShareDialog confirmDialog = go.GetComponent<ConfirmShareDialog>();
				confirmDialog.Init(share, dialogPurpose == ShareDialogType.SentShares);

				// For received shares the answer goes to HandleShareAccepted and the list is
				// refetched either way; for sent shares it is refetched only when accepted.
				confirmDialog.listener = (accepted) => {
					if(dialogPurpose == ShareDialogType.PendingShares) {
						HandleShareAccepted(accepted);
						FetchShares();
					} else if(accepted) {
						FetchShares();
					}
				};
			});
		}
	}
}
