/*
 * Wraps an Account together with the ids of the dealer accounts linked to it.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class GlobalAccount
    {
        public Account account { get; set; }
        public List<System.Guid> dealerAccountIds { get; set; }
    }
}
