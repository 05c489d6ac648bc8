using System.Text.RegularExpressions;
using UnityEngine;

namespace QuateVia.login
{
    public class EmailValidator
    {
        public static bool ValidateEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            // Store indexes in variables
            var atCharIndex = email.IndexOf('@');
            var dotCharIndex = email.LastIndexOf('.');
            var emailLength = email.Length;

            // Rejects whitespace and any of the listed punctuation anywhere in the address.
            var match = Regex.Match(email, @"^[^<>""(),:;\\/<>\s\[\]]*$");
            if (!match.Success)
                return false;

            // Pick a sane max length here
            return emailLength > 7
                && emailLength < 254
                && atCharIndex > 0
                && dotCharIndex > atCharIndex
                && dotCharIndex < emailLength - 1;
        }
    }
}
