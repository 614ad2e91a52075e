/*
 * Account model with identity, audit stamps, licence limits, firmware visibility per model, dealer
 * names, orders, customer account ids, branding and API settings. Most flags and dates are
 * nullable, so null can stand apart from false or an unset date. BillingType behaves differently
 * from the other properties: it starts as Device, and its setter ignores null. As a result, a JSON
 * body with a null billingType keeps the current value rather than clearing it.
 */
using Crestron.Utilities.Models.Account;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class Account
    {
        /// <summary>
        /// Backing field for BillingType, set to Device up front so a new Account never reports a
        /// null billing type.
        /// </summary>
        private AccountBillingType? _billingType = AccountBillingType.Device;
        public Guid? id { get; set; }
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public string Email { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public bool IsCrestron { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public string Address { get; set; }
        public string[] Groups { get; set; }
        public string identityProvider { get; set; }
        public int? NumberAllotted { get; set; }
        public string Tier { get; set; }
        public int? MaximumUsersAllowed { get; set; }
        public List<FWVisibility> FWVisibility { get; set; }
        public List<string> DealerNames { get; set; }
        public List<Order> Orders { get; set; }
        public string AccountNotes { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string ExpirationDateString { get; set; }
        public bool IsAlertsEnabled { get; set; }
        public bool IsAlertsBatchingEnabled { get; set; }
        public string AccountType { get; set; }
        /// <summary>
        /// Plain Guid ids; no Account objects are loaded here.
        /// </summary>
        public List<System.Guid> CustomerAccounts { get; set; }

        public AccountBranding AccountBrandingInfo { get; set; }
        public APIManagement ApiManagementInfo { get; set; }
        public APIAccessManagement ApiAccessManagement { get; set; }
        public DateTime? AccountTypeChangedDate { get; set; }
        public DateTime? GracePeriodExpirationDate { get; set; }
        public bool? IsAPIAccessEnabled { get; set; }
        public bool? IsAPIAccessEnabledByCrestronManager { get; set; }

        /// <summary>
        /// Newtonsoft writes and reads this enum as its name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountBillingType? BillingType { get => _billingType; set => _billingType = value != null ? value : _billingType; }

        public bool? AutoAssignRoomLicensesEnabled { get; set; }
        public string HotDeskTenantId { get; set; }
        public bool? CanPersistUserProfileData { get; set; }
    }
}
