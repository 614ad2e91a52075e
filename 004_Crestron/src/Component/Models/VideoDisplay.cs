using System;

namespace Crestron.Component.Models
{
    ///<summary>
    ///Represents VideoDisplay component
    ///</summary>   
    public class VideoDisplay : ObjectVersion
    {
        /// <summary>
        /// Gets or sets the DriverId
        /// </summary>
        public string DriverId { get; set; }
        /// <summary>
        /// Gets or sets the DriverType
        /// </summary>
        public string DriverType { get; set; }
        /// <summary>
        /// Gets or sets the DisplayName
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Gets or sets the hardware id for SW2 or Vb2 ipoint
        /// </summary>
        public int? IpId { get; set; }
        /// <summary>
        /// Gets or sets channel of TSW for SW2 using ipoint
        /// </summary>
        public int? Channel { get; set; }
        /// <summary>
        /// Gets or sets IPAddress of IPDriver
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// Gets or sets Baudrate of SerialDriver
        /// </summary>
        public int? BaudRate { get; set; }
        /// <summary>
        /// Gets or sets IpPort of IPDriver
        /// </summary>
        public uint? IpPort { get; set; }
        /// <summary>
        /// Gets or sets Model of driver
        /// </summary>
        [Crestron.Utilities.DeviceReadonly]
        public string Model { get; set; }
        /// <summary>
        /// Gets or sets Control of driver
        /// </summary>
        [Crestron.Utilities.DeviceReadonly]
        public string Control { get; set; }
        /// <summary>
        /// Gets or sets  DefaultInput that supported by Collablet in Reserve mode
        /// </summary>
        public string DefaultInput { get; set; }
        /// <summary> 
        /// Gets or sets warmuptime for DM-tx200 device of VideoDisplay 
        /// </summary>
        public int? WarmUpTimeSeconds { get; set; }
        /// <summary>
        /// Gets or sets  cooldowntime for DM-tx200 device of VideoDisplay 
        /// </summary>
        public int? CoolDownTimeSeconds { get; set; }
        /// <summary>
        /// Gets or sets Username of DMTX200 device
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets Password of DMTX200 device
        /// </summary>
        [Crestron.Utilities.Password]
        [Crestron.Utilities.Encrypt]
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets DriverVersion of Simpl Driver
        /// </summary>
        public string DriverTableVersion { get; set; }
        /// <summary>
        /// Gets or sets compiled version of Clz driver
        /// </summary>
        public string DriverVersion { get; set; }
        /// <summary>
        /// Gets or sets manufacturer of device
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Gets or sets status of display
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Gets or Sets type of display
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets AdvancedSerialSettings
        /// </summary>
        public AdvancedSerialSettings AdvancedSerialSettings { get; set; }
    }

    ///<summary>
    ///Represents AdvancedSerialSettings
    ///</summary>   
    public class AdvancedSerialSettings
    {
        /// <summary>
        /// Gets or sets Parity
        /// </summary>
        public string Parity { get; set; }
        /// <summary>
        /// Gets or sets Data bit
        /// </summary>
        public int? DataBits { get; set; }
        /// <summary>
        /// Gets or sets Stop bit
        /// </summary>
        public int? StopBits { get; set; }
        /// <summary>
        /// Gets or sets hardware handshaking
        /// </summary>
        public bool? IsHardwareHandshakingEnabled { get; set; }
        /// <summary>
        /// Gets or sets software handshaking
        /// </summary>
        public bool? IsSoftwareHandshakingEnabled { get; set; }
    }
}
