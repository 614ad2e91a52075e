using System;

using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// One output port. Members marked DeviceReadonly report detected state. The nested classes
    /// define the Digital, Audio and Power sub-objects and the shared Cec shape.
    /// </summary>
    public class AvioV2OutputPort : GenericDictionaryEntry
    {
        /// <summary>
        /// Indicates the port type. Values are VIDEO, AUDIO, USB, or STREAM.
        /// </summary>
        [DeviceReadonly]
        public string PortType { get; set; }

        /// <summary>
        /// Indicates if an endpoint is connected to this port.
        /// </summary>
        [DeviceReadonly]
        public string EndpointId { get; set; }

        [DeviceReadonly]
        public bool? EndpointOnline { get; set; }

        [DeviceReadonly]
        public bool? IsSinkConnected { get; set; }

        /// <summary>
        /// True is the a video or audio stream is detected.
        /// </summary>
        [DeviceReadonly]
        public bool? IsSourceDetected { get; set; }

        /// <summary>
        /// Returns if the signal is being transmitted in an interlaced format.
        /// </summary>
        [DeviceReadonly]
        public bool? IsInterlacedDetected { get; set; }

        /// <summary>
        /// Properties that are used to enable audio selection for output device on the endpoint.
        /// </summary>
        public bool? IsAudioFollowVideoEnabled { get; set; }

        /// <summary>
        /// Stored as a free string. This class neither checks it against IsAudioFollowVideoEnabled
        /// nor restricts its values.
        /// </summary>
        public string AudioFollowVideoSelected { get; set; }

        /// <summary>
        /// Read only: Indicates the color space detected at the sink connected to the port.
        /// </summary>
        [DeviceReadonly]
        public string ColorSpace { get; set; }

        /// <summary>
        /// Indicates the current color space of the transmitted signal. (Read Only)
        /// </summary>
        [DeviceReadonly]
        public string ColorDepth { get; set; }

        /// <summary>
        /// Used to select the desired color format for the output. Values are: AUTOSTEP, AUTODOWNSTEP, YUV422,
        /// YUV444, and YUV420.
        /// </summary>
        public string ColorSpaceMode { get; set; }

        /// <summary>
        /// The max color depth that the device connected to the input port support. (Read Only)
        /// </summary>
        public string MaxColorDepth { get; set; }

        /// <summary>
        /// Sets the video timeout value for when an video source is disconnected.
        /// Unit Of Measure: ms
        /// </summary>
        public uint? VideoTimeout { get; set; }

        /// <summary>
        /// The horiztonal resolution for the port.
        /// </summary>
        [DeviceReadonly]
        public uint? HorizontalResolution { get; set; }

        /// <summary>
        /// The vertical resolution of the port.
        /// </summary>
        [DeviceReadonly]
        public uint? VerticalResolution { get; set; }

        /// <summary>
        /// Frames per second of the detected video of the port.
        /// </summary>
        [DeviceReadonly]
        public uint? FramesPerSecond { get; set; }

        /// <summary>
        /// The aspect ratio of the port.
        /// </summary>
        [DeviceReadonly]
        public string AspectRatio { get; set; }

        /// <summary>
        /// The current resolution of the port.
        /// </summary>
        [DeviceReadonly]
        public string CurrentResolution { get; set; }

        /// <summary>
        /// Used to rotate the detected resolution. Values are NORMAL, ROTATE_90, ROTATE_180, ROTATE_270.
        /// </summary>
        public string Orientation { get; set; }

        /// <summary>
        /// A sub-object under Video.Input that includes video-related settings for a digital input port on an endpoint.
        /// </summary>
        public AvioV2PortDigital Digital { get; set; }

        /// <summary>
        /// A sub-object under Video.Input that includes audio-related settings for a digital input port on an endpoint.
        /// </summary>
        public AvioV2PortAudio Audio { get; set; }

        /// <summary>
        /// A sub object that is used to define any power management features for the port.
        /// </summary>
        public AvioV2PortPower Power { get; set; }

        /// <summary>
        /// Only Digital is sanitized. Audio and Power pass through unchanged. A missing or
        /// JSON-null Digital is left as is. The object is changed in place and returned.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            JToken digitalToken = originalObject.SelectToken("Digital");
            if (digitalToken != null && digitalToken.Type != JTokenType.Null)
            {
                // If Digital is not a JSON object, this deserialize or the parse below throws. The
                // parse builds a separate JObject from the token text, and its cleaned result then
                // replaces the Digital node.
                AvioV2PortDigital digitalObj = JsonConvert.DeserializeObject<AvioV2PortDigital>(digitalToken.ToString());
                JObject cleanDigitalObj = digitalObj.SanitizeDependencies(JObject.Parse(digitalToken.ToString()));
                originalObject["Digital"] = cleanDigitalObj;
            }

            return originalObject;
        }

        /// <summary>
        /// Digital video settings of an output port. Its sanitizer clears settings that cannot
        /// apply once output is disabled.
        /// </summary>
        public class AvioV2PortDigital
        {
            /// <summary>
            /// True if a signal is being transmitted via the port.
            /// </summary>
            [DeviceReadonly]
            public bool? IsTransmitting { get; set; }

            /// <summary>
            /// Settings for blanking the output of a video signal on an endpoint.
            /// True: The display is blanked
            /// </summary>
            public bool? IsBlankingEnabled { get; set; }

            /// <summary>
            /// Output is blanked as a result of a negotiation in which one or more endpoints do not support HDCP.
            /// True: Display is blanked because of no HDCP support
            /// </summary>
            [DeviceReadonly]
            public bool? DisabledByHdcp { get; set; }

            /// <summary>
            /// Setting to manually disable the output capability on the endpoint.
            /// True: Disable HDCP, even if all encoders/decoders are HDCP-compliant
            /// </summary>
            public bool? IsHdcpForceDisabled { get; set; }

            /// <summary>
            /// Forces the HDMI output to output.
            /// True: Disables all AV output at the port
            /// </summary>
            public bool? IsOutputDisabled { get; set; }

            /// <summary>
            /// Encryption state for the port.
            /// Disabled: No encrypted source
            /// Waiting For Source: Encrypted source is requested
            /// Encrypted: A device is sending the port an encrypted signal
            /// </summary>
            [DeviceReadonly]
            public string HdcpState { get; set; }

            /// <summary>
            /// A sub object used to define the CEC port of an endpoint.
            /// </summary>
            public Cec Cec { get; set; }

            /// <summary>
            /// Setting for the encoder to enable restricted content mode when an encoder does not have an HDCP/HDMI license.
            /// Raw: Does not handling incoming encrypted content
            /// Dynamic: Enables you to output protected content when an HDMI 2.0 encoder does not have a valid HDCP license.
            /// </summary>
            public string HdcpTransmitterMode { get; set; }

            /// <summary>
            /// Device connected to the port has the following HDCP capability: Incapable Version 1.0 Version 2.0
            /// </summary>
            [DeviceReadonly]
            public string HdcpSinkCapability { get; set; }

            /// <summary>
            /// The physical state of all the 3D signals, including 3D Video Capability (Receiver) and 3D Initialization 
            /// State (Transmitter).
            /// Not Supported: The transmitter may support 3D video or the receiver may not have communicated the
            /// 3D capabilities
            /// Supported: Specifies the receiver communicated the 3D capabilities
            /// </summary>
            [DeviceReadonly]
            public string Status3D { get; set; }

            /// <summary>
            /// An indication as to the health of the link / the cable’s capabilities. Values of GREEN, YELLOW, or RED
            /// are returned.
            /// </summary>
            [DeviceReadonly]
            public string LinkQuality { get; set; }

            /// <summary>
            /// Marked DeviceReadonly. It holds what the connected sink reports through its EDID.
            /// </summary>
            [DeviceReadonly]
            public AvioV2DownstreamEdid DownstreamEdid { get; set; }

            /// <summary>
            /// When IsOutputDisabled is true, the blanking and HDCP transmitter settings no longer
            /// apply and are cleared. A boolean true becomes "True" under ToString and "true" after
            /// ToLower. A string "TRUE" also matches. A missing, null or false flag leaves both
            /// settings untouched. For example,
            /// {"IsOutputDisabled":true,"IsBlankingEnabled":false,"HdcpTransmitterMode":"Dynamic"}
            /// ends with both settings null.
            /// </summary>
            public virtual JObject SanitizeDependencies(JObject originalObject)
            {
                JToken isOutputDisabledToken = originalObject.SelectToken("IsOutputDisabled");
                if (isOutputDisabledToken != null && isOutputDisabledToken.Type != JTokenType.Null && isOutputDisabledToken.ToString().ToLower() == "true")
                {
                    // The Newtonsoft indexer keeps the key, or adds it if absent, with a JSON null
                    // value rather than removing it.
                    originalObject["IsBlankingEnabled"] = null;
                    originalObject["HdcpTransmitterMode"] = null;
                }

                return originalObject;
            }
        }

        /// <summary>
        /// EDID details of the sink on this port. In the PrefTiming example, the first six fields
        /// "0 3840 2160 3000 0 1" read as index 0, 3840x2160, Vfreq 3000 meaning 30.00 Hz, aspect
        /// ratio index 0 and pixel aspect ratio index 1.
        /// </summary>
        public class AvioV2DownstreamEdid
        {
            /// <summary>
            /// The name of the device that manufactured the monitor. This name is detected by the AxessNode or the endpoint
            /// connected to the port on the AxessNode. Thus, this property is checked first for an AxessNode and can be 
            /// written back to the AC server.
            /// Example Manufacturer: Sony
            /// </summary>
            public string Manufacturer { get; set; }

            /// <summary>
            /// Plain string, not parsed or validated.
            /// </summary>
            public string SerialNumber { get; set; }

            /// <summary>
            /// Plain string, not parsed or validated.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// A space separated list of the resolutions with their associated index, width, height, Vfreq (x100 to make it an
            /// integer), aspect ratio and pixel aspect ratio indices, followed by a space delimited list of indices for the available
            /// monitor supported formats for this scaler port.
            /// Example: 0 3840 2160 3000 0 1 0 0 1 2 3 4 5 6 7 8 9 10 11
            /// </summary>
            public string PrefTiming { get; set; }
        }

        /// <summary>
        /// Shared CEC shape. AvioV2InputPortDigital.Cec uses this same class, so changes here reach
        /// input port documents too.
        /// </summary>
        public class Cec
        {
            /// <summary>
            /// True if a CEC error has occurred on the port.
            /// </summary>
            [DeviceReadonly]
            public bool? IsCecErrorDetected { get; set; }

            /// <summary>
            /// The last CEC message received by the port.
            /// </summary>
            [DeviceReadonly]
            public string ReceiveCecMessage { get; set; }

            /// <summary>
            /// The last CEC message transmitted out the port.
            /// </summary>
            public string TransmitCecMessage { get; set; }
        }

        /// <summary>
        /// Audio settings of an output port. The documented ranges (Volume -120 to 20, Bass and
        /// Treble 0 to 400, Delay 0 to 1000) are not enforced here, so any int is stored. Per the
        /// summaries, Mute is the one setting not synced between Node and Manager.
        /// </summary>
        public class AvioV2PortAudio
        {
            /// <summary>
            /// The volume level is used to change the output amplitude depending on input signal levels, where 100 is
            /// maximum volume and 0 disables volume altogether. This configuration is synced between the Node and
            /// Manager.
            /// Minimum Value: -120
            /// Maximum Value: 20 
            /// Step Size: 1
            /// </summary>
            public int? Volume { get; set; }

            /// <summary>
            /// The bass gain attribute is used to change the audio levels of low frequency features in the audio. This
            /// configuration is synced between the Node and Manager.
            /// Minimum Value: 0
            /// Maximum Value: 400
            /// Step Size: 1
            /// </summary>
            public int? Bass { get; set; }

            /// <summary>
            /// The treble gain attribute is used to change the audio levels of high frequency features in the audio. This
            /// configuration is synced between the Node and Manager.
            /// Minimum Value: 0
            /// Maximum Value: 400
            /// Step Size: 1
            /// </summary>
            public int? Treble { get; set; }

            /// <summary>
            /// True mutes the audio. This attribute is not synced between the Node and Manager.
            /// </summary>
            public bool? Mute { get; set; }

            /// <summary>
            /// The delay attribute controls the amount of time that the audio stream waits before starting. This configuration 
            /// is synced between the Node and Manager.
            /// Minimum Value: 0 
            /// Maximum Value: 1000 
            /// Step Size: 1
            /// </summary>
            public int? Delay { get; set; }

            /// <summary>
            /// True mixes the audio, or false splits the left and right audio channels to output two different audio streams.
            /// </summary>
            public bool? Stereo { get; set; }

            /// <summary>
            /// A sub-object under Audio.Output that includes audio-related settings for a digital output port on an endpoint.
            /// </summary>
            [DeviceReadonly]
            public AvioV2PortAudioDigital Digital { get; set; }
        }

        /// <summary>
        /// Reported digital audio format of the output. The Digital property that holds this class
        /// is marked DeviceReadonly.
        /// </summary>
        public class AvioV2PortAudioDigital
        {
            /// <summary>
            /// Channel count as reported. No range check.
            /// </summary>
            public int? Channels { get; set; }

            /// <summary>
            /// Format name as reported, unvalidated.
            /// </summary>
            public string Format { get; set; }
        }

        /// <summary>
        /// Power settings of an output port. AutoPowerRef is marked DeviceReadonly, while
        /// DmPowerSelect is documented as read/write.
        /// </summary>
        public class AvioV2PortPower
        {
            /// <summary>
            /// Marked DeviceReadonly. Kept as a plain string.
            /// </summary>
            [DeviceReadonly]
            public string AutoPowerRef { get; set; }

            /// <summary>
            /// Power level required to overcome power impact created by this port. DMHIGH indicates that the port requires
            /// 100W at 24 VDC supported by DMHIGH source port.
            /// Mode: Read/Write
            /// </summary>
            public string DmPowerSelect { get; set; }
        }
    }
}
