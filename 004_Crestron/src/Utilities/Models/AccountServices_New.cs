/*
 * Data shapes for licensed services on an account: a single license record, and a view model that
 * groups per-service counts and dates for one account. The record's Status is written to JSON as
 * the enum's name rather than its number, and ETag maps to the "_etag" JSON field. The view model
 * holds two lists of the same service shape.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.Models
{
    public class AccountServices_New
    {
        public Guid? id { get; set; }
        public string LicenseType { get; set; }
        public Guid? AccountId { get; set; }
        public string RoomId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public LicenseStatus Status { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? ExtendedDate { get; set; }
        public bool? IsExtended { get; set; }
        public bool? ProcessRoomPolicies { get; set; }
        public string FormattedExpirationDate { get; set; }
        public string User { get; set; }
        public string PurchaseOrder { get; set; }
        public string DocumentType { get; set; }
        [JsonProperty(PropertyName = "_etag")]
        public string ETag { get; set; }
    }

    public class AccountServices_NewViewModel
    {
        public Guid? id { get; set; }
        public Guid AccountId { get; set; }
        public List<Services_New> Services { get; set; }
        public List<Services_New> ConsolidatedServices { get; set; }
    }

    public class Services_New
    {
        public string Name { get; set; }
        /// <summary>
        /// Unlike the license record, this ExpirationDate is not nullable, so when the JSON has no
        /// such field it stays at DateTime.MinValue.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public DateTime? ExtendedDate { get; set; }
        public long? TotalCount { get; set; }
        public long? InUseCount { get; set; }
        public long? AvailableCount { get; set; }
        public string PONumber { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    }
}
