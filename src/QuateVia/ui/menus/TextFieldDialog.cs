using QuateVia.sound;
using TMPro;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
	public class TextFieldDialog : BaseMenu
	{
		public delegate void TextFieldDialogResult(bool canceled, string text);

		// These are set in the Unity inspector.
		public TMP_Text title;
		public TMP_InputField inputField;
		public TMP_Text placeholder;
		public Button okButton;

		private string resultText;
		private bool canceled;

		// This is the event that is called when the menu closes
		public TextFieldDialogResult resultEvent;

		public bool IsPassword
		{
			get
			{
				return inputField.contentType == TMP_InputField.ContentType.Password;
			}
			set
			{
				inputField.contentType = (value ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard);
			}
		}

		private void Awake()
		{
			// Submitting an empty field or a canceled edit does nothing, matching the disabled OK
			// button.
			inputField.onSubmit.AddListener(delegate (string text)
			{
				if (text.Length > 0 && !inputField.wasCanceled)
					ApplyText();
			});
		}

		internal override void OnShowMenu()
		{
			// OK starts disabled because the field is cleared below; ValueChangeListener enables
			// it once text exists.
			okButton.interactable = false;

			// Defaults to a canceled, null result so closing the menu any other way reports a
			// cancel.
			canceled = true;
			resultText = null;

			// Clear text and focus.
			inputField.text = string.Empty;

			// Focus is skipped on mobile, where activating the field would bring up the on-screen
			// keyboard.
			if (!Game.IsMobile)
				inputField.ActivateInputField();
		}

		/// <summary>
		/// Call the result event listeners.
		/// </summary>
		internal override void CallListeners()
		{
			// Listeners get canceled=true with null text, or canceled=false with the entered text.
			if (resultEvent != null)
				resultEvent(canceled, resultText);
		}

		/// <summary>
		/// Cancel the dialog.
		/// </summary>
		public void CancelDialog()
		{
			resultText = null;
			canceled = true;

			CloseMenu();
		}

		/// <summary>
		/// Apply text in the input field.
		/// </summary>
		public void ApplyText()
		{
			resultText = inputField.text;
			canceled = false;

			CloseMenu();
		}

		/// <summary>
		/// Button interactive mechanism.
		/// </summary>
		public void ValueChangeListener()
		{
			// Enable or disable the button depending on content of the field.
			okButton.interactable = (inputField.text.Length > 0);
		}

	}
}
