/*
 * Carries the fields of one UDP auto-discovery exchange to event handlers. The packet type is
 * fixed when the object is built, while the query flag, host name, IP address, IP ID and a
 * caller-supplied object can be filled in or changed afterwards.
 */
using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// AutoDiscoveryQueryEventArgs class
    /// </summary>
    public class AutoDiscoveryQueryEventArgs : EventArgs
    {
        #region Variables

        /// <summary>
        /// Set only by the constructor and has no setter, so it keeps the type the args were
        /// created with.
        /// </summary>
        private UdpCipPacketType m_packetType;
        public UdpCipPacketType PacketType
        {
            get { return m_packetType; }
        }

        private AutoDiscoveryQueryFlag m_queryFlag;
        public AutoDiscoveryQueryFlag QueryFlag
        {
            get { return m_queryFlag; }
            set { m_queryFlag = value; }
        }

        private String m_hostName;
        public String HostName
        {
            get { return m_hostName; }
            set { m_hostName = value; }
        }

        private String m_ipAddr;
        public String IpAddr
        {
            get { return m_ipAddr; }
            set { m_ipAddr = value; }
        }

        private short m_ipId;
        public short IpId
        {
            get { return m_ipId; }
            set { m_ipId = value; }
        }

        /// <summary>
        /// Stored and returned as given; nothing in this class reads it.
        /// </summary>
        private object m_custObj;
        public object CustParam
        {
            get { return m_custObj; }
            set { m_custObj = value; }
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type"></param>
        public AutoDiscoveryQueryEventArgs(UdpCipPacketType type)
        {
            m_packetType = type;
        }
        #endregion
    }
}
