/*
 * Carries a user record as plain settable properties, with no validation or behavior of its own.
 */
using System;

namespace Crestron.Component.Models
{
    public class HotDeskUser
    {
        
        public string id { get; set; }
        /// <summary>
        /// Nullable, so a user may lack an account link.
        /// </summary>
        public Guid? AccountId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime CreatedOn { get; set; }

        public DateTime ModifiedOn { get; set; }

        public DateTime LastLogin { get; set; }
    }
}
