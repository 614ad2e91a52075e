/*
 * Event argument types. HeartbeatEventArgs carries a read-only heartbeat event type.
 * MasterOperationEventArgs carries a UDP CIP packet type fixed at construction, plus settable IP
 * id, string and byte IP address, and a custom parameter.
 */
using System;


namespace Crestron.Net.Socket
{
	public class HeartbeatEventArgs : EventArgs
	{
		HeartbeatEventType m_type;
		public HeartbeatEventType Type { get { return m_type; } }

		public HeartbeatEventArgs(HeartbeatEventType type) { m_type = type; }
    }

    /// <summary>
    /// Disposing clears only the string IP address; the byte address and CustParam stay set.
    /// </summary>
    public sealed class MasterOperationEventArgs : EventArgs, IDisposable
    {
        UdpCipPacketType m_packetType;
        string m_strIpAddr;
        byte[] m_btIpAddr;
        int m_iIpId;
        object m_custParam;

        public UdpCipPacketType PacketType { get { return m_packetType; } }
        public int IpId { get { return m_iIpId; } set { m_iIpId = value; } }
        public string IpAddr { get { return m_strIpAddr; } set { m_strIpAddr = value; } }
        public byte[] ByteIpAddr { get { return m_btIpAddr; } set { m_btIpAddr = value; } }
        public object CustParam { get { return m_custParam; } set { m_custParam = value; } }

        public MasterOperationEventArgs(UdpCipPacketType type)
        {
            m_packetType = type;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                m_strIpAddr = null;
            }
        }
    }
}
