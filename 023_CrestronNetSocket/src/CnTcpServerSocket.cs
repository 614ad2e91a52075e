/*
 * Represents one accepted client on the server side. OnConnected takes the TcpClient from the
 * server, checks the secure session when one is set, and prepares streams through the base class.
 * It then records the remote address, start time and a connection id, subscribes to parser
 * heartbeats and starts the read loop. Heartbeats from the peer are answered with a response
 * packet that echoes the peer's tick when it is non-zero.
 */
using System;
using System.Net.Sockets;
using Crestron.Net.Socket.Sockets.Secure;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
    public class CnTcpServerSocket : CnTcpSocket
    {
        private DateTime m_dtStart;
        private uint m_iConnectionId;
        /// <summary>
        /// Shared by all instances; ids are handed out as 0, 1, 2 and so on, in connect order.
        /// </summary>
        private static uint ms_iLastConnectionId;
        private bool m_bPasswordVerified;
        private CnSecureServerSocket m_SecureServerSocket;

        public DateTime StartTick
        {
            get
            {
                return m_dtStart;
            }
            set
            {
                m_dtStart = value;
            }
        }       // Used to remember start time

        public bool PasswordVerified
        {
            get
            {
                return m_bPasswordVerified;
            }
            set
            {
                m_bPasswordVerified = value;
            }
        }

        public uint ConnectionId
        {
            get
            {
                return m_iConnectionId;
            }
        }

        /// <summary>
        /// The client is stored before validation so the secure helper and DisposeClient can reach
        /// it. On a failed check the client is disposed and nothing else runs.
        /// </summary>
        internal virtual void OnConnected(TcpClient tcpClient)
        {
            m_client = tcpClient;

            if (SessionSecureMode != SecureMode.None && false == SecureValidation())
            {
                m_bConnected = false;
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.VerifyCertFailed, this));
                DisposeClient();
                return;
            }

            m_bClientDisposed = false;
            base.OnConnected();

            this.m_strIpHost = EThernetHelper.ExtractEndPointIPAddress(m_client.Client.RemoteEndPoint);

            RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.ActiveConnection, tcpClient));
            Parser.HeartbeatEvent += OnHeartbeat;

            this.m_dtStart = System.DateTime.Now;
            this.m_iConnectionId = ms_iLastConnectionId;
            ++ms_iLastConnectionId;

            m_bPasswordVerified = false;
            BeginRead ();
        }
        /// <summary>
        /// Raises Closed with this socket as CustParam; CnTcpServer.OnSocketedClosed turns a Closed
        /// event into a disconnect.
        /// </summary>
        protected override void OnSocketBadReceive()
        {
            try
            {
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to raise socket bad receive event, err={0}", e.Message.ToString());
            }
        }
        /// <summary>
        /// A zero tick is answered with the response that carries no tick.
        /// </summary>
        internal void OnHeartbeat(long iTick)
        {
            if(iTick != 0) SendHeartbeatResponse(iTick); 
            else OnHeartbeat();
        }
        internal override void OnHeartbeat ()
        {
            SendHeartbeatResponse ();
        }

        protected override void SecureType (SecureMode mode)
        {
            if (mode != SecureMode.None)
            {
                m_SecureServerSocket = new CnSecureServerSocket(this, mode);
            }
        }

        protected override bool SecureValidation()
        {
            return (m_SecureServerSocket == null || m_SecureServerSocket.SecureValidation());
        }

        /// <summary>
        /// Packs into a new buffer whose used length comes back in iByteToSend, then queues it;
        /// Send drops it while disconnected.
        /// </summary>
        public void SendHeartbeatResponse()
        {
            int iByteToSend = 0;
            byte[] packet = CnsPacker.PackCipHeartbeatResponse(0, ref iByteToSend, 0L);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iByteToSend));
        }
        public void SendHeartbeatResponse(long iTick)
        {
            int iByteToSend = 0;
            byte[] packet = CnsPacker.PackCipHeartbeatResponse(0, ref iByteToSend, iTick);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iByteToSend));
        }
    }
}
