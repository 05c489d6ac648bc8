/*
 * Each text change is cleaned with Player.CleanPlayerName, written back to the field and sent to
 * PlayerSelector as the search term. A result of zero or less shows the exclamation and error
 * tint; ending the edit with the error shown enables the shake.
 */
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace QuateVia.playerselector
{
    public class PlayerSearchField : MonoBehaviour
    {
        [SerializeField] TMP_InputField inputField;
        [SerializeField] PlayerSelector playerSelector;
        [SerializeField] GameObject exclamation;
        [SerializeField] Shake shake;

        [SerializeField] Color normalColor = Color.white;
        [SerializeField] Color errorColor = Color.red;

        string previousRawText = string.Empty;

        public void Start()
        {
            if (!Game.IsMobile)
            {
                inputField.ActivateInputField();
            }
        }

        public void TextUpdated()
        {
            var rawText = inputField.text;
            // Skips work when the text equals the last cleaned value, such as right after the
            // write-back below.
            if (previousRawText != rawText)
            {
                var cleaned = Player.CleanPlayerName(rawText);
                inputField.text = cleaned;
                previousRawText = cleaned;
                ShowError(playerSelector.UpdateSearchTerm(cleaned, true) <= 0);
            }
        }

        private void ShowError(bool value)
        {
            exclamation.SetActive(value);
            inputField.image.color = value ? errorColor : normalColor;
        }

        public void EndEdit()
        {
            if (exclamation.activeSelf)
            {
                shake.enabled = true;
            }
        }
    }
}
