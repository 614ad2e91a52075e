/*
 * Command operation shapes: OperationItems holds optional action flags, Operation wraps them as
 * DeviceOperations, and CommandDevice is Telemetry that carries one Operation.
 */
using Crestron.CynolorMessage;
using Crestron.Device.Models;
using Newtonsoft.Json;

namespace Net.IOTHUB.Hydrogen.Devices
{
    public class OperationItems
    {
        /// <summary>
        /// Each flag is a nullable bool with NullValueHandling.Ignore, so only flags that are set
        /// appear in JSON, and null, false and true stay distinct.
        /// </summary>
        [JsonProperty("Reboot", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Reboot { get; set; }

        [JsonProperty("Refresh", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Refresh { get; set; }

        [JsonProperty("UpdateLogitechFirmware", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? UpdateLogitechFirmware { get; set; }

        [JsonProperty("LogFileUpload", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? LogFileUpload { get; set; }

    }

    public class Operation
    {
        public OperationItems DeviceOperations { get; set; }

    }

    public class CommandDevice : Telemetry
    {
        public Operation Device { get; set; }
        public CommandDevice()
        {
            // Sets Stype to NA, unlike the telemetry classes, which use Device.
            Stype = PayloadSubTypeEnum.NA;
        }
    }
}
