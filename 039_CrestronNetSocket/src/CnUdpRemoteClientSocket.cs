using System.Net;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// udp client, auto-created by crestron touchpanel
	/// </summary>
	public class CnUdpRemoteClientSocket : CnUdpClientSocket
	{
        #region Members
        private string m_strRemoteClientHostName;
        #endregion

        #region Properties
        public string RemoteClientHostName
        {
            get { return m_strRemoteClientHostName; }
            set { m_strRemoteClientHostName = value; }
        }
        #endregion

        #region Cleanup
        protected override void Dispose(bool bDisposing)
        {
            base.Dispose(bDisposing);
        }
        #endregion

        /// <summary>
        /// this client requests to connect to server, meanwhile need to retrieve connection data
        /// </summary>
        /// <param name="ep"></param>
        internal void OnIpaCreated(IPEndPoint ep)
        {
            // tcp client - we use this endpoint to find server
            m_ipa = ep.Address;
            m_ipEp = ep;
            m_strIpHost = EThernetHelper.ExtractEndPointIPAddress(ep);

            base.OnIpaCreated();
        }

        /// <summary>
        /// Only reports Closed. Unlike the local client, no retry cycle is started here.
        /// </summary>
        internal override void OnSocketBadSend()
        {
            RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed));
        }

        /// <summary>
        /// Nothing is sent when packing yields zero bytes. The reply goes to m_ipEp, which is set
        /// by OnIpaCreated(ep).
        /// </summary>
        public void SendAutoDiscoveryQueryResponse(AutoDiscoveryQueryResponseFlag flag, int id, string strFirmwareVersion)
        {
            int iDataLength = 0;
            byte[] data = CnsPacker.PackAutoDiscoveryQueryResonse(ref iDataLength, flag, id, strFirmwareVersion);
            if (iDataLength == 0)
                return;

            CnsDbg.TraceAlways(System.Diagnostics.TraceEventType.Information, "Send auto discovery query response to server, flag={0}", flag);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iDataLength, m_ipEp));
        }
    }// end of UdpClient
}
