/*
 * Driver catalog entry: identity, version, location, type, manufacturer and credential requirement
 * flags, plus applied ports, video display inputs, portal info and upload fields. Helper shapes
 * hold an IR command list, an IP port and serial settings.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.DriverMgmnt
{
public class DriversEntry
    {
        public bool? IsCustomActiveDriver { get; set; }
        public bool? IsCrestronDriver { get; set; }
        public string BaseModel { get; set; }
        public string Developer { get; set; }
        /// <summary>
        /// Name is a list, so one entry can carry several names.
        /// </summary>
        public List<string> Name { get; set; }
        public string InterfaceType { get; set; }
        public string DriverId { get; set; }
        public string DriverVersion { get; set; }
        public string LocalDriverLocation { get; set; }
        public string DriverType { get; set; }
        /// <summary>
        /// Nothing here keeps AppliedPortCount equal to the number of AppliedPorts entries; the two
        /// are set independently.
        /// </summary>
        public ushort? AppliedPortCount { get; set; }
        public Dictionary<string, AppliedPortsEntry> AppliedPorts { get; set; }
        public string Manufacturer { get; set; }
        public bool? IsAuthenticationRequired { get; set; }
        public bool? IsUsernameRequired { get; set; }
        public bool? IsPasswordRequired { get; set; }
        public VideoDisplay VideoDisplay { get; set; }
        public DriverPortalInfo DriverPortalInfo { get; set; }
        public bool? IsDeleted { get; set; }
        public string UploadFile { get; set; }
        public string UploadFilePath { get; set; }
    }

    public class IrConfigDefault
    {
        public List<string> SupportedCommands { get; set; }
    }

    public class IpConfigDefault
    {
        public ushort? IpPort { get; set; }
    }

    /// <summary>
    /// All serial settings are strings, so values such as the baud rate are not checked as numbers.
    /// </summary>
    public class SerialConfigDefault
    {
        public string BaudRate { get; set; }
        public string DataBits { get; set; }
        public string StopBits { get; set; }
        public string Parity { get; set; }
        public string HardwareHandshake { get; set; }
        public string SoftwareHandshake { get; set; }
    }

    public class VideoDisplay
    {
        /// <summary>
        /// Keyed by ushort; in JSON the keys are text and must parse as a value from 0 through
        /// 65535.
        /// </summary>
        public Dictionary<ushort, InputEntry> SupportedInputs { get; set; }
    }

    public class InputEntry
    {
        public string Type { get; set; }
        public string Name { get; set; }
    }
}
