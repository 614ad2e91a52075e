/*
 * Carries the answer to an auto-discovery query for event handlers. The packet type is fixed when
 * the object is built. The flag, host name, firmware name and IP ID are set afterwards through
 * their setters. Address is a public field rather than a property.
 */
using System;
using System.Net;

namespace Crestron.Net.Socket
{
    public class AutoDiscoveryQueryResponseEventArgs : EventArgs
    {
        private UdpCipPacketType m_packetType;
        private AutoDiscoveryQueryFlag m_queryFlag;
        private string m_hostName;
        private string m_firmwareName;
        private short m_ipId;
        /// <summary>
        /// Public field, so it is null until a producer assigns the sender's address.
        /// </summary>
        public IPAddress Address;

        public UdpCipPacketType PacketType
        {
            // Read-only; the only way to set it is the constructor.
            get { return m_packetType; }
        }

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

        public short IpId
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
