/*
 * Defines the data shapes for alerting. An alert rule carries a device model, status field, target
 * status, delay, digest time and severity. An alert records a rule against a named object and
 * group hierarchy. A notification bundles the rule, an email/SMS template and the users to notify,
 * and UserAlert tracks per-user sending. Severity and AlertStatus use Newtonsoft's
 * StringEnumConverter, so JSON holds enum names rather than numbers. AlertEvalutionData pairs a
 * device metric with a rule for evaluation.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Data used to evaluate an alert rule against a device metric.
    /// </summary>
    public class AlertEvalutionData
    {
        /// <summary>
        /// Serialized under the property name exactly as written; renaming it changes the JSON key
        /// that stored documents and readers use.
        /// </summary>
        public DeviceMetric DevcieMetrics { get; set; }

        public AlertRule AlertRule { get; set; }

        /// <summary>
        /// Nullable, so an absent delay stays distinct from a delay of zero.
        /// </summary>
        public int? Delay { get; set; }
    }

    public class AlertNotification
    {
        public Guid id { get; set; }

        public Guid AccountId { get; set; }

        public string AccountName { get; set; }

        public Guid GroupId { get; set; }

        public string GroupName { get; set; }

        public string DeviceName { get; set; }

        public string DeviceId { get; set; }

        public string AlertType { get; set; }

        public AlertTemplate AlertTemplate { get; set; }

        public AlertRule AlertRule { get; set; }

        public string AlertId { get; set; }

        public List<HydrogenUser> Users { get; set; }
    }

    public class AlertRule
    {
        public Guid id { get; set; }

        public Guid AccountId { get; set; }

        public string DeviceModel { get; set; }

        public string StatusField { get; set; }

        /// <summary>
        /// Typed as object, so the stored status may be any JSON value. Comparisons against it must
        /// not assume a single CLR type.
        /// </summary>
        public object Status { get; set; }

        public object StatusDisplayText { get; set; }

        public int? Delay { get; set; }

        public int? DigestTime { get; set; }

        /// <summary>
        /// Nullable with StringEnumConverter: null stays null in JSON, and any other value is
        /// written as the MinAlertLevel member name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MinAlertLevel? Severity { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime Created { get; set; }

        public DateTime? LastModified { get; set; }

        public string CreatedBy { get; set; }

        public string LastModifiedBy { get; set; }

        public Guid? ParentAlertRuleId { get; set; }

        public bool? IsCustom { get; set; }

        public bool? IsServiceNowEnabled { get; set; }
    }

    public class Alert
    {
        public Guid id { get; set; }

        public Guid AccountId { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public List<GroupInfo> GroupHierarchyInfo { get; set; }

        public AlertRule AlertRuleData { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// Non-nullable, so a missing field leaves the enum's default member. An unrecognised name
        /// in incoming JSON makes the converter fail deserialization.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AlertStatusType AlertStatus { get; set; }

        public string ObjectName { get; set; }

        public string ObjectType { get; set; }

        /// <summary>
        /// Typed as object, so the id can be stored as whatever JSON value the writer supplied.
        /// </summary>
        public object ObjectId { get; set; }

        public bool? IsDeleted { get; set; }

        public DateTime? LastModified { get; set; }
    }

    public class AlertTemplate
    {
        /// <summary>
        /// This id is a string, unlike the Guid ids of AlertRule, Alert and AlertNotification.
        /// </summary>
        public string id { get; set; }

        public Guid AccountId { get; set; }

        public string HTMLEmailTemplate { get; set; }

        public string PlainEmailTemplate { get; set; }

        public string SMSTemplate { get; set; }

        public string EmailSubject { get; set; }

        public string SMSSubject { get; set; }

        public DateTime Created { get; set; }

        public DateTime? LastModified { get; set; }
    }

    public class UserAlert
    {
        public string id { get; set; }

        public string UserId { get; set; }

        public Guid AlertId { get; set; }

        public bool IsAlertSent { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? LastModified { get; set; }
    }
}
