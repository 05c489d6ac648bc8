using System.Collections.Generic;
using UnityEngine;
using QuateVia;

namespace Localization
{
    /// <summary>
    /// The game's translated texts by sheet and key, in the language that SwitchLanguage chose.
    /// A sheet is the text asset "Localization/{language}/{sheet}" in Resources, one "key&lt;TAB&gt;text"
    /// a line, read the first time one of its keys is asked for. A null sheet is the default sheet. A
    /// key that the sheet lacks gives the key itself.
    /// </summary>
    public static class Language
    {
        public const string DEFAULT_SHEET = "GraphoUnity";

        private static string language = "en";
        private static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Sheets read in the earlier language are dropped, so the next lookup reads them again.
        /// </summary>
        public static void SwitchLanguage(LanguageCode code)
        {
            language = code.ToString();
            sheets.Clear();
        }

        public static bool Has(string key, string sheet = DEFAULT_SHEET)
        {
            return GetSheet(sheet).ContainsKey(key);
        }

        public static string Get(string key, string sheet = DEFAULT_SHEET)
        {
            string text;
            if (GetSheet(sheet).TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        private static Dictionary<string, string> GetSheet(string sheet)
        {
            Dictionary<string, string> texts;
            sheet = sheet ?? DEFAULT_SHEET;
            if (!sheets.TryGetValue(sheet, out texts))
            {
                texts = new Dictionary<string, string>();
                TextAsset asset = Resources.Load<TextAsset>("Localization/" + language + "/" + sheet);
                if (asset != null)
                {
                    foreach (string line in asset.text.Split('\n'))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0)
                        {
                            texts[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r').Replace("\\n", "\n");
                        }
                    }
                }
                sheets[sheet] = texts;
            }
            return texts;
        }
    }
}
