/*
 * Adapts a server-side TCP connection to the CIP protocol by owning a CnCipServerSocket bound to
 * this socket. Parsing and dispatch of received bytes are delegated to that CIP object. On
 * connect, program-ready is sent, and a bad receive is turned into a CIP Disconnect event. The
 * server class reaches the CIP object through CipSocket to send joins and subscribe to its events.
 */
using System;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public class CnTcpCipServerSocket : CnTcpServerSocket
    {
        private CnCipServerSocket m_cipServerSocket;

        internal CnCipServerSocket CipSocket
        {
            get { return m_cipServerSocket; }
        }

        public CnTcpCipServerSocket()
        {
            // The CIP object gets this socket as its owner and is initialized before any
            // connection or data can arrive.
            m_cipServerSocket = new CnCipServerSocket(this);
            m_cipServerSocket.Initialize();
        }

        protected override void Dispose(bool bDisposing)
        {
            try
            {
                if (m_cipServerSocket != null)
                {
                    if (bDisposing)
                    {
                        // Disposed only on explicit disposal, before the base socket, and nulled
                        // so a repeat call skips it.
                        m_cipServerSocket.Dispose();
                        m_cipServerSocket = null;
                    }
                }
                base.Dispose(bDisposing);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose cip server socket, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        internal override void OnConnected(System.Net.Sockets.TcpClient tcpClient)
        {
            base.OnConnected(tcpClient);
            // Sent only after base connection setup finishes, so the client's first CIP message is
            // program-ready.
            m_cipServerSocket.SendProgramReady();
        }

        /// <summary>
        /// cip server needs to restart its retrial timer even when it is not in retrial mode in order
        /// to self-heal from other fatal errors
        /// </summary>
        internal override void RestartRetrialTime(RetrialTimerInterval reTrialTime, int iRecursiveTime)
        {
        }

        protected override void OnSocketBadReceive()
        {
            try
            {
                // The socket is marked disconnected before the Disconnect event is raised. That
                // event reaches the server through its CipEvent subscription, so handlers already
                // see Connected as false.
                Connected = false;

                // raise error event
                m_cipServerSocket.RaiseCipEvent(TcpCipEventType.Disconnect);

                base.OnSocketBadReceive();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception CnTcpCipServerSocket-OnSocketBadReceive, err={0}", new object[]
                {
                    ex.Message
                });
            }
        }

        internal override bool DoDispatch(object sender, object obj)
        {
            // All dispatch and parsing goes to the CIP object, so framing rules live in one place
            // for server and client sockets.
            return m_cipServerSocket.DoDispatch(sender, obj);
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            return m_cipServerSocket.ParsePacket(buf, ref iIndex, iTotalBytes);
        }
    }
}
