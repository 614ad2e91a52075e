/*
 * Tests whether the text contains, anywhere and in any case, SUB-SAP followed by six or more
 * digits, a hyphen and ten digits. Null or empty gives false.
 */
using System;
using System.Text.RegularExpressions;

namespace FlexCare.Helpers
{
    public static class SubscriptionIdCheck
    {
        public static bool CheckIdPattern(string SubId)
        {
            if (!string.IsNullOrEmpty(SubId))
            {
                Regex Id = new Regex(@"SUB-SAP[\d]{6,}-[\d]{10}", RegexOptions.IgnoreCase);
                return Id.Match(SubId.ToUpperInvariant()).Success;
            }
            else
                return false;
        }
    }
}
