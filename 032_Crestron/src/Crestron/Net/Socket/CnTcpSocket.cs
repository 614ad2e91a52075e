/*
 * Abstract TCP transport that receives and sends through either a plain NetworkStream or an
 * SslStream, preferring the SslStream when one is set. OnConnected allocates the buffers and
 * queues and marks the socket connected; only then does BeginRead start the read loop. The loop
 * runs BeginRead, then EndRead, then OnData, which calls the overridable ParsePacket repeatedly
 * and keeps any unparsed tail at the start of m_recvBuf for the next read. Outgoing messages are
 * dropped while not connected; otherwise they pass through the base Send, and DoSend writes and
 * flushes them to the active stream.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;

using Crestron.Net.Utils;


namespace Crestron.Net.Socket
{
    #region CnTcpSocket class
    /// <summary>
    /// Summary description for CnTcpSocket.
    /// </summary>
    public abstract class CnTcpSocket : CnSocket
    {
        #region private member fileds

        protected TcpClient m_client;


        private NetworkStream m_socketStream;
        protected bool m_bConnected;
        /// <summary>
        /// Receive buffer of m_iBufSize bytes. Bytes before m_iRecvBufOffset are a partial packet
        /// left over from the previous read.
        /// </summary>
        private byte[] m_recvBuf;
        private int m_iBufSize;
        private int m_iRecvBufOffset;
        private byte[] m_sendBuf;

        private bool m_bAuthenticated;
        private SecureMode m_secureMode;

        public SslStream m_socketSSLStream;

        #endregion


        #region virtual funtion for secure

        protected virtual bool SecureValidation() { return true; }

        protected virtual void SecureType(SecureMode mode) { }
        
        #endregion

        #region properties
        /// <summary>
        /// Setting the mode also calls SecureType, so subclasses build their secure helper at
        /// assignment time.
        /// </summary>
        public SecureMode SessionSecureMode
        {
            get
            {
                return m_secureMode;
            }

            set
            {
                m_secureMode = value;
                SecureType(value);
            }
        }

        public bool Authenticated
        {
            get { return m_bAuthenticated; }
            set { m_bAuthenticated = value; }

        }
        internal bool Connected
        {
            get { return m_bConnected; }
            set { m_bConnected = value; }
        }

        public TcpClient Client
        {
            get { return m_client; }
            set { m_client = value; }
        }

        public SslStream SecureStream
        {
            get { return m_socketSSLStream; }
            set { m_socketSSLStream = value; }
        }
        #endregion

        #region dispose methods

        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // Clearing the flag first makes Send, DoSend and BeginRead stop acting before the
                // client is torn down.
                m_bConnected = false;
                if (bDisposing)
                {
                    DisposeClient();

                    // The buffers are dropped here, so a later OnConnected allocates new ones.
                    m_recvBuf = null;
                    m_sendBuf = null;
                }
                base.Dispose(bDisposing);
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal(string.Format("Failed to dispose tcp socket, err={0}", e.Message.ToString()));
            }
        }

        protected override void DisposeClient()
        {
            try
            {
                base.DisposeClient();
                m_bConnected = false;
                if (m_client != null)
                {
                    DisposeSocketStream();
                    m_client.Close();
                    m_client = null;
                }
                // Resets the leftover-byte count so bytes from a closed connection are not
                // prepended to the next one.
                m_iRecvBufOffset = 0;
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal(string.Format("Exception CnTcpSocket DisposeClient, err={0}", e.Message.ToString()));
            }
        }

        internal void DisposeSocketStream()
        {
            try
            {
                // Guarded by m_objSyncSocketStream so that concurrent callers close each stream at
                // most once and then null it.
                lock (m_objSyncSocketStream)
                {
                    if (m_socketStream != null)
                    {
                        m_socketStream.Close();
                        m_socketStream = null;
                    }

                    if (m_socketSSLStream != null)
                    {
                        m_socketSSLStream.Close();
                        m_socketSSLStream = null;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal(string.Format("Failed to dispose socket stream, err={0}", e.Message.ToString()));
            }
        }
        #endregion

        #region virutal events

        internal virtual void OnSocketBadSend(RetrialTimerInterval reTrialtime) { }

        internal virtual void OnConnected()
        {
            DbgTrace.TraceAlways("Tcp connected, time={0}", DateTime.Now.ToLongTimeString());

            try
            {
                if (m_recvBuf == null)
                {
                    // Both buffers use half the client's receive buffer size. They are only
                    // allocated when null, so a reconnect reuses the existing buffers.
                    m_iBufSize = m_client.ReceiveBufferSize / 2;
                    m_recvBuf = new byte[m_iBufSize];
                }

                m_iRecvBufOffset = 0;

                // When a secure stream is already present, no NetworkStream is taken and every
                // read and write uses the SslStream.
                if (m_socketSSLStream == null)
                    m_socketStream = m_client.GetStream();


                if (m_sendBuf == null)
                {
                    m_sendBuf = new byte[m_iBufSize];
                }

                InitializeSendMsgQueue();
                InitializeDispatchMsgQueue();
                // Set last, so the socket reads as connected only after the buffers and queues
                // exist.
                m_bConnected = true;
            }
            catch (Exception e)
            {
                DbgTrace.TraceError(string.Format("Failed to proc OnConnected msg, err={0}", e.Message.ToString()));
            }
        }
        #endregion

        protected readonly object m_objSyncSocketStream = new object();

        #region protected methods

        protected void BeginRead()
        {
            // This check also ends the loop: EndRead always calls back here, and the loop stops
            // once the flag has been cleared.
            if (false == m_bConnected)
                return;

            try
            {
                DbgTrace.TraceLocal(string.Format("BeginRead, time={0}, thread={1}",
                   DateTime.Now.ToLongTimeString(), System.Threading.Thread.CurrentThread.ManagedThreadId));

                if (m_socketSSLStream != null)
                {
                    // Reading continues after the leftover bytes and fills only the remaining free
                    // space in the buffer.
                    m_socketSSLStream.BeginRead(m_recvBuf, m_iRecvBufOffset, m_iBufSize - m_iRecvBufOffset,
                    new AsyncCallback(EndRead), m_socketSSLStream);
                }
                else
                {
                    m_socketStream.BeginRead(m_recvBuf, m_iRecvBufOffset, m_iBufSize - m_iRecvBufOffset,
                        new AsyncCallback(EndRead), m_socketStream);
                }
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                DbgTrace.TraceError(string.Format("Failed on BeginRead - System.ArgumentOutOfRangeException, addr={0}, err={1}",
                    m_strIpHost, e.Message.ToString()));
            }
            catch (System.IO.IOException e)
            {
                DbgTrace.TraceError(string.Format("Failed on BeginRead - System.IO.IOExceptio, addr={0}, err={1}",
                    m_strIpHost, e.Message.ToString()));
                OnSocketBadReceive();
            }
            catch (System.ObjectDisposedException e)
            {
                DbgTrace.TraceError(string.Format("Failed on BeginRead - System.ObjectDisposedException, addr={0}, err={1}", m_strIpHost, e.Message.ToString()));
                OnSocketBadReceive();
            }
            catch (System.Exception e)
            {
                DbgTrace.TraceError(string.Format("Failed on BeginRead - System.Exception, addr={0}, err={1}", m_strIpHost, e.Message.ToString()));
            }
        }
        private void EndRead(IAsyncResult asyn)
        {
            try
            {
                int iBytesRead = 0;

                if (m_socketSSLStream != null)
                {
                    SslStream mySSLStream = ((SslStream)asyn.AsyncState);
                    iBytesRead = mySSLStream.EndRead(asyn);
                }
                else if (m_socketStream != null)
                {
                    NetworkStream myStream = ((NetworkStream)asyn.AsyncState);
                    iBytesRead = myStream.EndRead(asyn);
                }

                DbgTrace.TraceLocal(string.Format("EndRead, iRead={0}, time={1}, thread={2}",
                    iBytesRead, DateTime.Now.ToLongTimeString(), System.Threading.Thread.CurrentThread.ManagedThreadId));
                // A read of 0 bytes is handled as a closed peer.
                if (iBytesRead > 0)
                {
                    int iByteProcessed = 0;
                    // The new bytes are appended after the leftover, so parsing starts again from
                    // index 0 of the buffer.
                    int iTotalBytes = m_iRecvBufOffset + iBytesRead;

                    OnData(m_recvBuf, ref iByteProcessed, iTotalBytes);
                    if (iByteProcessed < iTotalBytes)
                    {
                        // Moves the unparsed tail to the front. For example, with 100 bytes and 70
                        // processed, the 30 bytes at 70..99 move to 0..29 and the next read starts
                        // at 30.
                        m_iRecvBufOffset = iTotalBytes - iByteProcessed;
                        for (int i = 0; i < m_iRecvBufOffset; i++)
                        {
                            m_recvBuf[i] = m_recvBuf[iByteProcessed++];
                        }
                    }
                    else
                    {
                        m_iRecvBufOffset = 0;
                    }
                }
                else
                {
                    OnSocketBadReceive();
                }

                // Re-arms the read even after a failure, relying on the connected check in
                // BeginRead to stop.
                BeginRead();
            }
            catch (System.IO.IOException e)
            {
                DbgTrace.TraceError(string.Format("Failed on EndRead - System.IO.IOException, addr={0}, err={1}",
                    m_strIpHost, e.Message.ToString()));
                OnSocketBadReceive();
            }
            catch (System.ObjectDisposedException e)
            {
                DbgTrace.TraceError(string.Format("Failed on EndRead - System.ObjectDisposedException, addr={0}, err={1}", m_strIpHost, e.Message.ToString()));
                OnSocketBadReceive();
            }
            catch (System.Exception e)
            {
                DbgTrace.TraceError(string.Format("Failed on EndRead - System.Exception, addr={0}, err={1}", m_strIpHost, e.Message.ToString()));
            }
        }

        private void OnData(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            if (false == m_bConnected)
            {
                // Input that arrives while disconnected is marked consumed, so it is discarded
                // rather than kept.
                iByteProcessed = iTotalByte;
                return;
            }

            try
            {
                int iStartIndex = iByteProcessed;
                while (iStartIndex < iTotalByte)
                {
                    ParseResult parseResult = ParsePacket(buf, ref iByteProcessed, iTotalByte);
                    switch (parseResult)
                    {
                        case ParseResult.Ok:
                            // An Ok result that made no progress would loop forever, so parsing
                            // stops here and the remaining bytes are kept.
                            if (iByteProcessed <= iStartIndex) { iByteProcessed = iStartIndex; return; }
                            iStartIndex = iByteProcessed;
                            break;
                        case ParseResult.IncompletePacket:
                            {
                                // Rewinds to the start of the partial packet so EndRead can keep
                                // it whole.
                                iByteProcessed = iStartIndex;
                                return;
                            }
                        case ParseResult.BadPacket:
                            {
                                // A bad packet discards everything left in this read.
                                iByteProcessed = iTotalByte;
                                DbgTrace.TraceAlways("Bad inbound packet");
                                return;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to parse packet, err={0}", e.Message.ToString());
                iByteProcessed = iTotalByte;
            }
        }

        /// <summary>
        /// By default, subscribers get the whole buffer and report how many bytes they used through
        /// IntValue. It is preset to the total, so a subscriber that leaves it alone consumes
        /// everything. Bytes it left are kept for the next read.
        /// </summary>
        protected virtual ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            // Passes the buffer to subscribers only once per read. For example, with 100 bytes, a
            // subscriber that sets IntValue to 60 gets a second call here that returns
            // IncompletePacket at 60, and the remaining 40 bytes are kept.
            if (iByteProcessed > 0) return ParseResult.IncompletePacket;
            try
            {
                SocketEventArgs dataArgs = new SocketEventArgs(SocketEventType.Data);

                dataArgs.Data = buf;
                dataArgs.IntValue = iTotalByte;
                dataArgs.CustParam = this;
                iByteProcessed = iTotalByte;
                this.RaiseSocketEvent(this, dataArgs);
                iByteProcessed = dataArgs.IntValue;
                return ParseResult.Ok;
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to parse packet, err={0}", e.Message.ToString());
            }

            return ParseResult.BadPacket;
        }

        protected virtual void OnSocketBadReceive() { }

        internal virtual void SendHeartbeat()
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackHeartbeat(0, ref iSendLen);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
        }

        internal virtual void OnHeartbeat() { }

        #endregion

        #region Write to socket stream

        internal override void Send(CnsMsg msg)
        {
            // Messages sent while disconnected are dropped rather than queued.
            if (!m_bConnected)
                return;
            
            base.Send(msg);
        }

        internal override bool DoSend(object sender, object obj)
        {
            if (!m_bConnected)
                return false;

            try
            {
                int iLength = 0;
                byte[] buf = CnsHelper.ConvertCnsMsgToByteArray(obj, ref iLength);

                DbgTrace.TraceLocal("Write to socket stream, time{0}", DateTime.Now.ToLongTimeString());
                if (m_socketSSLStream != null)
                {
                    m_socketSSLStream.Write(buf, 0, iLength);
                    m_socketSSLStream.Flush();
                }
                else
                {
                    m_socketStream.Write(buf, 0, iLength);
                    m_socketStream.Flush();
                }

                return true;
            }
            catch (System.Exception e)
            {
                // Every exception from the write ends up here and goes to OnSocketBadSend with
                // SendDataFailed; the caller receives false.
                DbgTrace.TraceError("Failed to send -System.IO.IOException-reInit, err={0}", e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.SendDataFailed);
            }

            return false;
        }
        internal void SendPacket(byte[] packet, int iLen)
        {
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }
        public void SendData(byte[] buf, int iDataLen, ushort iPort)
        {
            int iStartIdx = 0;
            // The header is written over the start of buf, so the caller's buffer must have room
            // for it ahead of the data. For example, an iDataLen of 10 gives a header length of 12
            // and sends 15 bytes.
            CnsPacker.PackCipHeader(buf, ref iStartIdx, TcpCipPacketType.Data, (short)iPort, iDataLen + 2); // +2 for len
            Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iDataLen + 5));  // PACKET_LEN-2
        }

        #endregion
    }
    #endregion

}
