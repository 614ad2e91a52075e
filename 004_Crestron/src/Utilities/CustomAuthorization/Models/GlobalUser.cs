/*
 * Wraps a HydrogenUser with a string customer id and a list of dealer account ids.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class GlobalUser
    {
        public HydrogenUser User { get; set; }
        public string CustomerId { get; set; }
        public List<System.Guid> DealerAccountIds { get; set; }
    }
}
