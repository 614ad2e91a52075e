/*
 * Orders two JSON properties by name using culture-sensitive CompareTo, and only when names are
 * equal by their values through the owning comparer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Crestron.Utilities.Helpers
{
    internal class JPropertyComparer : JTokenComparerBase<JProperty>
    {
        protected override int CompareDerived(JProperty x, JProperty y)
        {
            int result;

            if ((result = x.Name.CompareTo(y.Name)) != 0) return result;

            return Owner.Compare(x.Value, y.Value);
        }
    }
}
