/*
 * Replaces each whitespace run with the replacement using a source-generated regex, so "a  b\tc"
 * with "_" gives "a_b_c".
 */
using System;
using System.Text.RegularExpressions;

namespace RalroTia.Extensions
{
  public static partial class StringExtension
  {
    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();

    public static string ReplaceWhitespace(this string input, string replacement = "")
    {
      return WhitespaceRegex().Replace(input, replacement);
    }
  }
}
