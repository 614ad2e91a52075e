using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Detected digital audio for an input port. Gain serves both analog and SPDIF inputs, so its
    /// valid range depends on the port: -60 to 12 for analog and -118 to 12 for SPDIF. Nothing in
    /// this class checks either range.
    /// </summary>
    public class AvioV2InputPortAudioDigital
    {
        /// <summary>
        /// True indicates valid digital audio with a below valid sample rate of 32kHz, 44.1kHz or 48kHz is detected.
        /// False is that valid digital audio is not detected. Due to enhancements, the detection is based on the presence of valid digital audio 
        /// (not what sample rate is valid).
        /// </summary>
        [DeviceReadonly]
        public bool? IsAudioSourceDetected { get; set; }

        /// <summary>
        /// Audio input channels (2 or 8)
        /// </summary>
        [DeviceReadonly]
        public int? Channels { get; set; }

        /// <summary>
        /// The format of the audio.
        /// </summary>
        [DeviceReadonly]
        public string Format { get; set; }

        /// <summary>
        /// Analog, SPDIF Sampling Frequency
        /// </summary>
        public int? SamplingFrequency { get; set; }

        /// <summary>
        /// This value can be used to individually alter gain/volume of analog (see disambiguation note below under
        /// Note1) or SPDIF (Coax/Optical) audio input ports. Newly spec'd on AMX hardware is HDMI input related volume
        /// is exposed as Video.Input.Ports.Device.Audio.VideoVolume.
        /// The supported values supported by the different hardware, are:
        ///     Gain values for Analog: -60 - 12
        ///     Gain values for SPDIF: -118 - 12
        /// The indicated values can be set individually for all digital input audio ports. The following non-constant
        /// values are represented as:
        ///     +INF = 12 Actually represented as +INF, volume is at maximum
        ///     -INF = -118 Actually represented as -INF, there is no volume
        /// </summary>
        public int? Gain { get; set; }
    }
}
