/*
 * Driver portal metadata: a communication type and default, a device id, user-editable attributes
 * with typed default data, and per-driver metadata saying which serial, network and timing
 * settings can be adjusted.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.DriverMgmnt
{
	public class DriverPortalInfo
    {
        public Communication communication { get; set; }
        /// <summary>
        /// deviceId is a ushort here but an int in DriverMetadata, so values above 65535 or below 0
        /// fit only the latter.
        /// </summary>
        public ushort? deviceId { get; set; }
        public List<UserAttributes> userAttributes { get; set; }
        public List<DriverMetadata> driverMetadata { get; set; }
    }

    public class Communication
    {
        public string type { get; set; }
        public string Default { get; set; }
    }

    public class UserAttributes
    {
        public int? id { get; set; }
        public string typeName { get; set; }
        public string parameterId { get; set; }
        public string label { get; set; }
        public string description { get; set; }
        /// <summary>
        /// A string, not a bool; its allowed values are not constrained here.
        /// </summary>
        public string requiredForConnection { get; set; }
        public string defaultValueLabel { get; set; }
        public Data data { get; set; }
    }

    /// <summary>
    /// The default value and its data type are both strings; nothing here converts defaultValue
    /// according to dataType.
    /// </summary>
    public class Data
    {
        public string dataType { get; set; }
        public string defaultValue { get; set; }
    }

    public class DriverMetadata
    {
        public int? deviceId { get; set; }
        public int? driverId { get; set; }
        public bool? adjustableBaud { get; set; }
        public bool? adjustableParity { get; set; }
        public bool? adjustableDataBits { get; set; }
        public bool? adjustableStopBits { get; set; }
        public bool? adjustableHardwareHandshaking { get; set; }
        public bool? adjustableSoftwareHandshaking { get; set; }
        public bool? adjustableCommunicationId { get; set; }
        public bool? adjustablePort { get; set; }
        public bool? adjustableIpId { get; set; }
        public bool? secure { get; set; }
        /// <summary>
        /// Warm-up and cool-down times are optional ints with no stated unit; each is paired with
        /// an adjustable flag.
        /// </summary>
        public int? warmupTime { get; set; }
        public bool? adjustableWarmupTimer { get; set; }
        public int? cooldownTime { get; set; }
        public bool? adjustableCooldownTimer { get; set; }
        public int? hardwareHandshaking { get; set; }
        public int? softwareHandshaking { get; set; }
        public bool? adjustableCommunications { get; set; }
    }
}
