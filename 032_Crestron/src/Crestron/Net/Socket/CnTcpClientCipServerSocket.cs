using System;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// This is a tcp/ip client class that is intented for a client to connect to
    /// a cip master. This is a tcp client class with the CnCipServerSocket (which holds all
    /// cip standard).
    /// </summary>
    public class CnTcpClientCipServerSocket : CnTcpClientSocket
    {
        /// <summary>
        /// Holds the CIP protocol layer. It is created in both constructors and set to null once
        /// disposed.
        /// </summary>
        private CnCipServerSocket m_cipServerSocket;

        /// <summary>
        /// Cip socket from which one can access VariableListUpdated etc events.
        /// </summary>
        public CnCipServerSocket CipSocket
        {
            get { return m_cipServerSocket; }
        }

        public CnTcpClientCipServerSocket()
        {
            m_cipServerSocket = new CnCipServerSocket(this);
            m_cipServerSocket.Initialize();
        }

        /// <summary>
        /// create CnTcpClientCipServerSocket with default service port to handle secure socket
        /// </summary>
        /// <param name="mode">security mode</param>
        public CnTcpClientCipServerSocket(SecureMode mode)
        {
            m_cipServerSocket = new CnCipServerSocket(this);
            m_cipServerSocket.Initialize();

            // The security mode is applied only after the CIP layer exists and is initialized.
            SecureType(mode);
        }

        protected override void Dispose(bool bDisposing)
        {
            try
            {
                if (m_cipServerSocket != null)
                {
                    if (bDisposing)
                    {
                        m_cipServerSocket.Dispose();
                        m_cipServerSocket = null;
                    }
                }

                base.Dispose(bDisposing);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to cip client socket, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        protected override void DisposeClient()
        {
            // The CIP state is marked disconnected before the base class tears down the TCP
            // client.
            m_cipServerSocket.CipConnected = false;

            base.DisposeClient();

            // notify if client has been disposed
            m_bClientDisposed = true;
        }

        internal override void OnConnected()
        {
            base.OnConnected();
        }

        protected override bool DoDispatch(object sender, object obj)
        {
            return m_cipServerSocket.DoDispatch(sender, obj);
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            return m_cipServerSocket.ParsePacket(buf, ref iIndex, iTotalBytes);
        }
    }
}
