/*
 * User record holding names, contact and alert settings, audit times, role, owning account and
 * reachable customer accounts. CreatedOn, ModifiedOn and LastLogin are non-nullable, so when unset
 * they read as DateTime.MinValue. The alert, feature and dealer flags are nullable, so null stays
 * distinct from false.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.CustomAuthorization.Models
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
        public bool? CanReceiveAlertEmail { get; set; }
        public string AlertMobilePhone { get; set; }
        public string AlertMobilePhoneCountryCode { get; set; }
        public bool? CanReceiveAlertSMS { get; set; }
        public bool? ShowWhatsNew { get; set; }
        public bool? NewFeatureAvailable { get; set; }
        public bool? DealerUser { get; set; }
        /// <summary>
        /// Each entry pairs a customer account id with a role string. No default is assigned, so
        /// the list is null until set.
        /// </summary>
        public List<Models.CustomerAccountAccess> CustomerAccounts { get; set; }
    }
}
