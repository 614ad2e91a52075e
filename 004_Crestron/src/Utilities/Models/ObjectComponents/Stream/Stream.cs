/*
 * Describes media streams for device receive and transmit documents, which both hold arrays of the
 * same Stream type. Each Stream mixes settings, flags named Start, Stop and Pause, resolution and
 * audio details, and packet counters. It also links to a StreamTrustedCertifyingAuthorities that
 * groups CertificateAuthority entries. Almost every member is nullable, so an unset value stays
 * null; Volume is the one exception.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Utilities.Models.ObjectComponents.Stream
{
    /// <summary>
    /// Trusted is a bool?, so a null value is distinct from an explicit false.
    /// </summary>
    public class CertificateAuthority
    {
        public bool? Trusted { get; set; }
        public string Name { get; set; }
        public string Uid { get; set; }
    }


    public class Stream
    {

        public string HdcpTransmitterMode { get; set; }
        public int? Bitrate { get; set; }
        public bool? CodecReady { get; set; }
        public string Status { get; set; }
        public int? ElapsedSeconds { get; set; }
        public string InitiatorAddress { get; set; }
        public string MulticastAddress { get; set; }
        public string Password { get; set; }
        public bool? IsPasswordProtectionEnabled { get; set; }
        /// <summary>
        /// Pause, Start and Stop are separate bool? members, and nothing in this type stops more
        /// than one of them from being true.
        /// </summary>
        public bool? Pause { get; set; }
        public bool? Processing { get; set; }
        public string SessionInitiation { get; set; }
        public bool? Start { get; set; }
        public bool? Stop { get; set; }
        public string StreamLocation { get; set; }
        public string StreamProfile { get; set; }
        public int? Buffer { get; set; }
        public string TransportMode { get; set; }
        public string Username { get; set; }
        public int? RtspPort { get; set; }
        public int? TsPort { get; set; }
        public int? RtpVideoPort { get; set; }
        public int? RtpAudioPort { get; set; }
        public bool? IsStatisticsEnabled { get; set; }
        public bool? ResetStatistics { get; set; }
        /// <summary>
        /// The per-kind packet counters are int?, so they top out at 2147483647.
        /// </summary>
        public int? NumVideoPacketsRcvd { get; set; }
        public int? NumVideoPacketsDropped { get; set; }
        public int? NumAudioPacketsRcvd { get; set; }
        public int? NumAudioPacketsDropped { get; set; }
        public int? HorizontalResolution { get; set; }
        public int? VerticalResolution { get; set; }
        public int? FramesPerSecond { get; set; }
        public string AspectRatio { get; set; }
        public int? AudioChannels { get; set; }
        public string AudioFormat { get; set; }
        public bool? IsAutomaticInitiationEnabled { get; set; }
        public string AudioMode { get; set; }
        public StreamTrustedCertifyingAuthorities StreamTrustedCertifyingAuthorities { get; set; }
        public string UUID { get; set; }
        public int? MultiCastTtl { get; set; }
        public int? Dscp { get; set; }
        /// <summary>
        /// These two totals are strings, unlike the int? per-kind counters above, so they cannot be
        /// added or compared as numbers without parsing.
        /// </summary>
        public string NumPacketsDropped { get; set; }
        public string NumPacketsTransmitted { get; set; }
        /// <summary>
        /// Volume is a plain int and the only non-nullable member. A new Stream therefore has
        /// Volume 0, and default serialization writes that 0 even when it was never set.
        /// </summary>
        public int Volume { get; set; }
        public string BitrateMode { get; set; }
        public string StreamEncodingType { get; set; }
        public int? ActiveBitrate { get; set; }


        
    }


    /// <summary>
    /// Beside the Certificates array sit two single authorities named for trusting and for not
    /// trusting. The type does not require either of them to appear in the array.
    /// </summary>
    public class StreamTrustedCertifyingAuthorities
    {
        public CertificateAuthority[] Certificates { get; set; }
        public CertificateAuthority TrustCertifyingAuthority { get; set; }
        public CertificateAuthority DontTrustCertifyingAuthority { get; set; }
    }


    /// <summary>
    /// StreamReceive and StreamTransmit differ only in their type name. Each carries a Stream[]
    /// that stays null until it is assigned.
    /// </summary>
    public class StreamReceive : DevicePropertyDocument
    {
        public Stream[] Streams { get; set; }
    }


    public class StreamTransmit : DevicePropertyDocument
    {
        public Stream[] Streams { get; set; }
    }

}
