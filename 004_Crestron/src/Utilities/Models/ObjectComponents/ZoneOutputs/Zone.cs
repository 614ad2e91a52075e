/*
 * Device property shapes spread over several namespaces. They cover audio zone outputs with nested
 * volume, speaker, equalizer and casting settings, power warm-up and cool-down timing, network
 * adapters, and AirMedia Wi-Fi. They also cover video conference settings, an XiODirector host
 * record, Bluetooth audio, and USB pairing layers. Every property is a nullable value or a
 * reference type, so each one can be left null. Some properties carry marker attributes:
 * DeviceReadonly, Encrypt, Password and CaseSensitive.
 */
using System;
using System.Collections.Generic;
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.VideoConference;
using Crestron.CynolorMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Crestron.Utilities.Models.ObjectComponents;

#region Namespace Content: Crestron.Utilities.Models.ObjectComponents.ZoneOutputs
namespace Crestron.Utilities.Models.ObjectComponents.ZoneOutputs
{
    /// <summary>
    /// Database document that holds a device's zones in a dictionary keyed by string.
    /// </summary>
    [DatabaseDocument]
    public class ZoneOutputs : DevicePropertyDocument
    {
        public Dictionary<string, Zone> Zones { get; set; }
    }

    /// <summary>
    /// One audio output zone. It holds identity, bus membership, zone-configuration choice and
    /// support level, signal flags, casting providers, audio settings and announcement settings,
    /// and each nested group can be null on its own.
    /// </summary>
    public class Zone
    {
        public string Name { get; set; }
        public string LogicalZoneId { get; set; }
        public ushort? BusId { get; set; }
        public bool? IsBussed { get; set; }
        public string ZoneConfiguration { get; set; }
        /// <summary>
        /// Configuration names are plain strings, so no enum or check here limits ZoneConfiguration
        /// to an entry of this list.
        /// </summary>
        public List<string> SupportedZoneConfigurations { get; set; }
        public ushort? ZoneConfigurationSupportLevel { get; set; }
        public bool? IsZoneIndependent { get; set; }
        public string NaxRxStream { get; set; }
        public bool? IsSignalDetected { get; set; }
        public bool? IsSignalClipping { get; set; }
        public ZoneBasedProviders ZoneBasedProviders { get; set; }
        public ZoneAudio ZoneAudio { get; set; }
        public Announcing Announcing { get; set; }
    }

    /// <summary>
    /// Announcement settings: ramp time, ducking level, volume, and a separate intercom volume.
    /// </summary>
    public class Announcing
    {
        /// <summary>
        /// The "Inms" suffix marks milliseconds. As a ushort it holds 0 to 65535, which is up to
        /// about 65.5 seconds.
        /// </summary>
        public ushort? RampTimeInms { get; set; }
        /// <summary>
        /// DuckingLevel is a signed short while both volumes are unsigned, so only it can hold a
        /// negative value.
        /// </summary>
        public short? DuckingLevel { get; set; }
        public ushort? Volume { get; set; }
        public Intercom Intercom { get; set; }
    }

    public class Intercom
    {
        public ushort? Volume { get; set; }
    }

    /// <summary>
    /// Per-zone audio settings and support flags. Balance, Bass, Treble, DuckedVolume, VolumedB,
    /// BusVolumeOffset and MuteVolume are signed and can be negative. Volume and the minimum,
    /// maximum, default, casting, line-out and test-tone volumes are unsigned.
    /// </summary>
    public class ZoneAudio
    {
        public bool? IsStereoEnabled { get; set; }
        public bool? IsStereoSelectionSupported { get; set; }
        public bool? IsDndEnabled { get; set; }
        public bool? IsLoudnessEnabled { get; set; }
        public bool? IsDuckingEnabled { get; set; }
        public short? DuckedVolume { get; set; }
        public bool? IsCssEnabled { get; set; }
        public string ToneProfile { get; set; }
        public short? Balance { get; set; }
        public bool? IsBalanceSupported { get; set; }
        public short? Bass { get; set; }
        public short? Treble { get; set; }
        /// <summary>
        /// The ramp times are signed shorts, unlike the unsigned DelayInms, so each can reach at
        /// most 32767 ms, about 32.8 seconds.
        /// </summary>
        public short? VolRampUpTimeInms { get; set; }
        public short? VolRampDownTimeInms { get; set; }
        public string NightMode { get; set; }
        public ushort? Volume { get; set; }
        /// <summary>
        /// VolumedB and Volume are stored as separate fields, and nothing in this class keeps them
        /// in step.
        /// </summary>
        public short? VolumedB { get; set; }
        public short? BusVolumeOffset { get; set; }
        public bool? IsMuted { get; set; }
        public short? MuteVolume { get; set; }
        public ushort? DelayInms { get; set; }
        /// <summary>
        /// MinVolume, MaxVolume and DefaultVolume are independent values, and no check here keeps
        /// DefaultVolume between the other two.
        /// </summary>
        public ushort? MinVolume { get; set; }
        public ushort? MaxVolume { get; set; }
        public ushort? MaxCastingVolume { get; set; }
        public ushort? DefaultVolume { get; set; }
        public bool? IsLineOutEqBypassEnabled { get; set; }
        public bool? IsEqBypassEnabled { get; set; }
        public bool? IsTestToneActive { get; set; }
        public ushort? TestToneVolume { get; set; }
        public bool? IsLineOutSupported { get; set; }
        public ushort? LineOutVolume { get; set; }
        public Speaker Speaker { get; set; }
        /// <summary>
        /// An unsigned 16-bit value, so the crossover is limited to 0 to 65535 Hz.
        /// </summary>
        public ushort? CrossOverFrequencyInHz { get; set; }
        public ushort? SubTrimLevel { get; set; }
        public bool? IsSubTrimLevelSupported { get; set; }
        public Peq Peq { get; set; }
    }

    /// <summary>
    /// Amplifier and speaker output state, with fault flags grouped in Faults. AmpMode, Impedance
    /// and SpeakerProfile are strings, while Power and PowerMax are separate unsigned values.
    /// </summary>
    public class Speaker
    {
        public bool? IsAmplificationSupported { get; set; }
        public bool? IsOutputEnabled { get; set; }
        public bool? IsAmpOn { get; set; }
        public string AmpMode { get; set; }
        public string Impedance { get; set; }
        public ushort? PowerMax { get; set; }
        public ushort? Power { get; set; }
        public bool? IsSpeakerProtectEnabled { get; set; }
        public string SpeakerProfile { get; set; }
        public Faults Faults { get; set; }
    }

    /// <summary>
    /// Five independent fault flags. Each is nullable, so a null flag is not the same as false.
    /// </summary>
    public class Faults
    {
        public bool? IsClippingDetected { get; set; }
        public bool? IsOverTemperatureConditionDetected { get; set; }
        public bool? IsVoltageFaultDetected { get; set; }
        public bool? IsDcFaultDetected { get; set; }
        public bool? IsOverCurrentConditionDetected { get; set; }
    }

    /// <summary>
    /// A string-keyed set of bands, plus a ResetAll flag alongside each Band's own Reset flag.
    /// </summary>
    public class Peq
    {
        public bool? ResetAll { get; set; }
        public Dictionary<string, Band> Bands { get; set; }
    }

    /// <summary>
    /// One band: signed Gain and GainMax, signed Bandwidth, unsigned Frequency (0 to 65535), a Type
    /// string, and flags for gain and bandwidth support and EQ bypass.
    /// </summary>
    public class Band
    {
        public short? Gain { get; set; }
        public bool? IsGainSupported { get; set; }
        public short? GainMax { get; set; }
        public short? Bandwidth { get; set; }
        public bool? IsBandwidthSupported { get; set; }
        public ushort? Frequency { get; set; }
        public string Type { get; set; }
        public bool? IsEqBypassEnabled { get; set; }
        public bool? Reset { get; set; }
    }

    /// <summary>
    /// Casting state for the zone, plus a string-keyed map of services whose entries can each hold
    /// AirPlay and SpotifyConnect settings.
    /// </summary>
    public class ZoneBasedProviders
    {
        public string CastingName { get; set; }
        public string ReservedPlayer { get; set; }
        public bool? IsCastingActive { get; set; }
        public Dictionary<string, Service> Services { get; set; }
    }

    /// <summary>
    /// Both members can be set on one entry, or either can be null.
    /// </summary>
    public class Service
    {
        public AirPlay AirPlay { get; set; }
        public SpotifyConnect SpotifyConnect { get; set; }
    }

    /// <summary>
    /// AirPlay and SpotifyConnect have the same four fields but are separate types, so a change to
    /// one does not carry over to the other.
    /// </summary>
    public class AirPlay
    {
        public bool? IsEnabled { get; set; }
        public bool? IsAccessCodeEnabled { get; set; }
        public string AccessCode { get; set; }
        public string ProviderKey { get; set; }
    }

    public class SpotifyConnect
    {
        public bool? IsEnabled { get; set; }
        public bool? IsAccessCodeEnabled { get; set; }
        public string AccessCode { get; set; }
        public string ProviderKey { get; set; }
    }
}
#endregion


#region Namespace Content: Crestron.Utilities.Models.ObjectComponents.PowerWarmUpCoolDown
namespace Crestron.Utilities.Models.ObjectComponents.PowerWarmUpCoolDown
{
    /// <summary>
    /// Cool-down timing. TimeInSeconds is the only property here without the DeviceReadonly marker,
    /// and TimeInSecondsMinimum is a separate value next to it.
    /// </summary>
    public class CoolDown
    {
        [DeviceReadonly]
        public bool? IsStatusSupported { get; set; }
        [DeviceReadonly]
        public bool? IsTimeAdjustable { get; set; }
        [DeviceReadonly]
        public bool? IsCoolingDown { get; set; }
        public int? TimeInSeconds { get; set; }
        [DeviceReadonly]
        public int? TimeInSecondsMinimum { get; set; }
    }

    /// <summary>
    /// Same shape as CoolDown with IsWarmingUp in place of IsCoolingDown, and again TimeInSeconds
    /// is the only unmarked property.
    /// </summary>
    public class WarmUp
    {

        [DeviceReadonly]
        public bool? IsStatusSupported { get; set; }
        [DeviceReadonly]
        public bool? IsTimeAdjustable { get; set; }
        [DeviceReadonly]
        public bool? IsWarmingUp { get; set; }
        public int? TimeInSeconds { get; set; }
        [DeviceReadonly]
        public int? TimeInSecondsMinimum { get; set; }
    }
}
#endregion


#region Namespace Content: Crestron.Utilities.Models.ObjectComponents.NetworkAdapters.Adapter
namespace Crestron.Utilities.Models.ObjectComponents.NetworkAdapters.Adapter
{
    /// <summary>
    /// One network adapter: name, MAC address, address schema, activity and link status, all marked
    /// DeviceReadonly, plus domain, read-only, enable, negotiation and IPv4 settings.
    /// </summary>
    public class Adapter
    {
        /// <summary>
        /// Backing field for MacAddress. Non-empty values are kept already lowercased.
        /// </summary>
        private string _MACAddress = null;
        public string DomainName { get; set; }
        public bool? IsAdapterReadOnly { get; set; }
        [DeviceReadonly]
        public string Name { get; set; }
        [DeviceReadonly]
        public string MacAddress { get { return (!string.IsNullOrEmpty(_MACAddress)) ? _MACAddress.ToLower() : _MACAddress; } set { _MACAddress = (!string.IsNullOrEmpty(value)) ? value.ToLower() : value; } }
        [DeviceReadonly]
        public string AddressSchema { get; set; }
        public bool? IsAdapterEnabled { get; set; }
        public string AutoNegotiation { get; set; }
        [DeviceReadonly]
        public bool? IsActive { get; set; }
        [DeviceReadonly]
        public bool? LinkStatus { get; set; }
        public IPAddr IPv4 { get; set; }
    }

    /// <summary>
    /// IPv4 settings. Addresses and DefaultGateway are marked DeviceReadonly, while
    /// StaticAddresses, StaticDefaultGateway and IsDhcpEnabled are not.
    /// </summary>
    public class IPAddr
    {
        [DeviceReadonly]
        public List<Addresses> Addresses { get; set; }
        public List<Addresses> StaticAddresses { get; set; }
        public string StaticDefaultGateway { get; set; }
        [DeviceReadonly]
        public string DefaultGateway { get; set; }
        public bool? IsDhcpEnabled { get; set; }
    }
}
#endregion


#region Namespace Content: Crestron.Utilities.Models.ObjectComponents.WiFi.AirMedia
namespace Crestron.Utilities.Models.ObjectComponents.WiFi.AirMedia
{
    /// <summary>
    /// AirMedia Wi-Fi state: the WAP mode flag, access-point settings, and Wi-Fi Direct connect and
    /// disconnect data.
    /// </summary>
    public class AirMedia
    {
        public bool? IsWapModeEnabled { get; set; }
        public WirelessAccessPointSettings WirelessAccessPointSettings { get; set; }
        public WifiDirect WifiDirect { get; set; }
    }

    /// <summary>
    /// Details sent with a Wi-Fi Direct connection. RtspPort is unsigned 16-bit, so it covers 0 to
    /// 65535, and OnDisconnect carries only the remote MAC.
    /// </summary>
    public class OnConnect
    {
        public string RemoteMac { get; set; }
        public string RemoteIpAddress { get; set; }
        public string RemoteDeviceName { get; set; }
        public ushort? RtspPort { get; set; }
        public string LocalWifiIpAddress { get; set; }
    }

    public class OnDisconnect
    {
        public string RemoteMac { get; set; }
    }

    public class WifiDirect
    {
        public OnConnect OnConnect { get; set; }
        public OnDisconnect OnDisconnect { get; set; }
    }

    /// <summary>
    /// Access-point settings, with channel and signal strength kept separately for the 2.4 GHz and
    /// 5 GHz bands.
    /// </summary>
    public class WirelessAccessPointSettings
    {
        public string Ssid { get; set; }
        /// <summary>
        /// PskKey is the only property among these types that carries the Encrypt and Password
        /// markers.
        /// </summary>
        [Encrypt]
        [Password]
        public string PskKey { get; set; }
        public string WifiFrequencyBand { get; set; }
        public bool? AutoLaunchAirMediaLandingPageIsEnabled { get; set; }
        public string ActiveSsid { get; set; }
        public string DhcpSubnetIp { get; set; }
        public ushort? DhcpSubnetLength { get; set; }
        public string Security { get; set; }
        public ushort? Channel2Dot4GHz { get; set; }
        public ushort? Channel5GHz { get; set; }
        public ushort? SignalStrength2Dot4GHz { get; set; }
        public ushort? SignalStrength5GHz { get; set; }
    }
}
#endregion


#region Namespace Content: Crestron.Utilities.Models.ObjectComponents.VideoConference
namespace Crestron.Utilities.Models.ObjectComponents.VideoConference
{
    public class H323Gatekeeper
    {
        public string Address { get; set; }
        public string Port { get; set; }
        public string Status { get; set; }
    }

    public class SelfView
    {
        public bool? IsEnabled { get; set; }
        public bool? IsFullScreenEnabled { get; set; }
        public string MonitorRole { get; set; }
        public string PipPosition { get; set; }
    }

    /// <summary>
    /// The main video source as an int, a picture layout name, and self-view options.
    /// </summary>
    public class Video
    {
        public int? MainVideoSource { get; set; }
        public string PictureLayout { get; set; }
        public SelfView SelfView { get; set; }
    }

    public class Audio
    {
        public Microphones Microphones { get; set; }
    }

    public class CallDetails
    {
        public bool? IsActive { get; set; }
        public string ConnectedNumber { get; set; }
        public string ConnectedDisplayName { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public bool? IsOnHold { get; set; }
    }

    /// <summary>
    /// Call defaults. DefaultCallRate and AutoAnswerDelayInSeconds are ints, while
    /// DefaultCallProtocol and EncryptionMode are free-form strings.
    /// </summary>
    public class CallSettings
    {
        public bool? IsDoNotDisturbEnabled { get; set; }
        public bool? IsAutoAnswerEnabled { get; set; }
        public int? AutoAnswerDelayInSeconds { get; set; }
        public int? DefaultCallRate { get; set; }
        public string DefaultCallProtocol { get; set; }
        public string EncryptionMode { get; set; }
    }

    /// <summary>
    /// Eight fixed microphone gain slots, one property each rather than a collection, so a ninth
    /// microphone would need a new property.
    /// </summary>
    public class GainSettings
    {
        public int? Microphone1GainDb { get; set; }
        public int? Microphone2GainDb { get; set; }
        public int? Microphone3GainDb { get; set; }
        public int? Microphone4GainDb { get; set; }
        public int? Microphone5GainDb { get; set; }
        public int? Microphone6GainDb { get; set; }
        public int? Microphone7GainDb { get; set; }
        public int? Microphone8GainDb { get; set; }
    }

    /// <summary>
    /// A mute flag for the whole microphone group, plus the per-microphone gains.
    /// </summary>
    public class Microphones
    {
        public bool? IsMicrophoneGroupMuted { get; set; }
        public GainSettings GainSettings { get; set; }
    }

    public class Sip
    {
        public string Uri { get; set; }
        public string Status { get; set; }
    }
}
#endregion


#region Namespace Content: Crestron.Utilities.Models.ObjectComponents
namespace Crestron.Utilities.Models.ObjectComponents
{
    /// <summary>
    /// Device property document with host and domain names. DomainNumber and DomainSlotNumber are
    /// strings, not numbers.
    /// </summary>
    public class XiODirector :DevicePropertyDocument
    {
        public string HostName { get; set; }
        public string DomainName { get; set; }
        public string DomainNumber { get; set; }
        public string DomainSlotNumber { get; set; }
    }

}
#endregion


#region Namespace Content: Crestron.Utilities.Models.ObjectComponents.AudioDevices.AudioDevices
namespace Crestron.Utilities.Models.ObjectComponents.AudioDevices.AudioDevices
{
    public class Bluetooth
    {
        public bool? Enabled { get; set; }
        /// <summary>
        /// FriendlyName is the only property among these types with the CaseSensitive marker.
        /// </summary>
        [CaseSensitive]
        public string FriendlyName { get; set; }
        public bool? EnableButtons { get; set; }
    }
}
#endregion


#region Namespace Content: Crestron.Utilities.Models.ObjectComponents.Usb
namespace Crestron.Utilities.Models.ObjectComponents.Usb
{
    /// <summary>
    /// A local device id plus remote devices keyed by string. Layer2 and Layer3 add no members, so
    /// both have this same shape.
    /// </summary>
    public class Layer
    {
        public string LocalDeviceId { get; set; }
        public Dictionary<string, string> RemoteDevices { get; set; }
    }

    public class Layer2 : Layer
    {

    }

    public class Layer3 : Layer
    {

    }

    /// <summary>
    /// Has the same last two members as UsbPairing. Each paired state is a nullable bool, so a key
    /// can be present with no state.
    /// </summary>
    public class PairedStatus
    {
        public Dictionary<string, bool?> PairedStatuses { get; set; }
        public bool? IsMultipleDeviceSupportEnabled { get; set; }
    }

    /// <summary>
    /// Device property document holding an array of USB ports.
    /// </summary>
    public class Usb : DevicePropertyDocument
    {
        public UsbPort[] UsbPorts { get; set; }
    }

    public class UsbPairing
    {
        public Layer2 Layer2 { get; set; }
        public Layer3 Layer3 { get; set; }
        public Dictionary<string, bool?> PairedStatus { get; set; }
        public bool? IsMultipleDeviceSupportEnabled { get; set; }
    }

}
#endregion
