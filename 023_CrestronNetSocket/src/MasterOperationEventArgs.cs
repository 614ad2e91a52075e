/*
 * Carries a master operation event with the UDP CIP packet type fixed at construction. It also
 * holds a settable IP ID, the address both as a string and as a byte array, and a caller object.
 * Disposal clears only the string address, leaving the byte address and the other values in place.
 */
using System;


namespace Crestron.Net.Socket
{
    /// <summary>
    /// Represents the Master operation event data.
    /// </summary>
    public sealed class MasterOperationEventArgs : EventArgs, IDisposable
    {
        UdpCipPacketType m_packetType;
        string m_strIpAddr;
        byte[] m_btIpAddr;
        int m_iIpId;
        object m_custParam;

        #region Properties

        public UdpCipPacketType PacketType
        {
            get { return m_packetType; }
        }

        public int IpId
        {
            get { return m_iIpId; }
            set { m_iIpId = value; }
        }

        public string IpAddr
        {
            get { return m_strIpAddr; }
            set { m_strIpAddr = value; }
        }

        public byte[] ByteIpAddr
        {
            get { return m_btIpAddr; }
            set { m_btIpAddr = value; }
        }

        public object CustParam
        {
            get { return m_custParam; }
            set { m_custParam = value; }
        }

        #endregion
        /// <summary>
        /// IpId starts at 0 and both address forms start null until a caller sets them.
        /// </summary>
        public MasterOperationEventArgs(UdpCipPacketType type)
        {
            m_packetType = type;
        }


        #region IDisposable Members
        /// <summary>
        /// Disposes all managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Implements the Dispose method with a finalizing flag
        /// </summary>
        private void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                m_strIpAddr = null;
            }
        }
        #endregion
    }
}
