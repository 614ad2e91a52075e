/*
 * A UDP socket for a remote peer whose endpoint is already known, for example from a received
 * datagram. It copies that endpoint instead of resolving a host name. It also sends auto-discovery
 * query responses.
 */
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
	public class CnUdpRemoteClientSocket : CnUdpClientSocket
	{
		private     string m_strRemoteClientHostName;
		public   string RemoteClientHostName
		{
			get { return m_strRemoteClientHostName; }
			set { m_strRemoteClientHostName = value; }
		}

		protected override void Dispose(bool bDisposing)
		{
			base.Dispose(bDisposing);
		}

        /// <summary>
        /// Sets m_ipa, m_ipEp and m_strIpHost from the given endpoint before base.OnIpaCreated,
        /// which needs m_ipa to be set before it creates the UdpClient.
        /// </summary>
        internal void OnIpaCreated(IPEndPoint ep)
        {
			m_ipa = ep.Address;
			m_ipEp = ep;
			m_strIpHost = EThernetHelper.ExtractEndPointIPAddress(ep);
			base.OnIpaCreated();
        }

		/// <summary>
		/// Only raises Closed and schedules no retry, unlike the local client socket.
		/// </summary>
		internal override void OnSocketBadSend(RetrialTimerInterval time)
		{
			RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
		}

		////////////////////////////////////////////////////////////////////////////
		// UDP AutoDiscovery
		////////////////////////////////////////////////////////////////////////////
		public void SendAutoDiscoveryQueryResponse(AutoDiscoveryQueryResponseFlag flag, int id, string strFirmwareVersion)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackAutoDiscoveryQueryResonse(ref iLen, flag, id, strFirmwareVersion);
			// A zero length from the packer means there is nothing to send. In that case the
			// method returns without tracing or sending.
			if (iLen == 0) return;
			DbgTrace.TraceAlways("Send auto discovery query response to server, flag={0}", flag);
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen, m_ipEp));
		}
	}
}
