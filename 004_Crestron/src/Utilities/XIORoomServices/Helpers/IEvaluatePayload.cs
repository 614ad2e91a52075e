/*
 * Internal twin of the CustomAuthorization IEvaluatePayload, with an identical signature.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    internal interface IEvaluatePayload
    {
        IDictionary<string[], object> SearchForItems(string[] searchForItems);
    }
}
