/*
 * Defines an enum of object kinds and an event-args interface that carries an account id, a
 * notification flag and one of those kinds.
 */
using System;

namespace microservice_RTN_lib.Models
{
    public enum ObjectType
    {
        Device,
        Group,
        License,
        User,
        Policy,
        DeliveryStatus,
        DeviceFiles,
        LogFileUpload
    }

    public interface IRTNEventArgs
    {
        /// <summary>
        /// Nullable, so an event may carry no account.
        /// </summary>
        Guid? AccountId { get; set; }

        bool ShowNotification { get; set; }

        ObjectType objectEnum { get; set; }
    }
}
