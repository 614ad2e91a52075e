using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Serial class
    /// </summary>
    [DatabaseDocument]
    public class Serial : DevicePropertyDocument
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
        public GenericDictionary<string, SerialPorts> Ports { get; set; }
    }

    /// <summary>
    /// SerialPorts class
    /// </summary>
    public class SerialPorts : GenericDictionaryEntry
    {
        /// <summary>
        /// This is Device Readonly
        /// </summary>
        [DeviceReadonly]
        public List<string> CmdsSupported { get; set; }

        /// <summary>
        /// Serial Command Config
        /// </summary>
        public SerialCmds Cmds { get; set; }
    }

    /// <summary>
    /// SerialCmds class
    /// </summary>
    public class SerialCmds
    {
        /// <summary>
        /// PowerOff class
        /// </summary>
        public SerialCmdsPowerOff PowerOff { get; set; }

        /// <summary>
        /// PowerOn class
        /// </summary>
        public SerialCmdsPowerOn PowerOn { get; set; }

        /// <summary>
        /// InputControl class
        /// </summary>
        public SerialCmdsInputControl InputControl { get; set; }
    }

    /// <summary>
    /// SerialCmdsPowerOff class
    /// </summary>
    public class SerialCmdsPowerOff
    {
        /// <summary>
        /// Serial commands are not sanitized: AutoPowerConfig leaves them in place even when the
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
    /// SerialCmdsPowerOn class
    /// </summary>
    public class SerialCmdsPowerOn
    {
        public string TransmitData { get; set; }

        public bool? Test { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// SerialCmdsInputControl
    /// </summary>
    public class SerialCmdsInputControl
    {
        /// <summary>
        /// Only serial InputControl has IsCustomCmd. The power commands here carry Type instead.
        /// </summary>
        public bool? IsCustomCmd { get; set; }

        public string TransmitData { get; set; }

        public bool? Test { get; set; }
    }

}
