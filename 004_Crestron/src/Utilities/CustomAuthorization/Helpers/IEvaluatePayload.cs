/*
 * Internal contract that maps requested item names to found values, with each result keyed by a
 * string array.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    internal interface IEvaluatePayload
    {
        IDictionary<string[], object> SearchForItems(string[] searchForItems);
    }
}
