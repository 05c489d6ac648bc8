// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System.Text;

namespace UnityEngine.UI
{
    /// <summary>
    /// The stand-in's plain text metrics (not Unity API): a character is half the font size wide,
    /// a line the font size times the line spacing high. Rich-text tags take no room.
    /// </summary>
    internal static class TextEstimate
    {
        internal const float CharWidth = 0.5f;
        internal const float LineHeight = 1.2f;

        internal static string StripTags(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('<') < 0)
            {
                return text ?? string.Empty;
            }
            var sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '<')
                {
                    int close = text.IndexOf('>', i + 1);
                    if (close > i + 1 && IsTag(text.Substring(i + 1, close - i - 1)))
                    {
                        i = close + 1;
                        continue;
                    }
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        private static bool IsTag(string inner)
        {
            if (inner.Length == 0 || inner.IndexOf('<') >= 0)
            {
                return false;
            }
            char first = inner[0] == '/' ? (inner.Length > 1 ? inner[1] : ' ') : inner[0];
            return char.IsLetter(first) || first == '#';
        }

        internal static float Width(string text, float fontSize, bool richText)
        {
            string plain = richText ? StripTags(text) : (text ?? string.Empty);
            int longest = 0;
            foreach (string line in plain.Split('\n'))
            {
                if (line.Length > longest)
                {
                    longest = line.Length;
                }
            }
            // Unity's Text measures with the font's glyph advances, its style and its wrapping;
            // this estimate ignores the font and only counts characters, so a 10-character line at
            // size 14 gives 10 * 14 * 0.5 = 70.
            return longest * fontSize * CharWidth;
        }

        internal static float Height(string text, float fontSize, float lineSpacing)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0f;
            }
            int lines = text.Split('\n').Length;
            return lines * fontSize * LineHeight * lineSpacing;
        }
    }
}
