/*
 * Server-side socket for one remote peer found by discovery. CnUdpServer.AddSocket creates it and
 * calls OnIpaCreated with the sender's endpoint; after that, replies are queued to that endpoint
 * from this socket's own UdpClient.
 */
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
	public class CnUdpRemoteClientSocket : CnUdpClientSocket
	{
        private string m_strRemoteClientHostName;
        public string RemoteClientHostName { get { return m_strRemoteClientHostName; } set { m_strRemoteClientHostName = value; } }
		#region Cleanup/Release
		/// <summary>
		/// Cleanup
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			base.Dispose(bDisposing);
		}


		#endregion/Release

        #region Initialize
        /// <summary>
        /// on Ipa created, take the address of the remote endpoint
        /// </summary>
        /// <param name="ep"></param>
        internal void OnIpaCreated(IPEndPoint ep)
        {
            // Address and endpoint come from the received packet rather than from CreateIpa, and
            // they must be set before the base creates the client and send queue.
            m_ipa = ep.Address;
            m_ipEp = ep;
            m_strIpHost = EThernetHelper.ExtractEndPointIPAddress(ep);
            base.OnIpaCreated();
        }
        #endregion 

        #region Socket Close
        internal override void OnSocketBadSend(RetrialTimerInterval time)
        {
            // Unlike the local client, no retry is scheduled; Closed goes to subscribers such as
            // the server's OnSocketEvent, which AddSocket hooks.
            RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
        }
        #endregion Socket Close

        #region server msg
        public void SendAutoDiscoveryQueryResponse(AutoDiscoveryQueryResponseFlag flag, int id, string strFirmwareVersion)
        {
            int iLen = 0;
            byte[] data = CnsPacker.PackAutoDiscoveryQueryResonse(ref iLen, flag, id, strFirmwareVersion);
            if (iLen == 0)
            {
                return;
            }
            DbgTrace.TraceAlways("Send auto discovery query response to server, flag={0}", flag);
            // Goes to the peer's endpoint. Because this socket's UdpClient is unbound, the reply
            // leaves from an ephemeral local port rather than from the listener's port.
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEp));
        }

        #endregion server msg
    }
}
