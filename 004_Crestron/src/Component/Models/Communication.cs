using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device Communication data.
    /// </summary>   
    [DatabaseDocument]
    public class Communication : DevicePropertyDocument
    {
        #region Readonly Properties
        /// <summary>
        /// Gets a flag indicating whether the Device is connected to the ICD Host.
        /// </summary>
        public bool? IsConnected { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the device polls for device status.
        /// </summary>
        public bool? IsFeedbackSupported { get; set; }

        /// <summary>
        /// Gets the type of communication e.g serial, socket, equipment control group.
        /// </summary>
        public string CommunicationType { get; set; }
        #endregion Readonly Properties
    }
}
