using System;
using System.Linq;
using System.Text;

    namespace StringSearchOptions
    {
        public static class StringExtensions
        {
            /// <summary>
            /// Chooses which characters ToHex writes as bracketed hex. A value outside these four
            /// matches no branch, so every char is appended as is.
            /// </summary>
            public enum DumpHexValueOption
            {
                Mixed = 0,
                ASCII = 1,
                Hex = 2,
                MixedWhitespace = 3
            }

            /// <summary>
            /// Rejects a null substring and an undefined comparison value before searching. An
            /// empty substring matches any string, because IndexOf returns 0 for it.
            /// </summary>
            public static bool Contains(this string str, string substring, StringComparison comp)
            {
                if (substring == null)
                    throw new ArgumentNullException("substring",
                        "substring cannot be null value.");
                if (!Enum.IsDefined(typeof(StringComparison), comp))
                    throw new ArgumentException("comp is not a member of StringComparison",
                        "comp");

                return str.IndexOf(substring, comp) >= 0;
            }

            public static bool ContainsAny(this string myString, string[] ValuesToCheck)
            {
                // Uses the one-argument string.Contains, which is ordinal and case-sensitive. An
                // empty array gives false, and a null entry throws.
                return ValuesToCheck.Any(s => myString.Contains(s));
            }

            /// <summary>
            /// Prints all the bytes in the string hexadecimal representation.
            /// </summary>
            public static string ToHex(this string StringToDump)
            {
                // MixedWhitespace keeps tab, line feed, vertical tab, form feed and carriage
                // return (9-13) readable.
                return ToHex(StringToDump, DumpHexValueOption.MixedWhitespace);
            }

            /// <summary>
            /// Prints all the bytes in the string hexadecimal representation.
            /// <param name="Option">Type of dump of the hex values</param>
            /// </summary>
            public static string ToHex(this string StringToDump, DumpHexValueOption Option)
            {
                int currentChar;
                var chars = StringToDump.ToCharArray();
                var builder = new StringBuilder();
                for (int i = 0; i < chars.Length; i++)
                {
                    // The value is one UTF-16 code unit. X2 pads to at least two digits, so 'A'
                    // gives [41h] and U+20AC gives [20ACh].
                    currentChar = chars[i];
                    // Hex values
                    if (Option == DumpHexValueOption.Hex) // Hex values
                    {
                        builder.AppendFormat("[{0:X2}h]", currentChar);
                    }
                    // ASCII character values only
                    else if (Option == DumpHexValueOption.ASCII)
                    {
                        builder.Append(chars[i]);
                    }
                    // Hex values for noticeable whitespaces only/Chars with encoded value > 0x7F
                    else if (Option == DumpHexValueOption.Mixed &&
                        ((currentChar >= 0 && currentChar <= 31) || currentChar > 127))
                    {
                        builder.AppendFormat("[{0:X2}h]", currentChar);
                    }
                    // Hex values for noticeable whitespaces only/Chars with encoded value > 0x7F i.e.
                    // 0-8, 14-31 are the noticeable whitespaces in ascii dump
                    else if (Option == DumpHexValueOption.MixedWhitespace &&
                        ((currentChar >= 0 && currentChar <= 8) || (currentChar >= 14 && currentChar <= 31) || currentChar > 127))
                    {
                        builder.AppendFormat("[{0:X2}h]", currentChar);
                    }
                    else
                    {
                        // Reached by ASCII 32-127 in the mixed modes and by every char under an
                        // undefined option.
                        builder.Append(chars[i]);
                    }
                }
                return builder.ToString();
            }
        }
}
