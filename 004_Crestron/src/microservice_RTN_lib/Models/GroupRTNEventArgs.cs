/*
 * Group event payload. SendRTNNotification casts to it when objectEnum is Group and passes it,
 * with the token, to OnGroupRTNEvent.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace microservice_RTN_lib.Models
{
    public class GroupRTNEventArgs: IRTNEventArgs
    {
        /// <summary>
        /// When null, the send logs "Not Known" in its place.
        /// </summary>
        public Guid? GroupID { get; set; }
        public Guid? ParentGroupID { get; set; }
        public string GroupName { get; set; }
        public string ActionType { get; set; }

        public Guid? AccountId { get; set; }
        public bool ShowNotification { get; set; }
        public ObjectType objectEnum { get; set; }
    }
}
