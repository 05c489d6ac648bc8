/*
 * Accepts or rejects a password against an email address using length limits and a small point
 * score built from character classes.
 */
using System;
using System.Linq;

public class PasswordValidator {
    public const int MIN_PW_LEN = 8;
    public const int MAX_PW_LEN = 72;

    public static bool ValidatePassword(string password, string email) {
        // The comparison ignores case, so the email address in any capitalisation is rejected.
        if (password.Equals(email, StringComparison.InvariantCultureIgnoreCase)) {
            return false;
        }

        if (password.Length < MIN_PW_LEN || password.Length > MAX_PW_LEN) {
            return false;
        }

        int points = 0;

        if (password.Length >= 16) { points ++; }
        if (password.Length >= 24) { points ++; }
        if (password.Any(char.IsUpper)) { points ++; }
        if (password.Any(char.IsLower)) { points ++; }
        if (password.Any(char.IsDigit)) { points ++; }
        if (!password.All(char.IsLetterOrDigit)) { points += 2; }

        // For example, "abcdefgh" scores 1 and fails, while "Abcdefg1" scores 3 and any symbol
        // alone adds 2.
        return points >= 2;
    }
}
