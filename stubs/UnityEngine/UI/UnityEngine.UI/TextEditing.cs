// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System.Text;

namespace UnityEngine.UI
{
    /// <summary>
    /// Text-editing rules shared by InputField and TMP_InputField (not Unity API): which characters
    /// a content type accepts and how a string is cleaned when it is set.
    /// </summary>
    internal static class TextEditing
    {
        internal const int None = 0;
        internal const int Integer = 1;
        internal const int Decimal = 2;
        internal const int Alphanumeric = 3;
        internal const int Name = 4;
        internal const int EmailAddress = 5;
        internal const int Digit = 6;

        /// <summary>The character to insert at pos, or '\0' when the rule refuses it.</summary>
        internal static char Validate(string text, int pos, char ch, int validation)
        {
            switch (validation)
            {
                case None:
                    return ch;
                case Integer:
                case Decimal:
                case Digit:
                    if (ch >= '0' && ch <= '9')
                    {
                        return ch;
                    }
                    if (ch == '-' && validation != Digit && pos == 0 && text.IndexOf('-') < 0)
                    {
                        return ch;
                    }
                    if ((ch == '.' || ch == ',') && validation == Decimal && text.IndexOf('.') < 0 && text.IndexOf(',') < 0)
                    {
                        return ch;
                    }
                    return '\0';
                case Alphanumeric:
                    if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
                    {
                        return ch;
                    }
                    return '\0';
                case Name:
                    // Unity's InputField Name rule also capitalizes a letter that starts a word,
                    // lowercases letters after another letter, and refuses doubled spaces or
                    // apostrophes; this stub passes letters unchanged.
                    if (char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-')
                    {
                        return ch;
                    }
                    return '\0';
                case EmailAddress:
                    if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
                    {
                        return ch;
                    }
                    if (ch == '@' && text.IndexOf('@') < 0)
                    {
                        return ch;
                    }
                    // Unity's InputField leaves '.' out of this list and accepts a '.' only when
                    // it does not sit next to another '.'; this stub accepts every '.', including
                    // runs such as "a..b".
                    if ("!#$%&'*+-/=?^_`{|}~.".IndexOf(ch) >= 0)
                    {
                        return ch;
                    }
                    return '\0';
            }
            return ch;
        }

        /// <summary>The string as a field holds it: no NULs, one line when single-line, valid characters, at most limit long.</summary>
        internal static string Clean(string value, bool singleLine, int validation, int limit)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            value = value.Replace("\0", string.Empty);
            if (singleLine)
            {
                value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
            }
            if (validation != None)
            {
                var sb = new StringBuilder(value.Length);
                foreach (char c in value)
                {
                    char ok = Validate(sb.ToString(), sb.Length, c, validation);
                    if (ok != '\0')
                    {
                        sb.Append(ok);
                    }
                }
                value = sb.ToString();
            }
            if (limit > 0 && value.Length > limit)
            {
                value = value.Substring(0, limit);
            }
            return value;
        }
    }
}
