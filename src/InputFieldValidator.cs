/*
 * Shows whether a legacy InputField's text passes a pluggable check, setting isValid and toggling
 * the valid/invalid icons and the field tint. Validate runs the assigned delegate, and SetValid
 * applies the result to the UI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InputFieldValidator : MonoBehaviour
{
	public InputField inputField;
	public Image validImage;
	public Image invalidImage;

	public TextValidator textValidator;
	public bool invalidIfEmpty = false;

	private Color normalColor = Color.white;
	private Color invalidColor = new Color32(255, 220, 220, 255);

	/// <summary>
	/// The delegate receives the field's current text and returns true when it is acceptable.
	/// </summary>
	public delegate bool TextValidator (string text);

	public bool isValid {
		get;
		private set;
	}

	private void Start()
	{
		Validate ();
	}

	private void OnEnable()
	{
		Validate ();
	}
		
	/// <summary>
	/// This does nothing while textValidator is null, so isValid keeps its last value, which starts
	/// as false.
	/// </summary>
	public void Validate()
	{
		if (textValidator != null) {
			SetValid (textValidator (inputField.text));
		}
	}

	public void SetValid(bool valid)
	{
		isValid = valid;
		if (valid) {
			if (invalidImage != null)
				invalidImage.gameObject.SetActive (false);
			if (validImage != null)
				validImage.gameObject.SetActive (true);
			inputField.image.color = normalColor;
		} else {
			// An empty, invalid field is only flagged when invalidIfEmpty is set. Otherwise it
			// gets the normal tint and no error icon, but isValid stays false.
			bool showErrorImage = invalidIfEmpty || !string.IsNullOrEmpty (inputField.text);
			if (invalidImage != null)
				invalidImage.gameObject.SetActive (showErrorImage);
			if (validImage != null)
				validImage.gameObject.SetActive (false);
			inputField.image.color = showErrorImage ? invalidColor : normalColor;
		}
	}
}
