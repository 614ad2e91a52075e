using System;
using System.Xml.Serialization;
using System.Net.Sockets;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket.Sockets.Tcp.CIP
{
    /// <summary>
    /// Accepted TCP connection. Parsing and dispatch are delegated to a CnCipClientSocket owned by
    /// this object.
    /// </summary>
    public class CnTcpServerCipClientSocket : CnTcpServerSocket
    {
        #region constructor
        #region constructor

        #region Constructor

        public CnTcpServerCipClientSocket() // default
        {
            // Both constructors create and initialize the CIP socket first, so parsing and
            // dispatch have a target until Dispose clears it.
            m_cipClientSocket = new CnCipClientSocket(this);
            m_cipClientSocket.Initialize();
        }

        public CnTcpServerCipClientSocket(SecureMode mode)
        {
            m_cipClientSocket = new CnCipClientSocket(this);
            m_cipClientSocket.Initialize();
            // The secure mode is applied only after the CIP socket exists.
            SecureType(mode);
        }

        #endregion Constructor

        private CnCipClientSocket m_cipClientSocket = null;

        public CnCipClientSocket    CipSocket   
        {
            get { return m_cipClientSocket; }
        }


        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // The CIP socket is disposed before the base class. base.Dispose sits inside the
                // same try, so an exception from the CIP socket skips it.
                if (m_cipClientSocket != null)
                {
                    if (bDisposing)
                    {
                        m_cipClientSocket.Dispose();
                        m_cipClientSocket = null;
                    }
                }
                base.Dispose(bDisposing);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose cip server socket, err={0}", ex.Message.ToString());
            }
        }
        #endregion Constructor
        internal override void OnConnected(TcpClient tcpClient)
        {
            base.OnConnected(tcpClient);
            RestartRetrialTime(RetrialTimerInterval.WaitForProgramReady, -1);
        }
        #endregion constructor

        #region socket close
        /// <summary>
        /// Retrial timers are not used by this socket. Every restart request, including the one in
        /// OnConnected, is ignored.
        /// </summary>
        internal override void RestartRetrialTime(RetrialTimerInterval reTrialTime, int iRecursiveTime)
        {
        }

		/// <summary>
		/// The socket has a problem reading data
		/// </summary>
		protected override void OnSocketBadReceive()
		{
            try
            {
                // Connected is cleared and Disconnect raised before the base handling, so CIP
                // listeners learn of the loss first.
                Connected = false;
                m_cipClientSocket.RaiseCipEvent(TcpCipEventType.Disconnect);
                base.OnSocketBadReceive();
            }
            catch ( Exception ex)
            {
                DbgTrace.TraceError("Exception CnTcpCipServerSocket-OnSocketBadReceive, err={0}", ex.Message);
            }
		}
        #endregion

        #region Parse/Do Dispatch
        /// <summary>
        /// Handle data received from socket
        /// The size of data from socket may or may not be the same as the size of data from client
        /// This processor will act differently for different stage:
        ///I.Before connection, data = header+control sys name/info
        ///  When server/client change state from non-connect to connect:
        ///  server send a message to SIMPL, simpl issue attri_com_requestHeader to client
        ///2.Connected, data = header if any + incoming msg
        /// </summary>
        /// <param name="obj"></param>
        protected override bool DoDispatch(object sender, object obj)
        {
            // m_cipClientSocket is null after Dispose, so dispatching after disposal throws.
            return m_cipClientSocket.DoDispatch(sender, obj);
        }

        /// <summary>
        /// On Receive CIP data
        ///　　　　　1b      2b        0        1          2            3
        /// 　		sizeL|sizeH| signal type | BufSize| opcode |
        /// 0x01 ->size  |    targetId     |      patch      | backplaneId |
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="iIndex"></param>
        /// <param name="iTotalBytes"></param>
        /// <returns></returns>
        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            // The CIP socket advances iIndex past what it consumed.
            return m_cipClientSocket.ParsePacket(buf, ref iIndex, iTotalBytes);
        }
        #endregion
    }
}
