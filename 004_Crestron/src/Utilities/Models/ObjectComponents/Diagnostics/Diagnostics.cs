/*
 * Network diagnostic shapes. Network maps adapter keys to Adapters, each holding
 * RoundTripStatistics for six targets and Wireless link details, while Ping holds a result and a
 * target as strings. ControlSystem, DefaultRouter, Google, DNS, Program and Outlook share the same
 * shape of optional time, packet loss percent and status, yet they are separate types, so a change
 * to one does not reach the others.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.Diagnostics
{
    public class Outlook
    {
        public ushort? Time { get; set; }
        /// <summary>
        /// A nullable float, so an absent loss reading stays null; no range is enforced.
        /// </summary>
        public float? PacketLossPercent { get; set; }
        public string Status { get; set; }
    }

    public class Adapters
    {
        public RoundTripStatistics RoundTripStatistics { get; set; }
        public Wireless Wireless { get; set; }
    }

    /// <summary>
    /// LQI is a signed short, so negative values fit.
    /// </summary>
    public class LinkQuality
    {
        public short? LQI { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Frequency and Level are not nullable, so an entry missing them deserializes to 0 rather than
    /// null, unlike the other readings here.
    /// </summary>
    public class NeighboringWAPs
    {
        public string Ssid { get; set; }
        public string Bssid { get; set; }
        public ushort Frequency { get; set; }
        public short Level { get; set; }
    }

    public class Program
    {
        public ushort? Time { get; set; }
        public float? PacketLossPercent { get; set; }
        public string Status { get; set; }
    }

    public class Google
    {
        public ushort? Time { get; set; }
        public float? PacketLossPercent { get; set; }
        public string Status { get; set; }
    }

    public class ControlSystem
    {
        public ushort? Time { get; set; }
        public float? PacketLossPercent { get; set; }
        public string Status { get; set; }
    }

    public class DNS
    {
        public ushort? Time { get; set; }
        public float? PacketLossPercent { get; set; }
        public string Status { get; set; }
    }

    public class DefaultRouter
    {
        public ushort? Time { get; set; }
        public float? PacketLossPercent { get; set; }
        public string Status { get; set; }
    }

    public class RoundTripStatistics
    {
        public ControlSystem ControlSystem { get; set; }
        public DefaultRouter DefaultRouter { get; set; }
        public Google Google { get; set; }
        public DNS DNS { get; set; }
        public Program Program { get; set; }
        public Outlook Outlook { get; set; }
    }

    public class PowerLevel
    {
        /// <summary>
        /// Signed and nullable, so negative readings fit and an absent one stays null.
        /// </summary>
        public short? Level { get; set; }
        public string Status { get; set; }
    }

    public class Wireless
    {
        public string Ssid { get; set; }
        public string Channel { get; set; }
        public string AccessPointMacaddress { get; set; }
        public string LinkSpeed { get; set; }
        public PowerLevel PowerLevel { get; set; }
        public LinkQuality LinkQuality { get; set; }
        public List<NeighboringWAPs> NeighboringWAPs { get; set; }
        public WowLanCountLastHour WowLanCountLastHour { get; set; }
    }

    public class WowLanCountLastHour
    {
        /// <summary>
        /// A nullable count limited to 0 through 65535 by its ushort type.
        /// </summary>
        public ushort? Count { get; set; }
        public string Status { get; set; }
    }

    public class Network
    {
        public Dictionary<string, Adapters> Adapters { get; set; }
    }

    public class Ping
    {
        public string PingResult { get; set; }

        public string PingTarget { get; set; }
    }
}
