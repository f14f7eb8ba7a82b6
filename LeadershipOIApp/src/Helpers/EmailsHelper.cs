using System;
using System.Text.RegularExpressions;

namespace LeadershipOIApp.Helpers
{
    /// <summary>
    /// Checks of e-mail addresses, and cleaning of header values.
    /// </summary>
    public static class EmailsHelper
    {
        /// <summary>
        /// The company's e-mail domain: a manager's address must be of it.
        /// </summary>
        public const string PelsaraEmailDomain = "pelsara.com";

        private static readonly Regex SpecialCharactersRegex = new Regex(@"[^a-zA-Z0-9_.\-]", RegexOptions.Compiled);

        // local@domain.tld, with no blank, '@', ',' or ';' in the parts.
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,.]+$", RegexOptions.Compiled);

        /// <summary>
        /// Keeps letters, digits, '_', '.' and '-': "iOS_14.2_iPhone 12" gives "iOS_14.2_iPhone12".
        /// </summary>
        public static string RemoveSpecialCharacters(string value)
        {
            return SpecialCharactersRegex.Replace(value ?? string.Empty, string.Empty);
        }

        /// <summary>
        /// One address, blanks around it ignored.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }

        /// <summary>
        /// A valid address of the company's domain.
        /// </summary>
        public static bool IsValidPelsaraEmail(string email)
        {
            return IsValidEmail(email)
                && email.Trim().EndsWith("@" + PelsaraEmailDomain, StringComparison.OrdinalIgnoreCase);
        }
    }
}
