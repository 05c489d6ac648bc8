/*
 * Collects a target email and a sharer name, sends the selected player or player-group IDs to the
 * game server, then turns the same dialog into a result view. The caller sets DialogPurpose and
 * SelectedIDs before showing it. OnShowMenu resets the inputs, SharePlayers locks the canvas and
 * queues the request, and ShareCallback hides the inputs and shows a result caption. When no email
 * was given, it also shows the auth code. The done button reports success through
 * onShareFinishedEvent, whose listeners are dropped when the menu hides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using QuateVia;
using QuateVia.connection;
using QuateVia.login;
using QuateVia.user;
using Localization;

namespace QuateVia.ui.menus {

	/// <summary>
	/// Share players or player groups dialog
	/// </summary>
	public class SharePlayersDialog : BaseMenu {
		/// <summary>
		/// dialog purpose tells whether we're sharing players
		/// or player groups - or something else
		/// </summary>
		public enum ShareDialogType {
			SharePlayers,
			SharePlayerGroups
		};

		/// <summary>
		/// Serializable so the event and its listeners can be edited in the Unity Inspector.
		/// </summary>
		[Serializable]
		public class ShareFinishedEvent : UnityEvent<bool> {
		}

		public ShareDialogType DialogPurpose { get; set; }

		public List<long> SelectedIDs { get; set; }

		/// <summary>
		/// Event called when share dialog closes
		/// </summary>
		public ShareFinishedEvent onShareFinishedEvent = new ShareFinishedEvent();

		[SerializeField] private TMP_Text captionText;

		// target email address
		[Space]
		[SerializeField] private GameObject emailArea;
		[SerializeField] private TMP_InputField emailField;
		[SerializeField] private TMPInputFieldValidator targetEmailValidator;

		// share originator name
		[Space]
		[SerializeField] private GameObject userNameArea;
		[SerializeField] private TMP_InputField userNameField;
		[SerializeField] private TMPInputFieldValidator sharerNameValidator;

		// share id
		[Space]
		[SerializeField] private GameObject codeArea;
		[SerializeField] private TMP_InputField codeField;

		[Header("Buttons")]
		[SerializeField] private Button shareButton;
		[SerializeField] private Image shareButtonIcon;
		[SerializeField] private TMP_Text shareButtonText;
		[SerializeField] private Sprite playersSprite;
		[SerializeField] private Sprite groupsSprite;

		// post-sharing done buttons
		[SerializeField] private GameObject doneButton;

		private CanvasGroup canvasGroup;

		/// <summary>
		/// Set by ShareCallback and read by SharingDone, which reports the negation as the success
		/// flag.
		/// </summary>
		private bool shareError;
		/// <summary>
		/// Snapshot of the email taken at submit time; ShareCallback uses it to choose between the
		/// email and code result layouts.
		/// </summary>
		private string emailText;

		private void Awake() {
			// The canvas group is used to block all input on the dialog while a share request is
			// in flight.
			canvasGroup = gameObject.AddOrGetComponent<CanvasGroup>();

			targetEmailValidator.textValidator = ValidateTargetEmail;
			sharerNameValidator.textValidator = ValidateSharerName;

			doneButton.GetComponent<Button>().onClick.AddListener(SharingDone);
		}

		/// <summary>
		/// Accepts either a valid email or a 3–64 character name without any of &lt; &gt; * \ / [ ]
		/// @; "Team Blue" passes, "ab" fails on length.
		/// </summary>
		private bool ValidateSharerName(string sharerName) {
			// allow email addresses to be used as the name
			if(EmailValidator.ValidateEmail(sharerName))
				return true;

			// allow valid "non-email" names
			if(sharerName.Length < 3 || sharerName.Length > 64)
				return false;

			// Anchored at both ends, so a single forbidden character anywhere in the name fails
			// the match.
			var match = System.Text.RegularExpressions.Regex.Match(sharerName, @"^[^<>*\\/\[\]@]*$");
			if(!match.Success)
				return false;

			return true;
		}

		private bool ValidateTargetEmail(string email) {
			// not allowed for current user's email
			if(email.EqualsIgnoreCase(UserHandler.Instance.CurrentUser.UserName)) {
				return false;
			}

			// allow empty (creates code instead, -> copy-by-hand)
			// or a valid email address
			return string.IsNullOrEmpty(email) || EmailValidator.ValidateEmail(email);
		}

		public void UpdateShareButtonStatus() {
			// Sharing is allowed only while both validators currently report valid input.
			shareButton.interactable = targetEmailValidator.isValid && sharerNameValidator.isValid;
		}

		internal override void OnLeavingMenus() {
			base.OnLeavingMenus();
			// Clears the selection so a later open needs fresh IDs from the caller.
			SelectedIDs = null;
			emailText = null;
		}

		internal override void OnHideMenu() {
			base.OnHideMenu();
			// Removes the listeners so a later open does not notify a previous caller.
			onShareFinishedEvent.RemoveAllListeners();
		}

		internal override void OnShowMenu() {
			base.OnShowMenu();
			canvasGroup.interactable = true;

			emailArea.SetActive(true);
			userNameArea.SetActive(true);
			codeArea.SetActive(false);
			shareButton.gameObject.SetActive(true);
			doneButton.SetActive(false);

			emailField.text = string.Empty;
			// The sharer name is prefilled with the current user's name.
			userNameField.text = UserHandler.Instance.CurrentUser.UserName;

			// With nothing selected, the share button is hidden, so the dialog cannot submit; the
			// error is only logged.
			if(SelectedIDs == null || SelectedIDs.Count <= 0) {
				Debug.LogError("No player / group IDs selected to be shared!");
				shareButton.gameObject.SetActive(false);
			}

			captionText.text = string.Format(Language.Get("playerGroups_shareCaption"), GetUnit());
			if(DialogPurpose == ShareDialogType.SharePlayers) {
				shareButtonIcon.sprite = playersSprite;
				shareButtonText.text = Language.Get("playerGroups_sharePlayers");
			} else {
				shareButtonIcon.sprite = groupsSprite;
				shareButtonText.text = Language.Get("playerGroups_sharePlayerGroups");
			}
		}

		private string GetUnit() {
			if(DialogPurpose == ShareDialogType.SharePlayerGroups) {
				return Language.Get("playerGroups_unitPlayerGroups");
			}
			return Language.Get("playerGroups_unitPlayers");
		}

		public void SharePlayers() {
			canvasGroup.interactable = false;
			print("email: " + emailField.text);
			print("user name: " + userNameField.text);
			emailText = emailField.text;

			ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressSharing"));
			shareError = false;

			if(DialogPurpose == ShareDialogType.SharePlayerGroups) {
				// Builds one OWNER right per selected group, parallel to SelectedIDs; for example,
				// 3 groups give 3 OWNER entries.
				List<GroupRightsType> permissions = new List<GroupRightsType>(SelectedIDs.Count);
				for(int i = 0; i < SelectedIDs.Count; i++) {
					permissions.Add(GroupRightsType.OWNER);
				}
				// The lambda reads the field texts when the queued call runs, not when the button
				// was pressed.
				GameServer.Instance.QueueNetworkCall(() => {
					GameServer.Instance.SharePlayerGroup(UserHandler.Instance.CurrentUser, userNameField.text, SelectedIDs, permissions, emailField.text, ShareCallback);
				}, 10);
			} else {
				GameServer.Instance.QueueNetworkCall(() => {
					GameServer.Instance.SharePlayers(UserHandler.Instance.CurrentUser, userNameField.text, SelectedIDs, emailField.text, ShareCallback);
				}, 10);
			}
		}

		private void ShareCallback(GraphoStatusCode result, string authCode) {
			string sharingSubject = DialogPurpose == ShareDialogType.SharePlayers ? "players" : "player groups";

			if(result != GraphoStatusCode.OK) {
				Debug.LogError("Failed to share " + sharingSubject + ": " + result);
				shareError = true;
			} else {
				Debug.Log(" - Shared " + sharingSubject + ", auth: " + authCode);
			}

			ProgressDialogUI.CloseProgressDialog();

			// True when no email was entered, which is the code-share case; the code area appears
			// only then, and only if a non-empty auth code came back.
			bool byEmail = string.IsNullOrEmpty(emailText);

			canvasGroup.interactable = true;
			emailArea.SetActive(false);
			userNameArea.SetActive(false);
			codeArea.SetActive(byEmail && authCode != null && authCode.Length > 0);
			doneButton.SetActive(true);

			shareButton.gameObject.SetActive(false);

			// With an email given, success names the recipient in the caption; failure shows the
			// failed caption.
			if(!byEmail) {
				if(!shareError) {
					captionText.text = string.Format(Language.Get("playerGroups_captionSharedEmail"), GetUnit(), emailText);
				} else {
					// On failure the code area is hidden even if a code was returned.
					codeArea.SetActive(false);
					captionText.text = Language.Get("playerGroups_captionShareFailed");
				}
			} else {
				if(!shareError) {
					captionText.text = string.Format(Language.Get("playerGroups_captionSharedCode"), GetUnit());
					codeField.text = authCode;
				} else {
					codeArea.SetActive(false);
					captionText.text = Language.Get("playerGroups_captionShareFailed");
				}
			}
		}

		/// <summary>
		/// Returns to the previous menu in every case.
		/// </summary>
		public void CloseDialog(bool cancelled) {
			BackToPreviousMenu();
		}

		private void SharingDone() {
			// call listeners & cleanup
			if(onShareFinishedEvent != null) {
				// Reports true when the last share succeeded; closing the dialog is left to the
				// listeners.
				onShareFinishedEvent.Invoke(!shareError);
			}
		}
	}
}
