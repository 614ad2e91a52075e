using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Digital video settings for one input port. Every member is nullable, so null means the
    /// setting is absent from the document. The Cec member reuses AvioV2OutputPort.Cec, so editing
    /// that nested class also changes how input ports serialize.
    /// </summary>
    public class AvioV2InputPortDigital
    {
        /// <summary>
        /// Enables free-run mode, forcing the output to continue at line rate and constant pixel count, even if the 
        /// input device is no longer sending a signal.
        /// False: Free-run mode enabled
        /// True: Free-run mode disabled
        /// </summary>
        public bool? IsFreeRunModeDisabled { get; set; }

        /// <summary>
        /// True if the source pushing information into the endpoint for processing is encrypted.
        /// </summary>
        [DeviceReadonly]
        public bool? IsSourceHdcpActive { get; set; }

        /// <summary>
        /// True if the endpoint is to indicate to the encoder that it is HDCP capable.
        /// </summary>
        public bool? IsHdcpSupportEnabled { get; set; }

        /// <summary>
        /// Advertises the encryption capability of the receiver.
        /// </summary>
        public string HdcpReceiverCapability { get; set; }

        /// <summary>
        /// Encryption state for the port.
        /// Disabled: No encrypted source
        /// Waiting for source: Encrypted source is requested
        /// Encrypted: A device is sending the port an encrypted signal
        /// </summary>
        [DeviceReadonly]
        public string HdcpState { get; set; }

        /// <summary>
        /// Detected encryption state of the source device.
        /// Unknown, Authenticated, Not Authenticated, Authentication Revoked, None
        /// </summary>
        [DeviceReadonly]
        public string SourceHdcp { get; set; }

        /// <summary>
        /// Detected HDCP capability of the source device.
        /// </summary>
        [DeviceReadonly]
        public string SourceContentStreamType { get; set; }

        /// <summary>
        /// Use to enable to encoder to select between the available color spaces.
        /// </summary>
        public string ColorSpace { get; set; }

        /// <summary>
        /// Read only, encoder indicates actual color space of the signal sent to the wall.
        /// </summary>
        [DeviceReadonly]
        public string ColorDepth { get; set; }
        
        /// <summary>
        /// Marked DeviceReadonly like the other detected-state members here. Unlike the output-port
        /// version, it has no summary listing its values.
        /// </summary>
        [DeviceReadonly]
        public string Status3D { get; set; }

        /// <summary>
        /// Provides a way to query the maximum available entries in the local HDCP repository for transmitting HDCP keys.
        /// </summary>
        public uint? MaxHdcpKeys { get; set; }

        /// <summary>
        /// A sub object used to define the CEC port of an endpoint.
        /// </summary>
        public AvioV2OutputPort.Cec Cec { get; set; }
    }
}
