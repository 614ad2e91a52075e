/*
 * Defines the alert rule query result and the shape of one indexed alert rule document.
 * AlertRuleIndexProvider fills these from the search helper, and Json.NET attributes control how
 * fields serialize.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService
{
    public class AlertRuleView
    {
        public List<IndexedAlertRuleData> AlertRules { get; set; }
        public long? TotalSearchCount { get; set; }
    }

    public class IndexedAlertRuleData
    {
        public string id { get; set; }
        public string AccountId { get; set; }
        public string DeviceModel { get; set; }
        public string StatusField { get; set; }
        /// <summary>
        /// Status and StatusDisplayText are dynamic, so they take whatever JSON value the document
        /// holds, and member access on them is resolved only at run time.
        /// </summary>
        public dynamic Status { get; set; }
        public dynamic StatusDisplayText { get; set; }
        public int? Delay { get; set; }
        public int? DigestTime { get; set; }
        /// <summary>
        /// StringEnumConverter writes and reads Severity as the enum member's name instead of its
        /// number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MinAlertLevel? Severity { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime Created { get; set; }
        public DateTime? LastModified { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }
        public string ParentAlertRuleId { get; set; }
        public bool? IsCustom { get; set; }
        public bool? IsServiceNowEnabled { get; set; }
    }
}
