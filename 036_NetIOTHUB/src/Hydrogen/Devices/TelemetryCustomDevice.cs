/*
 * Custom telemetry payloads built on the shared Telemetry base. DeviceOperationCustom describes
 * one operation and its outcome. MergeActionCustom groups such operations under an ObjectVersion
 * with a delivery state and a message. Three Telemetry subclasses pair an action with a
 * DeviceCustom and a Notification, and each constructor sets Stype to Device.
 */
using System.Collections.Generic;
using Crestron.CynolorMessage;
using Crestron.Device.Models;
using Crestron.Component.Models;
using Newtonsoft.Json;

namespace Net.IOTHUB.Hydrogen.Devices
{

    public class DeviceOperationCustom
    {
        public enum OperationEnumCustom
        {
            NA,
            SetPartial,
            SetFull,
            LogFileUpload
        }

        /// <summary>
        /// The nullable enums use StringEnumConverter, so they are written as names such as
        /// SetPartial, or as null when unset because no NullValueHandling is given.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public OperationEnumCustom? Operation { get; set; }

        /// <summary>
        /// This property identifies the document or object to which an operation needs to be applied
        /// </summary>
        public string TargetObject { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DeliveryStateEnum? DeliveryState { get; set; }

        /// <summary>
        /// Uses the same Result model that DocumentMerge appends to.
        /// </summary>
        public List<Crestron.Component.Models.Result> Results { get; set; }
    }

    public class MergeActionCustom : Crestron.Component.Models.ObjectVersion
    {
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DeliveryStateEnum? DeliveryState { get; set; }

        public List<DeviceOperationCustom> Operations { get; set; }
        public string Message { get; set; }
    }

    public class TelemetryCustomDevice : Telemetry
    {
        public MergeActionCustom Action { get; set; }
        public DeviceCustom Device { get; set; }

        public Notification Notification { get; set; }

        public TelemetryCustomDevice()
        {
            Stype = PayloadSubTypeEnum.Device;
        }
    }

    public class CustomCommandDevice : Telemetry
    {
        /// <summary>
        /// Action is a plain string here rather than a MergeActionCustom, so this type carries no
        /// operation list.
        /// </summary>
        public string  Action { get; set; }
        public DeviceCustom Device { get; set; }

        public Notification Notification { get; set; }

        public CustomCommandDevice()
        {
            Stype = PayloadSubTypeEnum.Device;
        }

    }

    /// <summary>
    /// Has the same members and Stype as TelemetryCustomDevice, but is a separate type.
    /// </summary>
    public class TelemetryLogFile : Telemetry
    {
        public MergeActionCustom Action { get; set; }
        public DeviceCustom Device { get; set; }

        public Notification Notification { get; set; }

        public TelemetryLogFile()
        {
            Stype = PayloadSubTypeEnum.Device;
        }
    }
}
