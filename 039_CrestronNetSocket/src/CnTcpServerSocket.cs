/*
 * TCP socket for one accepted server connection, with an identity made up of the start time, a
 * sequence connection id and a password-verified flag. OnConnected attaches the accepted
 * TcpClient, runs the shared connect setup and starts the read loop. A failed read becomes a
 * Closed socket event, and heartbeat requests are answered with a CIP heartbeat response.
 */
using System;
using System.Net.Sockets;

using Crestron.Net.Utils.Helpers;


namespace Crestron.Net.Socket
{
    public class CnTcpServerSocket : CnTcpSocket
    {
        DateTime m_dtStart;
        uint m_iConnectionId;
        /// <summary>
        /// Shared by all instances; each connection takes the current value and then increments it,
        /// so the first connection gets id 0.
        /// </summary>
        static uint ms_iLastConnectionId;
        bool m_bPasswordVerified;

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

        public uint ConnectionId
        {
            get { return m_iConnectionId; }
        }

        /// <summary>
        /// m_client must be set before base.OnConnected, which sizes the buffers from it and opens
        /// its stream. BeginRead must come last because it does nothing until base.OnConnected has
        /// set the connected flag. Calling this again for a reused socket resets the start time and
        /// password flag and gives a new connection id.
        /// </summary>
        virtual internal void OnConnected(TcpClient tcpClient)
        {
            // set client and start connection
            m_client = tcpClient;
            base.OnConnected();

            // save ip address
            m_strIpHost = EThernetHelper.ExtractEndPointIPAddress(m_client.Client.RemoteEndPoint);

            // register heartbeat event
            Parser.HeartbeatEvent += OnHeartbeat;

            m_dtStart = DateTime.Now;
            m_iConnectionId = ms_iLastConnectionId++;
            m_bPasswordVerified = false;

            // start read
            BeginRead();
        }

        /// <summary>
        /// Exceptions thrown by Closed handlers are logged and not rethrown, so the failing read
        /// path ends quietly.
        /// </summary>
        protected override void OnSocketBadReceive()
        {
            try
            {
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed));
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to raise socket bad receive event, err={0}", e.Message.ToString());
            }
        }

        internal override void OnHeartbeat()
        {
            // heartbeat request
            SendHeartbeatResponse();
        }

        public void SendHeartbeatResponse()
        {
            int index = 0;

            byte[] bytes = CnsPacker.PackCipHeartbeatResponse(0, ref index);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }
    }
}
