using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device Capabilities data.
    /// </summary>
    [DatabaseDocument]
    public class DeviceCapabilities : DevicePropertyDocument
    {
        #region Readonly Properties
        /// <summary>
        /// Gets a flag indicating whether the device supports config file upload or not.
        /// </summary>
        public bool? IsConfigFileUploadSupported { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the device supports log file upload or not.
        /// </summary>
        public bool? IsLogFileUploadSupported { get; set; }

        /// <summary>
        /// Gets the capabilities of physical ports found on the device.
        /// </summary>
        public PortConfig PortConfig { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the device support ancillary feature or not.
        /// </summary>
        public bool? IsAncillaryDeviceFeatureSupported { get; set; }
        
        /// <summary>
        /// Gets a flag indicating whether should disable device monitoring feature from processor stream.
        /// </summary>
        public bool? IsDeviceMonitoringSupported { get; set; }

        /// <summary>
        /// Gets CCD Framework version supported by device.
        /// </summary>
        public string CCDFrameworkVersionSupported { get; set; }

        #endregion Readonly Properties
    }
}
