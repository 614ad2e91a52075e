using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device USBH data.
    /// </summary>    
    [DatabaseDocument]
    public class LocalUsb : DevicePropertyDocument
    {
        #region Readonly Properties

        /// <summary>
        /// Gets the diagnostic information about device USB Ports.
        /// </summary>
        public Dictionary<string, Ports> Ports { get; set; }

        #endregion Readonly Properties
    }

    /// <summary>
    /// Represents the document type for ports in LocalUsb
    /// </summary>
    public class Ports
    {
        /// <summary>
        /// Gets the Id of the USB port.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the port has a USB-connected device.
        /// </summary>
        public bool? IsConnected { get; set; }
    }
}
