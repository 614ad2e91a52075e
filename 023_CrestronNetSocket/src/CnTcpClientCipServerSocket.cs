/*
 * Makes a TCP client connection act as the transport for a CIP server endpoint. The wrapped
 * CnCipServerSocket is created in each constructor and takes this socket as its owner. Packet
 * parsing and message dispatch are handed to it, so the CIP protocol logic lives there and this
 * class only adds TCP behaviour. On teardown, the CIP side is marked disconnected and then
 * disposed before the base socket is released.
 */
using System;
using Crestron.Net.Utils;
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
    public class CnTcpClientCipServerSocket : CnTcpClientSocket
    {
        #region CIP Socket

        CnCipServerSocket m_cipServerSocket;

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
        /// Same as the default constructor, then applies the given secure mode through SecureType.
        /// </summary>
        public CnTcpClientCipServerSocket(SecureMode mode)
        {
            m_cipServerSocket = new CnCipServerSocket(this);
            m_cipServerSocket.Initialize();
            SecureType(mode);
        }

        /// <summary>
        /// The CIP socket is released only on managed disposal. Any exception from it or from the
        /// base is logged, not thrown, so disposal never fails to the caller.
        /// </summary>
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
                DbgTrace.TraceLocal("Failed to cip client socket, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// CipConnected is cleared before the base tears the client down, and m_bClientDisposed is
        /// set only after the base call returns.
        /// </summary>
        protected override void DisposeClient()
        {
            m_cipServerSocket.CipConnected = false;
            base.DisposeClient();
            m_bClientDisposed = true;
        }


        internal override void OnConnected()
        {
            base.OnConnected();
        }

        internal override bool DoDispatch(object sender, object obj)
        {
            return m_cipServerSocket.DoDispatch(sender, obj);
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            return m_cipServerSocket.ParsePacket(buf, ref iIndex, iTotalBytes);
        }

        #endregion
    
    }
}
