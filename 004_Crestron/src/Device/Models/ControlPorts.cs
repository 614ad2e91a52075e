using Crestron.Component.Models;
using Crestron.Utilities;

namespace Crestron.Device.Models
{
    /// <summary>
    /// Control port device properties object class
    /// </summary>
    [DatabaseDocument]
    public class ControlPorts : DevicePropertyDocument
    {
        /// <summary>
        /// Property of ControlPorts object
        /// </summary>
        public System.Collections.Generic.Dictionary<string, SerialPort> Serial { get; set; }
        /// <summary>
        /// Property of ControlPorts object
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Infrared> Infrared { get; set; }
        /// <summary>
        /// Property of ControlPorts object
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Relay> Relay { get; set; }
        /// <summary>
        /// Property of ControlPorts object
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Versiport> Versiport { get; set; }
    }

    /// <summary>
    /// Property ports class of ControlPorts object
    /// </summary>
    public class SerialPort
    {
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string BaudRate { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string DataBits { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string StopBits { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string Parity { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string HardwareHandshake { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string SoftwareHandshake { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string TransmitDataFormat { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string ReceiveDataFormat { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public bool? SendBreak { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public bool? ActivateRts { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public Capabilities Capabilities { get; set; }
        /// <summary>
        /// Property of SerialPort object
        /// </summary>
        public string SerialPortType { get; set; }
    }

    /// <summary>
    /// Property of ControlPorts object and property of SerialPort object
    /// </summary>
    public class Capabilities
    {
        /// <summary>
        /// Property of Capabilities object
        /// </summary>
        public System.Collections.Generic.List<string> BaudRate { get; set; }
        /// <summary>
        /// Property of Capabilities object
        /// </summary>
        public System.Collections.Generic.List<string> HardwareHandshake { get; set; }
        /// <summary>
        /// Property of Capabilities object
        /// </summary>
        public string ActivateRts { get; set; }
    }

    /// <summary>
    /// Property of ControlPorts object
    /// </summary>
    public class Infrared
    {
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public string TransmitData { get; set; }
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public string TransmitDataFormat { get; set; }
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public string DownloadedFile { get; set; }
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public string DownloadedFilePath { get; set; }
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public string DeleteFile { get; set; }
        /// <summary>
        /// Property of Infrared object
        /// </summary>
        public System.Collections.Generic.List<string> ParsedCommands { get; set; }
    }

    /// <summary>
    /// Property of ControlPorts object
    /// </summary>
    public class Relay
    {
        /// <summary>
        /// Property of Relay object
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Property of Relay object
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Property of Relay object
        /// </summary>
        public bool? IsActive { get; set; }
    }

    /// <summary>
    /// Property of ControlPorts object
    /// </summary>
    public class Versiport
    {
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public int? AnalogIn { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public int? AnalogMinChange { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public bool? DigitalIn { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public bool? DigitalOut { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public bool? SupportsAnalogInput { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public bool? SupportsDigitalInput { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public bool? SupportsDigitalOutput { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public bool? IsPullUpDisabled { get; set; }
        /// <summary>
        /// Property of Versiport object
        /// </summary>
        public string Configuration { get; set; }
    }
}
