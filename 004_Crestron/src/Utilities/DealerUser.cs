/*
 * Pairs a HydrogenUser, reached through the User alias, with a dealer id and the customer account
 * ids tied to that dealer. It sits in the same Models namespace as the other models.
 */
using System.Collections.Generic;

// Alias for User class
using User = Crestron.Utilities.CustomAuthorization.Models.HydrogenUser;

namespace Crestron.Utilities
{
    namespace CustomAuthorization.Models
    {
        public class DealerUser
        {
            public User User { get; set; }
            public string DealerId { get; set; }
            public List<System.Guid> CustomerAccountIds { get; set; }
        }
    }
}
