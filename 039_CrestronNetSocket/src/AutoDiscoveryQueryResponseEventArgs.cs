/*
 * Holds one auto-discovery query response as event data. The UDP CIP packet type is fixed when the
 * object is built. The query flag, host name, firmware name, IP ID and sender address are filled
 * in afterwards by whoever builds it.
 */
using System;
using System.Net;

namespace Crestron.Net.Socket
{
    public class AutoDiscoveryQueryResponseEventArgs : EventArgs
    {
        UdpCipPacketType m_packetType;
        AutoDiscoveryQueryFlag m_queryFlag;
        string m_hostName;
        string m_firmwareName;
        Int16 m_ipId;

        /// <summary>
        /// This is a public field, not a property, and it stays null until a caller assigns it.
        /// </summary>
        public IPAddress Address;
        
        public UdpCipPacketType PacketType { get { return m_packetType; } }
        public AutoDiscoveryQueryFlag QueryFlag
        {
            get { return m_queryFlag; }
            set { m_queryFlag = value; }
        }
        public string HostName
        {
            get { return m_hostName; }
            set { m_hostName = value; }
        }
        public string FirmwareName
        {
            get { return m_firmwareName; }
            set { m_firmwareName = value; }
        }
        public Int16 IpId
        {
            get { return m_ipId; }
            set { m_ipId = value; }
        }

        public AutoDiscoveryQueryResponseEventArgs(UdpCipPacketType type)
        {
            m_packetType = type;
        }

    }
}
