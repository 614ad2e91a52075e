/*
 * Adds CIP protocol handling to a TCP client socket by pairing it with a CnCipClientSocket helper,
 * which the constructor creates and initializes. Packet parsing and dispatch go straight to that
 * helper. Connection teardown clears the helper's connected flag. A successful connect restarts
 * the retrial timer in its wait-for-program-ready mode. Disposal releases the helper before the
 * base socket.
 */
using System;
using Crestron.Net.Utils.Socket;
using Crestron.Net.Utils;


namespace Crestron.Net.Socket
{
    public class CnTcpCipClientSocket : CnTcpClientSocket
    {
        CnCipClientSocket m_cipClientSocket;
        internal CnCipClientSocket CipSocket { get { return m_cipClientSocket; } }

        public CnTcpCipClientSocket()
        {
            m_cipClientSocket = new CnCipClientSocket(this);
            m_cipClientSocket.Initialize();
        }

        /// <summary>
        /// Exceptions from either the helper or the base disposal are traced rather than rethrown.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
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
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to cip client socket, err={0}", e.Message.ToString()); 
            }
        }

        protected override void DisposeClient()
        {
            m_cipClientSocket.CipConnected = false;

            base.DisposeClient();

            // The disposed flag is set only after the base teardown returns.
            m_bClientDisposed = true;
        }

        internal override void OnConnected()
        {
            base.OnConnected();

            RestartRetrialTime(RetrialTimerInterval.WaitForProgramReady, -1);
        }

        internal override bool DoDispatch(object sender, object obj)
        {
            return m_cipClientSocket.DoDispatch(sender, obj);
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            return m_cipClientSocket.ParsePacket(buf, ref iIndex, iTotalBytes);
        }
    }
}
