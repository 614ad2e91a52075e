using System;
using System.Linq;
using Crestron.Net.Utils;
using System.Net.Sockets;

namespace Crestron.Net.Socket.Sockets.Tcp.CIP {
    /// <summary>
    /// Class represents the CIP client socket built on the cn server socket parent engine.
    /// </summary>
	public class CnTcpServerCipClientSocket : CnTcpServerSocket
	{
        /// <summary>
        /// Created in every constructor and set to null only by Dispose(true). After that,
        /// DoDispatch, ParsePacket and OnSocketBadReceive must not be called.
        /// </summary>
        private CnCipClientSocket m_cipClientSocket;

        /// <summary>
        /// Get the CIP client socket.
        /// </summary>
        public CnCipClientSocket CipSocket { get { return m_cipClientSocket; } }
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CnTcpServerCipClientSocket()
        {
            m_cipClientSocket = new CnCipClientSocket(this);
            // Initialize wires the CIP socket to this parent and must run before any data is
            // parsed.
            m_cipClientSocket.Initialize();
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="mode">secure mode: non-secure, TLS1.0, SSL3.0, SSL implicit</param>
        public CnTcpServerCipClientSocket(SecureMode mode)
        {
            m_cipClientSocket = new CnCipClientSocket(this);
            m_cipClientSocket.Initialize();
            // The secure mode is applied only after the CIP socket exists, so both constructors
            // build it the same way.
            SecureType(mode);
        }

        /// <summary>
        /// Release unmanaged resource.
        /// </summary>
        /// <param name="bDisposing"></param>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                if (m_cipClientSocket != null)
                {
                    if (bDisposing == true)
                    {
                        // release CIP control system socket
                        m_cipClientSocket.Dispose();
                        m_cipClientSocket = null;
                    }
                }

                // The base dispose runs for both true and false, and any exception from either
                // step is traced and swallowed.
                base.Dispose(bDisposing);
            }
            catch (Exception err)
            {
                DbgTrace.TraceLocal("Failed to dispose cip server socket, err={0}", new object[] { err.Message.ToString() });
            }
        }

        /// <summary>
        /// notify that the client gets a TCP connect
        /// </summary>
        /// <param name="tcpClient"></param>
        internal override void OnConnected(TcpClient tcpClient)
        {
            base.OnConnected(tcpClient);
            // This calls the no-op override below, so on this type no wait-for-program-ready timer
            // is actually started.
            RestartRetrialTime(RetrialTimerInterval.WaitForProgramReady, -1);
        }

        /// <summary>
        /// This function is not supposed to be called for a CnTcpServerCipSocket.
        /// Control systems don't use this function for retrial processing.
        /// Those are only for CnTcpClientSocket - handling from physical clients.
        /// For users, we just have it implemented.  It does not function.
        /// </summary>
        /// <param name="reTrialTime"></param>
        /// <param name="iRecursiveTime"></param>
        internal override void RestartRetrialTime(RetrialTimerInterval reTrialTime, int iRecursiveTime)
        {
            //nope - don't do anything for server stuff
        }

        /// <summary>
        /// notify this CIP client that the TCP socket to which it was attached got closed
        /// </summary>
        protected override void OnSocketBadReceive()
        {
            try
            {
                // Connected is cleared before the Disconnect event so that handlers already see
                // the socket as down.
                Connected = false;
                m_cipClientSocket.RaiseCipEvent(TcpCipEventType.Disconnect);
                base.OnSocketBadReceive();
            }
            catch (Exception err)
            {
                DbgTrace.TraceError("Exception CnTcpCipServerSocket-OnSocketBadReceive, err={0}", new object[] { err.Message });
            }
        }

        /// <summary>
        /// forwards all events to the CIP client
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal override bool DoDispatch(object sender, object obj)
        {
            // Every dispatch is handled by the CIP client socket, and its result is returned
            // unchanged.
            return m_cipClientSocket.DoDispatch(sender, obj);
        }

        /// <summary>
        /// parse out cip packets & manage cip state
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="iIndex"></param>
        /// <param name="iTotalBytes"></param>
        /// <returns></returns>
        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            // All framing and CIP state live in the CIP client socket, and this class only
            // forwards to it.
            return m_cipClientSocket.ParsePacket(buf, ref iIndex, iTotalBytes);
        }
	}
}
