/*
 * Orders two JSON objects by their properties sorted by name, ignoring any property whose name
 * contains "_etag", so objects differing only in property order or etag compare equal.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Crestron.Utilities.Helpers
{
    internal class JObjectComparer : JTokenComparerBase<JObject>
    {
        protected override int CompareDerived(JObject x, JObject y)
        {
            int result;

            foreach (int propertyResult in x.Properties().Where(p => !p.Name.Contains("_etag")).OrderBy(p => p.Name)
                .Zip(y.Properties().Where(p => !p.Name.Contains("_etag")).OrderBy(p => p.Name),
                    (xp, yp) => Owner.Compare(xp, yp)))
            {
                if (propertyResult != 0) return propertyResult;
            }

            // Zip stops at the shorter list, so this count decides prefixes: {a:1} against
            // {a:1,b:2} matches on a, then 1 versus 2 gives -1.
            if ((result = x.Properties().Count(p => !p.Name.Contains("_etag")).CompareTo(y.Properties().Count(p => !p.Name.Contains("_etag")))) != 0) return result;

            return 0;
        }
    }
}
