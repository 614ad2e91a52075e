/*
 * Carries a user's profile, account, role and alert-contact settings as plain settable properties,
 * with no logic of its own, so callers read and write every field directly.
 */
using System;

namespace Crestron.Component.Models
{
    public class HydrogenUser
    {
        public string id { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public UserTypes.UserTypeEnum UserType { get; set; }

        public string UserPhone { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value reads as false rather than as missing.
        /// </summary>
        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime ModifiedOn { get; set; }

        public DateTime LastLogin { get; set; }

        public string CreatedBy { get; set; }

        public string ModifiedBy { get; set; }

        public string Role { get; set; }

        public Guid AccountId { get; set; }

        public string TenantVerifiedDomainName { get; set; }

        public string UserName { get; set; }

        public string AlertEmail { get; set; }
        /// <summary>
        /// Nullable, so an unset opt-in stays distinct from an explicit false; the paired SMS flag
        /// follows the same rule.
        /// </summary>
        public bool? CanReceiveAlertEmail { get; set; }
        public string AlertMobilePhone { get; set; }

        public bool? CanReceiveAlertSMS { get; set; }

        public bool? ShowWhatsNew { get; set; }
        public bool? NewFeatureAvailable { get; set; }
        public bool? IsFederated { get; set; }
        public string SSOPrefix { get; set; }
    }
}
