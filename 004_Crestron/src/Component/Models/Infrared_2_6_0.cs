using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Infrared class
    /// </summary>
    [DatabaseDocument]
    public class Infrared : DevicePropertyDocument
    {
        /// <summary>
        /// This is Device Readonly
        /// </summary>
        [DeviceReadonly]
        public List<string> PortsSupported { get; set; }

        /// <summary>
        /// Port Configuration
        /// Dynamic key as <Guid>
        /// </summary>
        public GenericDictionary<string, InfraredPorts> Ports { get; set; }
    }

    /// <summary>
    /// InfraredPorts class
    /// </summary>
    public class InfraredPorts : GenericDictionaryEntry
    {
        /// <summary>
        /// This is Device Readonly
        /// </summary>
        [DeviceReadonly]
        public List<string> CmdsSupported { get; set; }

        /// <summary>
        /// IR Command Cofiguration
        /// </summary>
        public InfraredCmds Cmds { get; set; }
    }

    /// <summary>
    /// InfraredCmds class
    /// </summary>
    public class InfraredCmds
    {
        /// <summary>
        /// PowerOff class
        /// </summary>
        public InfraredCmdsPowerOff PowerOff { get; set; }

        /// <summary>
        /// PowerOn class
        /// </summary>
        public InfraredCmdsPowerOn PowerOn { get; set; }

        /// <summary>
        /// InputControl class
        /// </summary>
        public InfraredCmdsInputControl InputControl { get; set; }
    }

    /// <summary>
    /// InfraredCmdsPowerOff class
    /// </summary>
    public class InfraredCmdsPowerOff
    {
        /// <summary>
        /// Infrared commands are not sanitized: AutoPowerConfig leaves them in place even when the
        /// output port using them is disabled.
        /// </summary>
        public string TransmitData { get; set; }

        public bool? Test { get; set; }

        /// <summary>
        /// Type is free text, and no value is checked in these models.
        /// </summary>
        public string Type { get; set; }
    }

    /// <summary>
    /// InfraredCmdsPowerOn class
    /// </summary>
    public class InfraredCmdsPowerOn
    {
        public string TransmitData { get; set; }

        public bool? Test { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// InfraredCmdsInputControl
    /// </summary>
    public class InfraredCmdsInputControl
    {
        /// <summary>
        /// Unlike the CEC and serial input control, this type has no IsCustomCmd.
        /// </summary>
        public string TransmitData { get; set; }

        public bool? Test { get; set; }

        public string Type { get; set; }
    }

}
