using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MiveLor.Helpers.AutoDiscover
{
    /// <summary>
    /// UDP discovery on the CIP port: a query (packet type 0x14) is sent as a broadcast or to one
    /// address, and every reply (0x15) that arrives within ListenTime is raised as OnDeviceDiscovered.
    /// Layout (big-endian): type(1) reserved(1) version(2) length(2), then for the query
    /// request type(2) rest port(2) host name(256); for the reply flag(2) IP id(2) host name(256)
    /// and the description, e.g. "MODEL [v1.2.3 (date), #TSID] @E-00107f000000".
    /// </summary>
    public static class AutoDiscovery
    {
        public const byte QueryType = 0x14;
        public const byte ResponseType = 0x15;
        private const int HeaderLen = 6;
        private const int HostnameLen = 256;

        /// <summary>
        /// UDP port the query is sent to.
        /// </summary>
        public static int Port { get; set; } = 41794;

        /// <summary>
        /// How long replies are collected after a query.
        /// </summary>
        public static TimeSpan ListenTime { get; set; } = TimeSpan.FromSeconds(3);

        public static event EventHandler<DiscoveredDeviceEventArgs> OnDeviceDiscovered;

        public static void Discover()
        {
            Discover(IPAddress.Broadcast);
        }

        public static void Discover(IPAddress Address)
        {
            var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            client.EnableBroadcast = true;
            try
            {
                byte[] query = BuildQuery(Dns.GetHostName());
                client.Send(query, query.Length, new IPEndPoint(Address, Port));
            }
            catch (SocketException)
            {
                client.Close();
                return;
            }
            Task.Run(() => Listen(client));
        }

        private static async Task Listen(UdpClient client)
        {
            DateTime end = DateTime.UtcNow + ListenTime;
            try
            {
                while (true)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        break;

                    var receive = client.ReceiveAsync();
                    if (await Task.WhenAny(receive, Task.Delay(left)) != receive)
                        break;

                    UdpReceiveResult result;
                    try
                    {
                        result = receive.Result;
                    }
                    catch (AggregateException)
                    {
                        // ICMP port unreachable from a unicast query; keep listening.
                        continue;
                    }

                    DiscoveredDevice device;
                    try
                    {
                        device = ParseResponse(result.Buffer, result.RemoteEndPoint);
                    }
                    catch (Exception)
                    {
                        // A reply whose description can't be decoded is skipped.
                        continue;
                    }
                    if (device != null)
                        OnDeviceDiscovered?.Invoke(null, new DiscoveredDeviceEventArgs(device));
                }
            }
            finally
            {
                client.Close();
            }
        }

        public static byte[] BuildQuery(string Hostname)
        {
            byte[] buf = new byte[HeaderLen + 4 + HostnameLen];
            int dataLen = buf.Length - HeaderLen;
            buf[0] = QueryType;
            buf[1] = 0;
            buf[2] = 0;
            buf[3] = 3;
            buf[4] = (byte)(dataLen >> 8);
            buf[5] = (byte)dataLen;
            buf[6] = 0;
            buf[7] = 3; // request type: server
            buf[8] = 0;
            buf[9] = 0; // rest server port
            byte[] name = Encoding.ASCII.GetBytes(Hostname ?? string.Empty);
            Array.Copy(name, 0, buf, 10, Math.Min(name.Length, HostnameLen));
            return buf;
        }

        /// <summary>
        /// Reads a discovery reply; returns null for any other packet.
        /// </summary>
        public static DiscoveredDevice ParseResponse(byte[] Data, IPEndPoint Sender)
        {
            if (Data == null || Data.Length < HeaderLen + 4 + HostnameLen || Data[0] != ResponseType)
                return null;

            string hostname = ReadString(Data, HeaderLen + 4, HostnameLen);
            int textStart = HeaderLen + 4 + HostnameLen;
            string text = ReadString(Data, textStart, Data.Length - textStart);

            string description = text;
            string deviceId = string.Empty;
            int at = text.LastIndexOf('@');
            if (at >= 0)
            {
                description = text.Substring(0, at).Trim();
                deviceId = text.Substring(at + 1).Trim();
            }

            return new DiscoveredDevice(Sender, hostname, description, deviceId);
        }

        private static string ReadString(byte[] Data, int Start, int Length)
        {
            int end = Start;
            while (end < Start + Length && Data[end] != 0)
                end++;
            return Encoding.ASCII.GetString(Data, Start, end - Start).Trim();
        }
    }
}
