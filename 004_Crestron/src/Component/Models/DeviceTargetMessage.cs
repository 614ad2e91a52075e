/*
 * Holds a message aimed at a device, with its cid, target object, creation time and delivery
 * state. The delivery state is written to JSON as the DeliveryStateEnum member name, or null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A message targeted at a device.
    /// </summary>
    public class DeviceTargetMessage
    {
        public string cid { get; set; }

        public string TargetObject { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public DeliveryStateEnum? DeliveryState { get; set; }

        public DateTime? Created { get; set; }
    }
}
