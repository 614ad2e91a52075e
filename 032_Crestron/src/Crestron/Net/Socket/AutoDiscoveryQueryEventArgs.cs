/*
 * Holds the data for one auto-discovery query event. The UDP CIP packet type is fixed when the
 * object is built and can only be read afterwards. The query flag, host name, IP address, IP ID
 * and a caller-supplied object are plain settable properties that handlers fill in or read. The
 * class does not validate any of these values.
 */
namespace Crestron.Net.Socket
{
    using Crestron.Net.Protocol;
    using System;

    public class AutoDiscoveryQueryEventArgs : EventArgs
    {
        private UdpCipPacketType m_packetType;
        private AutoDiscoveryQueryFlag m_queryFlag;
        private string m_hostName;
        private string m_ipAddr;
        private short m_ipId;
        private object m_custObj;

        /// <summary>
        /// Only the packet type is set here, so the other fields keep their defaults: null strings,
        /// a zero IP ID and a null custom object.
        /// </summary>
        public AutoDiscoveryQueryEventArgs(UdpCipPacketType type)
        {
            this.m_packetType = type;
        }

        public UdpCipPacketType PacketType
        {
            get
            {
                return this.m_packetType;
            }
        }

        public AutoDiscoveryQueryFlag QueryFlag
        {
            get
            {
                return this.m_queryFlag;
            }
            set
            {
                this.m_queryFlag = value;
            }
        }

        public string HostName
        {
            get
            {
                return this.m_hostName;
            }
            set
            {
                this.m_hostName = value;
            }
        }

        public string IpAddr
        {
            get
            {
                return this.m_ipAddr;
            }
            set
            {
                this.m_ipAddr = value;
            }
        }

        public short IpId
        {
            get
            {
                return this.m_ipId;
            }
            set
            {
                this.m_ipId = value;
            }
        }

        /// <summary>
        /// Holds whatever object the raiser or handler attaches; it is not checked or copied, so
        /// both sides must agree on its type.
        /// </summary>
        public object CustParam
        {
            get
            {
                return this.m_custObj;
            }
            set
            {
                this.m_custObj = value;
            }
        }
    }
}
