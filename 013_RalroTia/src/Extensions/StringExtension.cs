using System;
using System.Text.RegularExpressions;

namespace RalroTia.Extensions
{
    public static partial class StringExtension
    {
        /// <summary>
        /// Each run of whitespace becomes one replacement. By default "AB \t 12" becomes "AB 12",
        /// and with an empty replacement it becomes "AB12".
        /// </summary>
        public static string ReplaceWhitespace(this string input, string replacement = " ") =>  WhitespaceRegex().Replace(input, replacement);

        /// <summary>
        /// Alphanumeric string should contain only a through z, A through Z, and 0 through 9, but the string also may contain ampersands (&amp;), hyphens (–), or underscores (_).
        /// </summary>
        public static string RemoveNonAlphanumeric(this string input) => NonAlphanumericRegex().Replace(input, string.Empty);

        [GeneratedRegex("\\s+")]
        private static partial Regex WhitespaceRegex();

        /// <summary>
        /// Only ASCII letters, digits, '&amp;', '_' and the ASCII hyphen-minus survive.
        /// </summary>
        [GeneratedRegex("[^0-9a-zA-Z&_\\-]")]
        private static partial Regex NonAlphanumericRegex();
    }
}
