using System;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Hydrogen.Model;

namespace microservice_RTN_lib.Models
{
    /// <summary>
    /// Represents a Real-Time Notification regarding a Device Status update
    /// </summary>
    public class DeviceRTNEvent
    {
        /// <summary>
        /// JSON message sent to the device
        /// </summary>
        public JObject Message { get; set; }
        public bool ShowNotification { get; set; }
        public ObjectType ObjectType { get; set; }
        /// <summary>
        /// Nullable, so an unknown enqueue time stays null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? IoTEnqueueTime { get; set; }
        public string Status { get; set; }
    }
}
