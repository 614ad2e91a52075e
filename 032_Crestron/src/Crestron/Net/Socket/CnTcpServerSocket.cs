/*
 * Serves one accepted TCP connection. OnConnected stores the client and runs secure validation
 * when a secure mode is set. It then finishes the base setup, records the remote address and a
 * connection id, subscribes to heartbeats and starts reading. A read failure is reported as a
 * Closed socket event, and each inbound heartbeat is answered with a heartbeat response.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Helpers;
using Crestron.Net.Socket.Sockets.Secure;

namespace Crestron.Net.Socket
{
    #region CnTcpServerSocket class
    /// <summary>
    /// Summary description for CnTcpServerSocket.
    /// </summary>
    public class CnTcpServerSocket : CnTcpSocket
    {
        private DateTime m_dtStart;
        private uint m_iConnectionId;
        private bool m_bPasswordVerified;
        private CnSecureServerSocket m_SecureServerSocket;

        /// <summary>
        /// Shared by all server sockets, so connection ids increase across connections. The first
        /// connection gets 0 because the value is copied before the increment.
        /// </summary>
        private static uint ms_iLastConnectionId;

        #region properties

        public DateTime StartTick
        {
            get { return m_dtStart; }
            set { m_dtStart = value; }
        }

        public bool PasswordVerified
        {
            get { return m_bPasswordVerified; }
            set { m_bPasswordVerified = value; }
        }

        public uint ConnectionId { get { return m_iConnectionId; } }

        #endregion

        internal virtual void OnConnected(TcpClient tcpClient)
        {
            m_client = tcpClient;
            // Validation needs SessionSecureMode to be set beforehand, since the setter is what
            // creates m_SecureServerSocket. On failure the client is disposed and Closed is raised
            // before any read starts.
            if (SecureMode.None != SessionSecureMode && !SecureValidation())
            {
                DbgTrace.TraceError("Secure validation failed, closing connection");
                DisposeClient();
                OnSocketBadReceive();
                return;
            }

            m_bClientDisposed = false;

            // Runs after validation, so a secure stream already set by then stops the base class
            // from fetching the plain stream.
            base.OnConnected();

            m_strIpHost = EThernetHelper.ExtractEndPointIPAddress(m_client.Client.RemoteEndPoint);

            Parser.HeartbeatEvent += OnHeartbeat;

            m_dtStart = DateTime.Now;
            m_iConnectionId = ms_iLastConnectionId;
            ms_iLastConnectionId++;
            m_bPasswordVerified = false;

            BeginRead();
        }

        protected override void OnSocketBadReceive()
        {
            try
            {
                // Reports the failure as a Closed event carrying this socket. Exceptions from
                // subscribers are only logged.
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal(string.Format("Failed to raise socket bad receive event, err={0}",
                    e.Message.ToString()));
            }
        }

        internal override void OnHeartbeat()
        {
            SendHeartbeatResponse();
        }

        #region secure stream functions
        protected override void SecureType(SecureMode mode)
        {
            // Mode None leaves m_SecureServerSocket null, so SecureValidation returns true.
            if (mode != SecureMode.None)
                m_SecureServerSocket = new CnSecureServerSocket(this, mode);
        }

        protected override bool SecureValidation()
        {
            if (m_SecureServerSocket != null)
                return m_SecureServerSocket.SecureValidation();

            return true;
        }
        #endregion

        public void SendHeartbeatResponse()
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackCipHeartbeatResponse(0, ref iSendLen);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
       }
    }
    #endregion

}
