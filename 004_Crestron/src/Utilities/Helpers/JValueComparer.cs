using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Handles case insensitivity when we know the path is case insensitive Determines whether two <see cref="JValue"/> 
    /// instances have equal underlying <see cref="System.Object"/> values.
    /// </summary>
    internal class JValueComparer : JTokenComparerBase<JValue>
    {
        protected override int CompareDerived(JValue x, JValue y)
        {
            // Paths listed in caseSensitivePropertyPaths use the default token comparison, and
            // every other path ignores case for strings.
            return Owner.caseSensitivePropertyPaths.Contains(x.Path) ? Comparer<JToken>.Default.Compare(x, y) : new JValueCaseInsensitiveComparer().Compare(x, y);
        }
    }

    internal class JValueCaseInsensitiveComparer : IComparer<JValue>
    {
        public int Compare(JValue x, JValue y)
        {
            string xValue = x.Value as string;
            string yValue = y.Value as string;

            // Non-string, null or empty values fall back to the default comparison, so numbers and
            // empty strings keep exact ordering.
            if (string.IsNullOrEmpty(xValue) || string.IsNullOrEmpty(yValue))
            {
                return Comparer<JToken>.Default.Compare(x, y);
            }

            // Uses invariant culture ignoring case, so "ON" equals "on".
            return string.Compare(xValue, yValue, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
