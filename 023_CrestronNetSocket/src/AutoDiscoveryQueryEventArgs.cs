/*
 * Carries the data of an auto discovery query event. The UDP CIP packet type is fixed when the
 * object is built. The query flag, host name, IP address, IP ID and a caller-supplied object can
 * be read and overwritten by any holder afterwards.
 */
using System;


namespace Crestron.Net.Socket
{
    /// <summary>
    /// Represents the auto discovery query event data.
    /// </summary>
    public class AutoDiscoveryQueryEventArgs : EventArgs
    {
        UdpCipPacketType m_packetType;
        AutoDiscoveryQueryFlag m_queryFlag;
        string m_hostName;
        string m_ipAddr;
        short m_ipId;
        object m_custObj;

        #region Properties

        public UdpCipPacketType PacketType
        {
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

        public string IpAddr
        {
            get { return m_ipAddr; }
            set { m_ipAddr = value; }
        }

        public short IpId
        {
            get { return m_ipId; }
            set { m_ipId = value; }
        }

        public object CustParam
        {
            get { return m_custObj; }
            set { m_custObj = value; }
        }
        #endregion

        /// <summary>
        /// Only the packet type is set here. The strings start null, IpId starts at 0 and QueryFlag
        /// starts at the zero value of its enum until someone assigns them.
        /// </summary>
        public AutoDiscoveryQueryEventArgs(UdpCipPacketType type)
        {
            m_packetType = type;
        }

    }
}
