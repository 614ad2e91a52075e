using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Connect packet type of a terminal-server style client: a CIP connect request that carries
    /// the client's IP address and IP ID.
    /// </summary>
    public enum TerminalServerEventType : byte
    {
        CONNECT_TYPE_CONNECTION_REQUEST_IP_ID = TcpCipPacketType.Connect
    }

    /// <summary>
    /// First data byte of a HID packet. Bit 0x02 marks a keyboard report (ParseHidData); a key
    /// release is sent as a press of key 0.
    /// </summary>
    public enum CnsHidKeyEventType : byte
    {
        HID_EVENT_KEY_PRESS = 0x02
    }
}

namespace Crestron.Net.Packet
{
    /// <summary>
    /// Sizes of the CIP packet parts, in bytes.
    /// </summary>
    public static class Packet
    {
        /// <summary>
        /// Type byte and 16-bit length that start every CIP packet.
        /// </summary>
        public const int COMMON_CIP_UNITS = 3;
    }
}
