/*
 * Feedback form menu. Each time it is shown, it clears the inputs, fills the email from the
 * signed-in user unless the user is local, and offers a saved screenshot if one loads. Submit is
 * enabled only while the trimmed feedback text is non-empty. Sending runs as a coroutine that
 * locks the form and menu input, waits for FeedbackSender, and then shows a success or an error
 * dialog.
 */
using System.Collections;
using QuateVia.camera;
using UnityEngine;
using UnityEngine.UI;
using Assets.shared.Script.GBClient.Connection;
using QuateVia.user;
using TMPro;
using Localization;

namespace QuateVia.ui.menus
{
	public class FeedbackScreen : BaseMenu
	{
		public Button submitButton;
		public TMP_InputField feedbackInput;
		public TMP_InputField emailInput;
		public Button backButton;

		public GameObject waitAnimation;

		public GameObject screenshotFrame;
		public RawImage screenshot;
		public Toggle screenshotToggle;

		/// <summary>
		/// True only when OnShowMenu loaded a screenshot; it controls whether the toggle shows and
		/// whether a screenshot is sent.
		/// </summary>
		private bool haveScreenshot;

		private bool userWantsToSendScreenshot = true;

		public bool UserWantsToSendScreenshot
		{
			get { return userWantsToSendScreenshot; }
			set
			{
				userWantsToSendScreenshot = value;
				if (screenshot != null)
				{
					// Dims the preview to half-transparent gray when the user opts out.
					screenshot.color = value ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.5f);
				}
				
			}
		}

		private void OnEnable()
		{
			feedbackInput.onValueChanged.AddListener(ValidateInput);
			waitAnimation.SetActive(false);
		}

		private void OnDisable()
		{
			feedbackInput.onValueChanged.RemoveListener(ValidateInput);
		}

		internal override void OnShowMenu()
		{
			feedbackInput.text = string.Empty;

			// Local users type an email; for other users the hidden field carries their user name.
			if (UserHandler.Instance.CurrentUser.isLocal)
			{
				emailInput.text = string.Empty;
				emailInput.gameObject.SetActive(true);
			}
			else
			{
				emailInput.text = UserHandler.Instance.CurrentUser.UserName;
				emailInput.gameObject.SetActive(false);
			}

			submitButton.interactable = false;
			feedbackInput.interactable = true;
			emailInput.interactable = true;
			screenshotToggle.interactable = true;
			
			haveScreenshot = false;
			Texture2D tex = ScreenShotTaker.LoadScreenshot();
			if( tex )
			{
				screenshot.texture = tex;
				haveScreenshot = true;
			}
			screenshotFrame.SetActive(haveScreenshot);
			screenshotToggle.gameObject.SetActive(haveScreenshot);
			// The toggle starts on exactly when a screenshot exists.
			screenshotToggle.isOn = haveScreenshot;
		}

		private void ValidateInput(string text)
		{
			// Whitespace-only text counts as empty, so "   " keeps Submit disabled.
			submitButton.interactable = !string.IsNullOrEmpty(text.Trim());
		}

		private void CloseForm()
		{
			MenuManager.Instance.BackToPreviousMenu();
		}

		public void SendFeedback()
		{
			if( !string.IsNullOrEmpty( feedbackInput.text ) )
			{
				StartCoroutine( SubmitFeedback( feedbackInput.text, emailInput.text ) );
			}
		}

		private IEnumerator SubmitFeedback( string feedback, string email )
		{
			submitButton.interactable = false;
			feedbackInput.interactable = false;
			emailInput.interactable = false;
			screenshotToggle.interactable = false;
			backButton.interactable = false;
			MenuManager.Instance.ProcessInput = false;
			waitAnimation.SetActive( true );

			bool allowFeedback = true;

			// Attaches the screenshot only when one was loaded and the user still wants it sent.
			var sender = FeedbackSender.SendFeedback( feedback, email, haveScreenshot && UserWantsToSendScreenshot, Game.Instance.GetErrorLog( 500 ) );
			yield return sender;
			if (!string.IsNullOrEmpty(sender.error))
			{
				Debug.LogError("Failed to send feedback: " + sender.error);
				MenuManager.Instance.ShowErrorDialog(Language.Get("feedBackScreen_submitFailedTitle"), Language.Get("feedBackScreen_submitFailedText") + "(error: " +  sender.error + ")");
			}
			else
			{
				Debug.Log("Feedback sent!");
				MenuManager.Instance.ShowMessageDialog(Language.Get("feedBackScreen_submitSuccessTitle"), Language.Get("feedBackScreen_submitSuccessText"), CloseForm);
				// After a successful send the form stays locked, and the dialog's callback closes
				// it.
				allowFeedback = false;
			}
			
			waitAnimation.SetActive(false);
			submitButton.interactable = allowFeedback;
			feedbackInput.interactable = allowFeedback;
			emailInput.interactable = allowFeedback;
			screenshotToggle.interactable = allowFeedback;
			// The back button and menu input come back after either outcome, so a failed send can
			// be retried or abandoned.
			backButton.interactable = true;
			MenuManager.Instance.ProcessInput = true;
		}
	}
}
