/*
 * Holds a page of device alert records and the total match count, along with the fields of one
 * alert entry.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService
{
    public class DeviceAlertView
    {
        public List<AlertStausModel> Alerts { get; set; }
        public long? TotalSearchCount { get; set; }
    }


    public class AlertStausModel
    {
        public string Id { get; set; }
        public string AlertName { get; set; }
        public string AccountId { get; set; }
        public string Severity { get; set; }
        public string GroupId { get; set; }
        public string AlertStatus { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectId { get; set; }
        public string DeviceModel { get; set; }
        public bool? IsDeleted { get; set; }
        public System.DateTime? Created { get; set; }
        public int? Delay { get; set; }
        public System.DateTime? LastModified { get; set; }

        /// <summary>
        /// Status is typed object, so it holds whatever value the source gives, and StatusField
        /// carries its field name as a string.
        /// </summary>
        public object Status { get; set; }
        public string StatusField { get; set; }
    }

}
