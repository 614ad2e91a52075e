using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all device NAX audio data.
    /// </summary>    
    [DatabaseDocument]
    public class NaxAudio : DevicePropertyDocument
    {
        #region Readonly Properties               

        /// <summary>
        /// Object that has the NaxTx objects.
        /// </summary>
        public NaxTx NaxTx { get; set; }

        /// <summary>
        /// Each section is its own DevicePropertyDocument type. A section the device does not send
        /// stays null.
        /// </summary>
        public NaxRx NaxRx { get; set; }

        public NaxSdp NaxSdp { get; set; }

        public SecondaryAudioTx SecondaryAudioTx { get; set; }

        public SecondaryAudioRx SecondaryAudioRx { get; set; }

        #endregion Readonly Properties
    }
}
