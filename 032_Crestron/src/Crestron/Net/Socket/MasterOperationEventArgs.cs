/*
 * Event data for a master operation. The UDP CIP packet type is fixed at construction; the IP id,
 * the address as text and as bytes, and a custom parameter are set afterward.
 */
using System;
using System.Runtime.CompilerServices;

namespace Crestron.Net.Socket
{
	public sealed class MasterOperationEventArgs : System.EventArgs, System.IDisposable
	{
		private UdpCipPacketType m_packetType;

		private string m_strIpAddr;

		private byte[] m_btIpAddr;

		private int m_iIpId;

		private object m_custParam;

		public UdpCipPacketType PacketType
		{
			get
			{
				return this.m_packetType;
			}
		}

		public int IpId
		{
			get
			{
				return this.m_iIpId;
			}
			set
			{
				this.m_iIpId = value;
			}
		}

		public string IpAddr
		{
			get
			{
				return this.m_strIpAddr;
			}
			set
			{
				this.m_strIpAddr = value;
			}
		}

		public byte[] ByteIpAddr
		{
			get
			{
				return this.m_btIpAddr;
			}
			set
			{
				this.m_btIpAddr = value;
			}
		}

		public object CustParam
		{
			get
			{
				return this.m_custParam;
			}
			set
			{
				this.m_custParam = value;
			}
		}

		public MasterOperationEventArgs(UdpCipPacketType type)
		{
			this.m_packetType = type;
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposing clears only the text address; the byte address and the custom parameter keep
		/// their values.
		/// </summary>
		private void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				this.m_strIpAddr = null;
			}
		}
	}
}
