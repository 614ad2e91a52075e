using System;
using System.Linq;
using System.Text;

namespace StringSearchOptions
{
    /// <summary>
    /// Extension methods on string for substring checks and for dumping characters with control and
    /// non-ASCII codes shown as hex.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Supports the Contains method on a String object,
        /// allowing an existing Contains method and a StringComparison
        /// parameter that can enable either case insensitive, or case
        /// sensitive value checking.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="substring"></param>
        /// <param name="comp"></param>
        /// <returns></returns>
        public static bool Contains(this string str, string substring,
                                    StringComparison comp)
        {
            // Only the substring and comparison are validated; a null str throws from IndexOf
            // instead.
            if (substring == null)
                throw new ArgumentNullException(
                   "substring",
                   "substring cannot be null value.");
            else if (!Enum.IsDefined(typeof(StringComparison), comp))
                throw new ArgumentException("comp is not a member of StringComparison",
                   "comp");

            // An empty substring is found at index 0, so it always returns true for a non-null
            // str.
            return str.IndexOf(substring, comp) >= 0;
        }

        /// <summary>
        /// Provides a helper method to allow checking a string value 
        /// against an array of relevant values.   This method deviates 
        /// from allowing case sensitive or insensitive check as the
        /// method StringComparison method does and instead uses the
        /// default comparison to value.
        /// </summary>
        /// <param name="myString"></param>
        /// <param name="ValuesToCheck"></param>
        /// <returns></returns>
        public static bool ContainsAny(this string myString, params string[] ValuesToCheck)
        {
            // Uses the built-in ordinal, case-sensitive Contains. An empty array returns false,
            // and a null element throws.
            return ValuesToCheck.Any(s => myString.Contains(s));
        }

        /// <summary>
        /// This method takes a string and returns a string of the
        /// representative characters, showing the control characters
        /// outside of the standard display whitespace as hex values.
        /// </summary>
        /// <param name="StringToDump"></param>
        /// <returns></returns>
        public static string ToHex(this string StringToDump)
        {
            // Defaults to MixedWhitespace, so tab, line feed and carriage return stay readable.
            return StringToDump.ToHex(DumpHexValueOption.MixedWhitespace);
        }

        /// <summary>
        /// This method takes a string and returns a string of the
        /// representative characters. Allowing the user the define a specific logic
        /// set when dumping the values out of the string.  
        /// </summary>
        /// <param name="StringToDump"></param>
        /// <param name="Option"></param>
        /// <returns></returns>
        public static string ToHex(this string StringToDump, DumpHexValueOption Option)
        {
            char[] chars = StringToDump.ToCharArray();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < chars.Length; i++)
            {
                // The value is a UTF-16 code unit. X2 sets only a minimum width, so 0x20AC prints
                // as "[20ACh]", not two digits.
                int index = chars[i];
                if (Option == DumpHexValueOption.Hex)
                {
                    sb.AppendFormat("[{0:X2}h]", index);
                }
                else if (Option == DumpHexValueOption.ASCII)
                {
                    // ASCII appends every character unchanged, including control and non-ASCII
                    // ones.
                    sb.Append(chars[i]);
                }
                else if (Option == DumpHexValueOption.Mixed)
                {
                    // Hex is used for 0x00-0x1F and above 0x7F. For example, tab (0x09) becomes
                    // "[09h]", while 0x7F itself is appended as a character.
                    if ((index >= 0x00 && index <= 0x1F) ||
                        (index > 0x7F)
                       )
                    {
                        sb.AppendFormat("[{0:X2}h]", index);
                    }
                    else
                    {
                        sb.Append(chars[i]);
                    }
                }
                else if (Option == DumpHexValueOption.MixedWhitespace)
                {
                    // Unlike Mixed, 0x09-0x0D pass through, so "a\tb" stays as is while "\0"
                    // becomes "[00h]".
                    if ((index >= 0x00 && index <= 0x08) ||
                        (index >= 0x0E && index <= 0x1F) ||
                        (index > 0x7F)
                       )
                    {
                        sb.AppendFormat("[{0:X2}h]", index);
                    }
                    else
                    {
                        sb.Append(chars[i]);
                    }
                }
            }
            // A value outside the four handled options appends nothing, so the result is empty.
            return sb.ToString();
        }

        /// <summary>
        /// Indicates the method of dumping/parsing the characters to allow
        /// selection or string translation to ASCII characters or a mixture of
        /// both.
        /// </summary>
        public enum DumpHexValueOption
        {
            /// <summary>
            /// Displays both supported ASCII characters and appropriates their
            /// respective Hex values for all other Ordinal values.
            /// </summary>
            Mixed = 0,

            /// <summary>
            /// Only displays the ASCII values for the ordinal values supported
            /// by the ASCII character set.
            /// </summary>
            ASCII,

            /// <summary>
            /// Only display the Hex codes for the characters
            /// </summary>
            Hex,

            /// <summary>
            /// Converts the Whitespace characters outside of the standard
            /// display whitespace, but displays the standard ASCII characters
            /// </summary>
            MixedWhitespace
        }
    }
}
