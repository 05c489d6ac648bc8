using System;
using UnityEngine;
using Localization;

namespace QuateVia.ZalnenorTools.Localization
{
    /// <summary>
    ///  Translates Component with language key when OnEnable is called.
    /// </summary>
    [DisallowMultipleComponent]
    public class ComponentTranslator : MonoBehaviour
    {
        /// <summary>
        /// Null when the object has no supported text component; translation then does nothing.
        /// </summary>
        private Action<string> setText;
        [SerializeField] private string translationKey;
        [SerializeField] private string translationSheet;
        private bool translated = false;

        private void Awake()
        {
            setText = gameObject.GetTextSetter();
            if (setText == null)
            {
                Debug.LogWarning("Unabled to find translatable component in " + this.gameObject);
            }
        }

        /// <summary>
        /// Translates only the first time the object is enabled. Later key changes need an explicit
        /// DoTranslation call.
        /// </summary>
        private void OnEnable()
        {
            if (!translated)
            {
                DoTranslation();
                translated = true;
            }
        }

        /// <returns>Key that was used for translation</returns>
        public string GetTranslationKey()
        {
            return translationKey;
        }

        public void SetTranslationKey(string value)
        {
            translationKey = value;
        }

        /// <returns>Sheet that was used for translation</returns>
        public string GetTranslationSheet()
        {
            return translationSheet;
        }

        public void SetTranslationSheet(string value)
        {
            translationSheet = value;
        }

        /// <returns>String that was translated from language sheet, first character is not necessarily capital</returns>
        public string GetTranslatedText()
        {
            if (!string.IsNullOrEmpty(translationKey))
            {
                if (string.IsNullOrEmpty(translationSheet))
                {
                    // An empty sheet is replaced by the default sheet, and this change is kept in
                    // the field.
                    translationSheet = Language.DEFAULT_SHEET;
                }

                return Language.Get(translationKey, translationSheet);
            }

            return string.Empty;
        }

        /// <summary>
        /// Throws on an empty string or null, so callers must pass at least one character.
        /// </summary>
        public static string FirstCharToUpper(string text)
        {
            return text[0].ToString().ToUpper() + text.Substring(1);
        }

        /// <summary>
        /// Always does translation when called.
        /// </summary>
        public void DoTranslation()
        {
            // The check on length keeps an empty translation away from FirstCharToUpper.
            string text = string.IsNullOrEmpty(GetTranslationKey()) ? string.Empty : GetTranslatedText();
            if (text.Length > 0)
            {
                text = FirstCharToUpper(text);
            }

            setText?.Invoke(text);
        }
    }
}
