using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.LogitechSync
{
    /// <summary>
    /// Devices is keyed by string, and each LogitechDevice carries its own SerialNumber; nothing
    /// here keeps the key and that field in step. The root SerialNumber, FirmwareVersion and
    /// ConnectionState are separate from those of each device. IsFirmwareUpdateAvailable and
    /// UpdateLogitechFirmware are independent nullable flags, so null, false and true are three
    /// distinct states for each.
    /// </summary>
    public class LogitechSync : DevicePropertyDocument
    {
        /// <summary>
        /// SyncSoftwareVersion string object
        /// </summary>
        public string SyncSoftwareVersion { get; set; }

        /// <summary>
        /// ProductModel string object
        /// </summary>
        public string ProductModel { get; set; }

        /// <summary>
        /// ProductName string object
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// ConnectionState string object
        /// </summary>
        public string ConnectionState { get; set; }

        /// <summary>
        /// FirmwareVersion string object
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// SerialNumber string object
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// IsRightSightEnabled flag object
        /// </summary>
        public bool? IsRightSightEnabled { get; set; }

        /// <summary>
        /// IsFirmwareUpdateAvailable flag object
        /// </summary>
        public bool? IsFirmwareUpdateAvailable { get; set; }

        /// <summary>
        /// UpdateLogitechFirmware flag object
        /// </summary>
        public bool? UpdateLogitechFirmware { get; set; }

        /// <summary>
        /// Devices list object
        /// </summary>
        public Dictionary<string, LogitechDevice> Devices { get; set; }
    }

    /// <summary>
    /// Connected device object
    /// </summary>
    public class LogitechDevice
    {
        /// <summary>
        /// SerialNumber string object
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// FormFactor string object
        /// </summary>
        public string FormFactor { get; set; }

        /// <summary>
        /// ConnectionState string object
        /// </summary>
        public string ConnectionState { get; set; }

        /// <summary>
        /// BleMacAddress string object
        /// </summary>
        public string BleMacAddress { get; set; }

        /// <summary>
        /// MacAddress string object
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// FirmwareVersion string object
        /// </summary>
        public string FirmwareVersion { get; set; }
    }
}
