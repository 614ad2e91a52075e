using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    ///  Describes the capabilities of physical ports found in the device.
    /// </summary>
    public class PortConfig
    {
        #region Readonly Properties

        /// <summary>
        /// Gets the number of DM input ports available on the device.
        /// </summary>
        public int NumberOfDmInputs { get; set; }

        /// <summary>
        /// Gets the number of ethernet ports available on the device.
        /// </summary>
        public int? NumberOfEthernetAdapters { get; set; }

        /// <summary>
        /// Gets the number of Hdmi input ports available on the device.
        /// </summary>
        public int? NumberOfHdmiInputs { get; set; }

        /// <summary>
        /// Gets the number of Hdmi output ports available on the device.
        /// </summary>
        public int? NumberOfHdmiOutputs { get; set; }

        #endregion Readonly Properties
    }
}
