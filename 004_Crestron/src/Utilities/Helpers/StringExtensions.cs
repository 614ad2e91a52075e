/*
 * Splits a string into consecutive chunks of a given length; the last chunk may be shorter.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.Helpers
{
    public static class StringExtensions
    {
        public static IEnumerable<string> SplitByLength(this string s, int length)
        {
            // Runs lazily, so a null string throws only when enumeration begins. Example: "abcde"
            // with length 2 yields "ab" and "cd", then at i = 4, since 4 + 2 > 5, yields "e".
            for (var i=0; i<s.Length; i+=length)
            {
                if (i + length > s.Length)
                {
                    yield return s.Substring(i);
                }
                else
                {
                    yield return s.Substring(i, length);
                }
            }
        }
    }
}
