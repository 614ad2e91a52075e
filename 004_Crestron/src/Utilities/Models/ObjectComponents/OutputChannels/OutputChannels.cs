/*
 * Models a device's output audio channels as a stored document: a string-keyed map of Channel
 * entries. Each entry carries naming, bus, volume, tone, delay and signal-state fields, plus
 * nested amplifier, parametric EQ, limiter and AGC sections. Every value-type field is nullable,
 * so an unset field stays null and can be told apart from zero or false. The nested classes are
 * plain containers with no behaviour.
 */
using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.OutputChannels
{

    [DatabaseDocument]
    public class OutputChannels : DevicePropertyDocument
    {

        /// <summary>
        /// The key type is string, so the default Dictionary comparer matches keys as exact,
        /// case-sensitive text, and two channels cannot share a key.
        /// </summary>
        public Dictionary<string, Channel> Channels { get; set; }
    }

    public class Channel
    {
        public string Name { get; set; }

        public string AudioType { get; set; }

        public ushort? BusId { get; set; }

        public bool? IsBussed { get; set; }

        public bool? IsChannelIndependent { get; set; }

        public bool? IsSignalDetected { get; set; }

        public bool? IsSignalClipping { get; set; }

        public bool? IsDuckingEnabled { get; set; }

        public short? DuckedVolume { get; set; }

        public short? Bass { get; set; }

        public short? Treble { get; set; }

        public ushort? VolRampUpTimeInms { get; set; }

        public ushort? VolRampDownTimeInms { get; set; }

        /// <summary>
        /// Volume and the Min, Max and Default limits use ushort (0 to 65535). VolumedB, Bass,
        /// Treble, DuckedVolume, MuteVolume and BusVolumeOffset use short, so they can hold
        /// negative values down to -32768.
        /// </summary>
        public ushort? Volume { get; set; }

        public short? VolumedB { get; set; }

        public short? BusVolumeOffset { get; set; }

        public bool? IsMuted { get; set; }

        public short? MuteVolume { get; set; }

        public ushort? DelayInms { get; set; }

        public ushort? MinVolume { get; set; }

        public ushort? MaxVolume { get; set; }

        public ushort? DefaultVolume { get; set; }

        public AmpOutput AmpOutput { get; set; }

        public bool? IsEqBypassEnabled { get; set; }

        public Peq Peq { get; set; }

        public string LimiterMode { get; set; }

        public Limiter Limiter { get; set; }

        public Agc Agc { get; set; }
    }

    public class Peq
    {
        /// <summary>
        /// ResetAll sits beside the per-band Reset flag in Band, so a reset can be expressed for
        /// the whole PEQ or for a single band.
        /// </summary>
        public bool? ResetAll { get; set; }

        public Dictionary<string, Band> Bands { get; set; }
    }

    public class Band
    {
        public short? Gain { get; set; }

        public bool? IsGainSupported { get; set; }

        public short? GainMax { get; set; }

        public short? Bandwidth { get; set; }

        public bool? IsBandwidthSupported { get; set; }

        public short? Frequency { get; set; }

        public string Type { get; set; }

        public bool? IsEqBypassEnabled { get; set; }

        public bool? Reset { get; set; }
    }

    public class Limiter
    {
        public bool? IsBypassEnabled { get; set; }

        public ushort? Ratio { get; set; }

        public short? Threshold { get; set; }

        public ushort? AttackTime { get; set; }

        public ushort? ReleaseTimeInms { get; set; }

        public bool? IsSoftKneeEnabled { get; set; }

        public ushort? MakeupGain { get; set; }
    }

    public class Agc
    {
        public bool? IsBypassEnabled { get; set; }

        public short? Target { get; set; }

        public ushort? Range { get; set; }

        public ushort? Gain { get; set; }

        public ushort? AttackTime { get; set; }

        public ushort? ReleaseTimeInms { get; set; }
    }

    /// <summary>
    /// Amplifier section of a channel; its Faults object groups five nullable fault-detection
    /// flags.
    /// </summary>
    public class AmpOutput
    {
        public bool? IsOutputEnabled { get; set; }

        public bool? IsAmpOn { get; set; }

        public string AmpMode { get; set; }

        public string Impedance { get; set; }

        public ushort? PowerMax { get; set; }

        public ushort? Power { get; set; }

        public bool? IsSpeakerProtectEnabled { get; set; }

        public Faults Faults { get; set; }
    }

    public class Faults
    {
        public bool? IsClippingDetected { get; set; }

        public bool? IsOverTemperatureConditionDetected { get; set; }

        public bool? IsVoltageFaultDetected { get; set; }

        public bool? IsDcFaultDetected { get; set; }

        public bool? IsOverCurrentConditionDetected { get; set; }
    }
}
