/*
 * Holds one activity log entry: who acted, on which object and account, when, under which
 * correlation id, and the original, updated, actual and displayed values of the property involved,
 * plus a snapshot object. The class implements ICloneable: Clone builds a new instance and assigns
 * every one of the class's properties from the source.
 */
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// An activity log entry.
    /// </summary>
    public class ActivityLog : ICloneable
    {
        public Guid id { get; set; }

        public string AccountId { get; set; }

        public string ObjectId { get; set; }

        public string ObjectName { get; set; }

        public string DeviceModelType { get; set; }

        public DateTime Created { get; set; }

        public Guid CorrelationId { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public ActivityLogType LogType { get; set; }

        public string TargetObject { get; set; }

        public string Property { get; set; }

        public object OriginalValue { get; set; }

        public object UpdatedValue { get; set; }

        public object ActualValue { get; set; }

        public string DisplayedValue { get; set; }

        public object SnapshottedObject { get; set; }

        public object Clone()
        {
            // This is a shallow copy. OriginalValue, UpdatedValue, ActualValue and
            // SnapshottedObject in the clone point at the same objects as the source, so mutating
            // one through the clone also changes the source. A property added to the class must be
            // added here too, or clones will leave it at its default.
            return new ActivityLog
            {
                id = id,
                AccountId = AccountId,
                ObjectId = ObjectId,
                ObjectName = ObjectName,
                Created = Created,
                CorrelationId = CorrelationId,
                UserId = UserId,
                UserName = UserName,
                LogType = LogType,
                TargetObject = TargetObject,
                Property = Property,
                OriginalValue = OriginalValue,
                UpdatedValue = UpdatedValue,
                ActualValue = ActualValue,
                DisplayedValue = DisplayedValue,
                SnapshottedObject = SnapshottedObject,
                DeviceModelType = DeviceModelType
            };
        }

        /// <summary>
        /// The enum is nested in ActivityLog, so outside code names it ActivityLog.ActivityLogType;
        /// it is what LogType holds.
        /// </summary>
        public enum ActivityLogType
        {
            Device,
            Group,
            License,
            Firmware,
            Account
        }
    }
}
