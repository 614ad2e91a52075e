using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Audio settings for an input port. SpidifGain is the JSON key exactly as spelled, so renaming
    /// the property changes the stored key. Nothing here enforces the gain ranges in the summaries
    /// (-118 to 12 for SPDIF, -60 to 12 for analog). Out-of-range integers are stored as given.
    /// </summary>
    public class AvioV2InputPortAudio
    {
        /// <summary>
        /// The supported values for SPDIF Gain, also known as volume, supported by the Axessnodes, are -118 - 12 The indicated
        /// values can be set individually for all digital input audio ports. The following non-constant values are
        /// represented as:
        ///     +INF = 12
        ///     -INF = -118
        /// The minimum, maximum, and nominal values are shown below. For further details, see Re-Negotiation.
        ///     -- = -118 (Actually represented as -INF, there is no volume)
        ///     +0 = 0
        ///     +1 = 1
        ///     <> = 12 (Actually represented as +INF, volume is at maximum)
        /// Unit Of Measure: dB 
        /// </summary>
        public int? SpidifGain { get; set; }

        /// <summary>
        /// The supported values for Analog Gain, also known as volume, supported by the Axessnodes, are -60 - 12 The
        /// indicated values can be set individually for all analog input audio ports on AMX-based Analog Audio Endpoints.
        /// The following non-constant values are represented as:
        ///     +INF = 12
        ///     -INF = -60
        /// The minimum, maximum, and nominal values are shown below. For further details, see Re-Negotiation.
        ///     -- = -60 (Actually represented as -INF, there is no volume)
        ///     +0 = 0
        ///     +1 = 1
        ///     <> = 12 (Actually represented as +INF, volume is at maximum)
        /// Unit Of Measure: dB
        /// </summary>
        public int? AnalogGain { get; set; }

        /// <summary>
        /// A sub-object under Audio.Input that includes audio-related settings for a digital input audio port on an 
        /// endpoint.
        /// </summary>
        [DeviceReadonly]
        public AvioV2InputPortAudioDigital Digital { get; set; }
    }
}
