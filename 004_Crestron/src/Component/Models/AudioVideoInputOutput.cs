using System.Collections.Generic;
using Crestron.Utilities;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Crestron.Component.Models {

	/// <summary>
	/// Defines audio video input output components.
	/// </summary>
	[DatabaseDocument]
	public class AudioVideoInputOutput : DevicePropertyDocument {
		/// <summary>
		/// Gets or sets the Input.
		/// </summary>
		public List<InputOutput> Inputs { get; set; }

		/// <summary>
		/// Gets or sets the Output.
		/// </summary>
		public List<InputOutput> Outputs { get; set; }

		/// <summary>
		/// Gets or sets the Mic.
		/// </summary>
		public List<MicrphoneItem> Mics { get; set; }

		/// <summary>
		/// Sanitizes the ports of every output.
		/// </summary>
		/// <param name="originalObject">The existing object from the request.</param>
		public virtual JObject SanitizeDependencies(JObject originalObject) {
			// Only the Outputs property of the request object is rewritten. Inputs, Mics and any
			// other properties pass through exactly as sent. A null originalObject throws here.
			var outputsToken = originalObject.SelectToken("Outputs");
			// A missing Outputs property or an explicit JSON null is left alone, so neither is
			// turned into an empty array.
			if(outputsToken != null && outputsToken.Type != JTokenType.Null) {
				// The token must hold a JSON array of output objects. Anything else fails to
				// deserialize, and the exception reaches the caller.
				var outputsList= JsonConvert.DeserializeObject<List<InputOutput>>(outputsToken.ToString());
				// Each output clears the settings of its own ports, and no rule depends on any
				// other output.
				foreach (var item in outputsList) {
					item.SanitizeDependencies();
				}
				// The rewritten array is built from the typed list rather than from the request
				// token, so the sanitized values replace the ones that were sent.
				originalObject["Outputs"] = JArray.FromObject(outputsList);
			
			}
            // The instance passed in is changed in place and also returned, so callers holding
            // originalObject see the rewritten Outputs.
            return originalObject;
        }
    }


	/// <summary>
	/// One input or output with its ports. The same type is used for Inputs and Outputs, but only
	/// outputs are sanitized.
	/// </summary>
	public class InputOutput {
		public string Name { get; set; }
		public string uuid { get; set; }
		public string VideoPortTypeSelect { get; set; }
		public string EndPointExists { get; set; }
		public List<Port> Ports { get; set; }

		/// <summary>
		/// Clears dependent settings on every port. A null or empty Ports list is skipped.
		/// </summary>
		public virtual void SanitizeDependencies() {
			if (Ports != null && Ports.Count > 0) {
				foreach (var port in Ports) {
					port.SanitizeDependencies();
				}
			}
		}
	}

	/// <summary>
	/// Contains properties for audio and video input and output ports.
	/// </summary>
	public class Port {

		/// <summary>
		/// A unique identifier of the port.
		/// </summary>
		public string uuid { get; set; }

		/// <summary>
		/// Indicates the type of port.  HDBaseT and HDMI are supported for inputs and outputs.
		/// </summary>
		public string PortType { get; set; }

		/// <summary>
		/// Indicates whether sync is detected.
		/// </summary>
		public bool? IsSyncDetected { get; set; }

		/// <summary>
		/// Indicates whether there is a source for this port.
		/// </summary>
		public bool? IsSourceDetected { get; set; }

		/// <summary>
		/// Indicates whether an endpoint is connected.
		/// </summary>
		public bool? IsSinkConnected { get; set; }

		/// <summary>
		/// Indicates whether interlacing was detected.
		/// </summary>
		public bool? IsInterlacedDetected { get; set; }

		/// <summary>
		/// Reports the Horizontal resolution in pixels.
		/// </summary>
		public int? HorizontalResolution { get; set; }

		/// <summary>
		/// Reports the Vertical resolution in pixels.
		/// </summary>
		public int? VerticalResolution { get; set; }

		/// <summary>
		/// Reports the frames per second that this port is running.
		/// </summary>
		public int? FramesPerSecond { get; set; }

		/// <summary>
		/// Indicates the aspect ratio.
		/// </summary>
		public string AspectRatio { get; set; }

		/// <summary>
		/// Dropdown with the following options: Auto, MaxConnectedResolution, MaxInternalResolution, MaxResolution, UsePreferedResolution, UserDefined.
		/// </summary>
		public string Resolution { get; set; }

		/// <summary>
		/// Name of the port to show users.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Displays the EDID of the current Hdmi port.
		/// </summary>
		public Edid Edid { get; set; }

		/// <summary>
		/// Manages the signal specific to the HDMI port.
		/// </summary>
		public Hdmi Hdmi { get; set; }

		/// <summary>
		/// Manages display port specific properties.
		/// </summary>
		/// <remarks>Display Port Signals.</remarks>
		public Hdmi Dm { get; set; }

		/// <summary>
		/// Manages the properties related to aHD/VGA video.
		/// </summary>
		public Analog Analog { get; set; }

		/// <summary>
		/// Manages the audio input or output port options.
		/// </summary>
		public Audio Audio { get; set; }

		/// <summary>
		/// Indicates the containing EDID for the monitor attached to this endpoints output port.
		/// </summary>
		public DownstreamEdid DownstreamEdid { get; set; }

		/// <summary>
		/// Allows the displays graphic orientation to be swapped.
		/// </summary>
		public string Orientation { get; set; }

		/// <summary>
		/// Allows for color space conversion if supported by the device. If set to RGB, HDMI output color space will be RGB if
		/// possible and serial output will be YUV422. If set to YUV, HDMI output will be YUV444 and serial output will be RGB.
		/// </summary>
		public string ColorSpace { get; set; }

		/// <summary>
		/// Available options are 8-bit, 10-bit, or 12-bit.
		/// </summary>
		public string ColorDepth { get; set; }

		/// <summary>
		/// Allows for toggling between Automatic color space selection and Force YUVv444. The default setting will automatically set the color space as specified by the EDID of the downstream device. Force YUVv444 will be available only for devices that support YUVv444 and will override the EDID of the downstream device.
		/// </summary>
		public string ColorSpaceMode { get; set; }

		/// <summary>
		/// Horizontal bezel compensation for video walls.
		/// </summary>
		public int? HorizontalBezelCompensation { get; set; }

		/// <summary>
		/// Vertical bezel compensation for video walls.
		/// </summary>
		public int? VerticalBezelCompensation { get; set; }

		/// <summary>
		/// Allows the default time of 15 seconds to be changed to potentially allow a longer boot up of a device.
		/// </summary>
		public int? VideoTimeout { get; set; }

		/// <summary>
		/// If enabled, the output port will not power up until a video source is detected on the input port
		/// </summary>
		public bool? IsVideoTimeOutEnabled { get; set; }

		/// <summary>
		/// Allows the user to adjust the video output display size. A value of 1.0 will make the displayed image slightly smaller, and a value of .99 will make the displayed image slightly larger.
		/// </summary>
		public double? Underscan { get; set; }

		/// <summary>
		/// Allows the user to force the max color depth. If the destination device does not support the forced color depth, then the video may not display. If the source is using a higher color depth and the user forces a lower depth, then video won't display either.
		/// </summary>
		public string MaxColorDepth { get; set; }

		/// <summary>
		/// Allows the user to configure the resolution options. Auto video output mode identifies the EDID listings of all the attached downstream displays, and determines the best common playback resolution among all the displays
		/// </summary>
		public string AspectRatioMode { get; set; }

		/// <summary>
		/// Contains the name of resolution options. Applicable only for Chaucer products.
		/// </summary>
		public string ResolutionOptionsName { get; set; }

		/// <summary>
		/// Contains the version of resolution options. Applicable only for Chaucer products.
		/// </summary>
		public string ResolutionOptionsVersion { get; set; }

		/// <summary>
		/// Controls the direction of HDMICECMESSAGE commands for this input-output port.
		/// </summary>
		public CecControl CecControl { get; set; }

		/// <summary>
		/// Gets or sets the information regarding power.
		/// </summary>
		public PowerAudioVideoInputOutput Power { get; set; }

		/// <summary>
		/// Clears the HDMI output settings when the HDMI output is disabled or unset, and the video timeout when the HDMI video output timeout is disabled or unset.
		/// </summary>
		public virtual void SanitizeDependencies() {
			// The output counts as disabled unless IsOutputDisabled is explicitly false, so true
			// and null both clear the settings below. A port without an Hdmi block is never
			// changed. Dm, though also of type Hdmi, is neither checked nor cleared.
			if (Hdmi != null && (Hdmi.IsOutputDisabled == true || Hdmi.IsOutputDisabled == null)) {
				// IsOutputDisabled itself is not cleared, so the flag that caused the clearing
				// stays in the document.
				Hdmi.IsBlankingDisabled = null;
				Hdmi.Name = null;
				// Clearing this flag also makes the timeout check that follows hold for this port.
				Hdmi.VideoOutputTimeoutDisabled = null;
				Hdmi.HdcpTransmitterMode = null;
				// From here the cleared fields belong to the port itself rather than to Hdmi, yet
				// they follow the same HDMI condition. ColorSpace, ColorDepth, Orientation, bezel
				// compensation and IsVideoTimeOutEnabled stay as set.
				Resolution = null;
				AspectRatioMode = null;
				MaxColorDepth = null;
				ColorSpaceMode = null;
				Underscan = null;
				VideoTimeout = null;
			}
			// Runs after the block above, so a disabled output always ends with VideoTimeout null.
			// For an enabled output, VideoTimeout survives only when VideoOutputTimeoutDisabled is
			// explicitly false. Example: IsOutputDisabled false, VideoOutputTimeoutDisabled null
			// and VideoTimeout 30 give VideoTimeout null, while Resolution and the other output
			// settings stay.
			if(Hdmi != null && (Hdmi.VideoOutputTimeoutDisabled == true || Hdmi.VideoOutputTimeoutDisabled == null)) VideoTimeout = null;
		}

    }
	/// <summary>
	/// dm input type.
	/// </summary>
    public class PowerAudioVideoInputOutput {
		/// <summary>
		/// Gets or sets dm input type.
		/// </summary>
		public string DmInputType { get; set; }
	}


	/// <summary>
	/// Holds the EDID settings of a port.
	/// </summary>
	public class Edid {

		/// <summary>
		/// Contains a detailed list of predefined and custom EDID choices for this port.
		/// </summary>
		public List<EdidItem> EdidList { get; set; }

		/// <summary>
		/// The name of the EDID currently selected for this port.
		/// </summary>
		public string CurrentEdid { get; set; }

		/// <summary>
		/// Indicates the EDID that shall be applied to this port.
		/// </summary>
		public string UploadEdid { get; set; }

		/// <summary>
		/// Populated with the EDID that should be applied to this port.
		/// </summary>
		public EdidAvio ApplyEdid { get; set; }

		/// <summary>
		/// Designed to hold the EDID that should be deleted from the system.
		/// </summary>
		public EdidAvio DeleteEdid { get; set; }
	}

	/// <summary>
	/// Represents an EDID that is to be uploaded.
	/// </summary>
	public class EdidAvio {

		/// <summary>
		/// The name of the EDID.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The type of EDID indicated.  Predefined or CUSTOM.
		/// </summary>
		public string Type { get; set; }
	}

	/// <summary>
	/// One entry of Edid.EdidList.
	/// </summary>
	public class EdidItem {
		public string Name { get; set; }
		public string Type { get; set; }
		public string Author { get; set; }
		public string Id { get; set; }
		public string Version { get; set; }
		public string Data { get; set; }
	}


	/// <summary>
	/// Displays HDMI specific properties.
	/// </summary>
	public class Hdmi {

		/// <summary>
		/// Is the HDCP signal active on the active port.
		/// </summary>
		public bool? IsSourceHdcpActive { get; set; }

		/// <summary>
		/// Is the HDCP support enabled on this port.
		/// </summary>
		public bool? IsHdcpSupportEnabled { get; set; }

		/// <summary>
		/// Current HDCP capability of the downstream display after establishment of the receiver. Examples of states include None (no HDCP hand shake or on], HDCP Off (HDCP hand shake but the output in not encrypted], HDCP 1.x (protected content in the display], HDCP 2.x (protected content in the display].
		/// </summary>
		public string HdcpReceiverCapability { get; set; }

		/// <summary>
		/// Current HDCP capabilty of the downstream display.
		/// </summary>
		public string HdcpState { get; set; }

		/// <summary>
		/// Is there a CEC error on the port.
		/// </summary>
		public bool? IsCecErrorDetected { get; set; }

		/// <summary>
		/// Control the status of 3D.
		/// </summary>
		public int? Status3D { get; set; }

		/// <summary>
		/// Report CEC message being received on this port.
		/// </summary>
		public string ReceiveCecMessage { get; set; }

		/// <summary>
		/// CEC control .
		/// </summary>
		public string TransmitCecMessage { get; set; }

		/// <summary>
		/// Reports HDCP state of the stream provided by the current source.
		/// </summary>
		public string SourceHdcpState { get; set; }

		/// <summary>
		/// Report back the current aspect ratio capability, or specify a desired aspect ratio. Cinema mode (21x9], HD (full HD], HDTV (16x9], 4x3 (SDTV], Zoom (16x9 zoom], Stretch (Never use this], Letter. Hot plug pulse should generate on valid aspect ratio command.
		/// </summary>
		public string AspectRatio { get; set; }

		/// <summary>
		/// Enable (true] or disable (false] the user video muting.
		/// </summary>
		public bool? IsBlankingDisabled { get; set; }

		/// <summary>
		/// Enable/disable the output while the CEC is in error state, true when it is disabled.
		/// </summary>
		public bool? IsCecInError { get; set; }

		/// <summary>
		/// The lowest enabled HDCP level supported by the HDMI receiver and HDMI transmitter
		/// </summary>
		public bool? DisabledByHdcp { get; set; }

		/// <summary>
		/// Disables HDCP on the port if no source has been connected
		/// </summary>
		public bool? IsHdcpForceDisabled { get; set; }

		/// <summary>
		/// Report back the HDCP level that is supported by the HDMI output when a source is connected. Options are Enforce, Disabled, Auto
		/// </summary>
		public string HdcpTransmitterMode { get; set; }

		/// <summary>
		/// Disable the video output port.
		/// </summary>
		public bool? IsOutputDisabled { get; set; }

		/// <summary>
		/// The user supplied name for this port.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// If video is not detected on the port for the time period indicated by the video output timeout (15 seconds by default], the port will blank if this property is set to false.
		/// </summary>
		public bool? VideoOutputTimeoutDisabled { get; set; }

		/// <summary>
		/// Is an unsupported video signal detected.
		/// </summary>
		public bool? UnsupportedVideoDetected { get; set; }
	}

	/// <summary>
	/// Defines streaming properties.
	/// </summary>
	public class Stream {

		/// <summary>
		/// Gets or sets the MuultiCastTtl.
		/// </summary>
		public int? MuultiCastTtl { get; set; }

		/// <summary>
		/// Gets or sets the EncryptionMode.
		/// </summary>
		public string EncryptionMode { get; set; }

		/// <summary>
		/// Gets or sets the RtspUri.
		/// </summary>
		public int? RtspUri { get; set; }

		/// <summary>
		/// Gets or sets the RtspSessionName.
		/// </summary>
        public int? RtspSessionName { get; set; }

		/// <summary>
		/// Gets or sets the Bitrate.
		/// </summary>
		public int? Bitrate { get; set; }

		/// <summary>
		/// Gets or sets Flag indicating if the codec is ready.
		/// </summary>
		public bool? CodecReady { get; set; }

		/// <summary>
		/// Gets or sets the Status.
		/// </summary>
		public string Status { get; set; }

		/// <summary>
		/// Gets or sets the ElapsedSeconds.
		/// </summary>
		public int? ElapsedSeconds { get; set; }

		/// <summary>
		/// Gets or sets the FrameRate.
		/// </summary>
		public int? FrameRate { get; set; }

		/// <summary>
		/// Gets or sets the Resolution.
		/// </summary>
		public int? Resolution { get; set; }

		/// <summary>
		/// Gets or sets the InitiatorAdddress.
		/// </summary>
		public string InitiatorAdddress { get; set; }

		/// <summary>
		/// Gets or sets the MulticastAddress.
		/// </summary>
		public string MulticastAddress { get; set; }

		/// <summary>
		/// Gets or sets the Password.
		/// </summary>
		[Encrypt]
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the IsPasswordProtectionEnabled.
		/// </summary>
		public bool? IsPasswordProtectionEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether paused.
		/// </summary>
		public bool? IsPaused { get; set; }

		/// <summary>
		/// Gets or sets Flag indicating if the codec is currently processing output.
		/// </summary>
		public bool? Processing { get; set; }

		/// <summary>
		/// Gets or sets the SessionInitiation.
		/// </summary>
		public string SessionInitiation { get; set; }

		/// <summary>
		/// Gets or sets Flag indicating if the stream has been started.
		/// </summary>
		public bool? Start { get; set; }

		/// <summary>
		/// Gets or sets Flag indicating if the stream has been stopped.
		/// </summary>
		public bool? Stop { get; set; }

		/// <summary>
		/// Gets or sets the StreamLocation.
		/// </summary>
		public string StreamLocation { get; set; }

		/// <summary>
		/// Gets or sets the StreamProfilee.
		/// </summary>
		public string StreamProfilee { get; set; }

        /// <summary>
        /// Gets or sets the buffer.
        /// </summary>
        public int? Buffer { get; set; }

        /// <summary>
        /// Gets or sets the TransportMode.
        /// </summary>
        public string TransportMode { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the TsPort.
        /// </summary>
        public uint? TsPort { get; set; }

        /// <summary>
        /// Gets or sets the RtpVideoPort.
        /// </summary>
        public uint? RtpVideoPort { get; set; }

        /// <summary>
        /// Gets or sets the RtpAudioPort.
        /// </summary>
        public uint? RtpAudioPort { get; set; }
    }

	/// <summary>
	/// Defines analog properties.
	/// </summary>
	public class Analog {

		/// <summary>
		/// Gets or sets Brightness.
		/// </summary>
		public int? Brightness { get; set; }

		/// <summary>
		/// Gets or sets Contrast.
		/// </summary>
		public int? Contrast { get; set; }

		/// <summary>
		/// Gets or sets Saturation.
		/// </summary>
		public int? Saturation { get; set; }

		/// <summary>
		/// Gets or sets Hue.
		/// </summary>
		public int? Hue { get; set; }

		/// <summary>
		/// Gets or sets DisableeFreeRunMode.
		/// </summary>
		public int? DisableeFreeRunMode { get; set; }

		/// <summary>
		/// Gets or sets Vga.
		/// </summary>
		public Vga Vga { get; set; }

		/// <summary>
		/// Gets or sets Bnc.
		/// </summary>
		public Bnc Bnc { get; set; }
	}

	/// <summary>
	/// Defines vga properties.
	/// </summary>
	public class Vga {

		/// <summary>
		/// Gets or sets Red.
		/// </summary>
		public int? Red { get; set; }

		/// <summary>
		/// Gets or sets Green.
		/// </summary>
		public int? Green { get; set; }

		/// <summary>
		/// Gets or sets Blue.
		/// </summary>
		public int? Blue { get; set; }

		/// <summary>
		/// Gets or sets IsAutocalibrateRunning.
		/// </summary>
		public bool? IsAutocalibrateRunning { get; set; }

		/// <summary>
		/// Gets or sets TypeControl.
		/// </summary>
		public int? TypeControl { get; set; }
	}
	/// <summary>
	/// Gets or sets Bnc Video.
	/// </summary>
	public class Bnc {

		/// <summary>
		/// Gets or sets VideoTypee.
		/// </summary>
		public int? VideoTypee { get; set; }
	}

	/// <summary>
	/// Defines audio properties.
	/// </summary>
	public class Audio {

		/// <summary>
		/// Gets or sets AudioTypeSelect.
		/// </summary>
		public int? AudioTypeSelect { get; set; }

		/// <summary>
		/// Gets or sets Gain.
		/// </summary>
		public int? Gain { get; set; }

		/// <summary>
		/// Gets or sets Delay.
		/// </summary>
		public int? Delay { get; set; }

		/// <summary>
		/// Gets or sets Mute.
		/// </summary>
		public bool? Mute { get; set; }

		/// <summary>
		/// Gets or sets AnalogAudioGain.
		/// </summary>
		public int? AnalogAudioGain { get; set; }

		/// <summary>
		/// Gets or sets SpidifAudioGain.
		/// </summary>
		public int? SpidifAudioGain { get; set; }

		/// <summary>
		/// Gets or sets Bass.
		/// </summary>
		public int? Bass { get; set; }

		/// <summary>
		/// Gets or sets Treble.
		/// </summary>
		public int? Treble { get; set; }

		/// <summary>
		/// Gets or sets Volume.
		/// </summary>
		public int? Volume { get; set; }

		/// <summary>
		/// Gets or sets Digital.
		/// </summary>
		public Digital Digital { get; set; }
	}

	/// <summary>
	/// Defines properties.
	/// </summary>
	public class Digital {

		/// <summary>
		/// Gets or sets IsAudioSourceDetected.
		/// </summary>
		public bool? IsAudioSourceDetected { get; set; }

		/// <summary>
		/// Gets or sets Channels.
		/// </summary>
		public int? Channels { get; set; }

		/// <summary>
		/// Gets or sets Format.
		/// </summary>
		public string Format { get; set; }
	}

	/// <summary>
	/// Indicates the containing EDID for the monitor attached to this endpoints output port.
	/// </summary>
	public class DownstreamEdid {

		/// <summary>
		/// Indicates the manufacturer name.
		/// </summary>
		public string ManufacturerString { get; set; }

		/// <summary>
		/// Indicates the device serial number.
		/// </summary>
		public string SerialNumberString { get; set; }

		/// <summary>
		/// Indicates the name of the device attached.
		/// </summary>
		public string NameString { get; set; }

		/// <summary>
		/// Indicates the timing string.
		/// </summary>
		public string PrefTimingString { get; set; }
	}

	/// <summary>
	/// Defines properties.
	/// </summary>
	public class MicrphoneItem {

		/// <summary>
		/// Gets or sets Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets Type.
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// Gets or sets Microphone.
		/// </summary>
		public Microphone Microphone { get; set; }
	}

	/// <summary>
	/// Defines properties.
	/// </summary>
	public class Microphone {

		/// <summary>
		/// Gets or sets Gain.
		/// </summary>
		public int? Gain { get; set; }

		/// <summary>
		/// Gets or sets Delay.
		/// </summary>
		public int? Delay { get; set; }

		/// <summary>
		/// Gets or sets IsMuted.
		/// </summary>
		public bool? IsMuted { get; set; }

		/// <summary>
		/// Gets or sets VuLevel.
		/// </summary>
		public int? VuLevel { get; set; }

		/// <summary>
		/// Gets or sets Gate.
		/// </summary>
		public MicSettings Gate { get; set; }

		/// <summary>
		/// Gets or sets Compressor.
		/// </summary>
		public MicSettings Compressor { get; set; }

		/// <summary>
		/// Gets or sets Limiter.
		/// </summary>
		public MicSettings Limiter { get; set; }

		/// <summary>
		/// Gets or sets EQ.
		/// </summary>
		public EQ EQ { get; set; }

		/// <summary>
		/// Gets or sets PhantomPower.
		/// </summary>
		public PhantomPower PhantomPower { get; set; }
	}

	/// <summary>
	/// Defines mic setting properties.
	/// </summary>
	public class MicSettings {

		/// <summary>
		/// Gets or sets IsEnabled.
		/// </summary>
		public bool? IsEnabled { get; set; }

		/// <summary>
		/// Gets or sets IsGating.
		/// </summary>
		public bool? IsGating { get; set; }

		/// <summary>
		/// Gets or sets IsNominal.
		/// </summary>
		public bool? IsNominal { get; set; }

		/// <summary>
		/// Gets or sets IsClipping.
		/// </summary>
		public bool? IsClipping { get; set; }

		/// <summary>
		/// Gets or sets IsThresholdReached.
		/// </summary>
		public bool? IsThresholdReached { get; set; }

		/// <summary>
		/// Gets or sets IsSoftKneeEnabled.
		/// </summary>
		public bool? IsSoftKneeEnabled { get; set; }

		/// <summary>
		/// Gets or sets Threshold.
		/// </summary>
		public int? Threshold { get; set; }

		/// <summary>
		/// Gets or sets Ratio.
		/// </summary>
		public int? Ratio { get; set; }

		/// <summary>
		/// Gets or sets Level.
		/// </summary>
		public int? Level { get; set; }

		/// <summary>
		/// Gets or sets Depth.
		/// </summary>
		public int? Depth { get; set; }

		/// <summary>
		/// Gets or sets Attack.
		/// </summary>
		public int? Attack { get; set; }

		/// <summary>
		/// Gets or sets Release.
		/// </summary>
		public int? Release { get; set; }
	}

	/// <summary>
	/// Equalizer settings.
	/// </summary>
	public class EQ {

		/// <summary>
		/// Gets or sets IsHighPassFilterEnabled.
		/// </summary>
		public bool? IsHighPassFilterEnabled { get; set; }

		/// <summary>
		/// Gets or sets HighBandFrequency.
		/// </summary>
		public int? HighBandFrequency { get; set; }

		/// <summary>
		/// Gets or sets HighMidBandFrequency.
		/// </summary>
		public int? HighMidBandFrequency { get; set; }

		/// <summary>
		/// Gets or sets HighBandGain.
		/// </summary>
		public int? HighBandGain { get; set; }

		/// <summary>
		/// Gets or sets HighMidBandGain.
		/// </summary>
		public int? HighMidBandGain { get; set; }

		/// <summary>
		/// Gets or sets LowMidBandFrequency.
		/// </summary>
		public int? LowMidBandFrequency { get; set; }

		/// <summary>
		/// Gets or sets LowBandFrequency.
		/// </summary>
		public int? LowBandFrequency { get; set; }

		/// <summary>
		/// Gets or sets LowMidBandGain.
		/// </summary>
		public int? LowMidBandGain { get; set; }

		/// <summary>
		/// Gets or sets LowBandGain.
		/// </summary>
		public int? LowBandGain { get; set; }
	}

	/// <summary>
	/// Defines phantom power properties.
	/// </summary>
	public class PhantomPower {

		/// <summary>
		/// Gets or sets IsEnabled.
		/// </summary>
		public bool? IsEnabled { get; set; }
	}

	/// <summary>
	/// Defines CEC control properties.
	/// </summary>
	public class CecControl : InputControl {
		/// <summary>
		/// Gets or sets InputControl.
		/// </summary>
		public InputControl InputControl { get; set; }

		/// <summary>
		/// Gets or sets Type.
		/// </summary>
		public string Type { get; set; }
	}

	/// <summary>
	/// Defines input audio and video control.
	/// </summary>
	public class InputControl {

		/// <summary>
		/// Gets or sets TransmitCecMessage.
		/// </summary>
		public string TransmitCecMessage { get; set; }

		/// <summary>
		/// Gets or sets Format.
		/// </summary>
		public string Format { get; set; }

		/// <summary>
		/// Gets or sets Delimiter.
		/// </summary>
		public string Delimiter { get; set; }
	}
}
