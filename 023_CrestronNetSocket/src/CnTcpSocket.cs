/*
 * Base for the TCP sockets here. It holds the TcpClient and either a plain NetworkStream or an
 * SslStream, runs an asynchronous read loop and writes queued messages. After OnConnected has
 * prepared buffers, streams and queues and set the connected flag, BeginRead and EndRead chain
 * each read into the next. OnData cuts the received bytes into packets with ParsePacket and keeps
 * an incomplete tail at the front of the receive buffer for the next read. Outgoing messages pass
 * through Send into the base class queue and DoSend writes them, while read errors call
 * OnSocketBadReceive and write errors call OnSocketBadSend, both for derived classes to override.
 */
using System;
using System.Threading;
using Crestron.Net.Utils;
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
    public abstract class CnTcpSocket : CnSocket
    {
        /// <summary>
        /// Guards only the closing of the two streams in DisposeSocketStream.
        /// </summary>
        protected readonly object m_objSyncSocketStream = new object();

        #region Private properties   
        protected TcpClient m_client;
        private NetworkStream m_socketStream;		
        protected bool m_bConnected;

        /// <summary>
        /// Allocated on the first connect and reused across reconnects; released only in Dispose.
        /// </summary>
        private byte[] m_recvBuf;
        /// <summary>
        /// Half of the client's ReceiveBufferSize; for example, 8192 gives a 4096-byte buffer.
        /// </summary>
        private int m_iBufSize;
        /// <summary>
        /// Number of leftover bytes at the start of m_recvBuf from an incomplete packet; the next
        /// read appends after them.
        /// </summary>
        private int m_iRecvBufOffset;

        private byte[] m_sendBuf;
        private bool m_bAuthenticated;
        private bool m_DefaultAuthenticated;

        // secure connect validation
        private SecureMode m_secureMode;
        /// <summary>
        /// When set, reads and writes go through this stream instead of the plain one.
        /// </summary>
        public System.Net.Security.SslStream m_socketSSLStream;
        #endregion

        #region Virtual Method
        protected virtual  bool SecureValidation()
        {
            return true;
        }

        protected virtual void SecureType(SecureMode mode)
        {
        }
        #endregion

        #region Public Properites
        /// <summary>
        /// Setting the mode also calls SecureType, so it must be set before the connect step
        /// validates the session.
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
                SecureType(m_secureMode);
            }
        }

        public bool Authenticated
        {
            get
            {
                return m_bAuthenticated;
            }
            set
            {
                m_bAuthenticated = value;
            }
        }

        public bool DefaultAuthenticated 
        { 
            get
            {
                return m_DefaultAuthenticated;
            }
            set
            {
                m_DefaultAuthenticated = value;
            }
        }

        internal bool Connected
        {
            get
            {
                return m_bConnected;
            }
            
            set
            {
                m_bConnected = value;
            }
        }

        public TcpClient Client
        {
            get
            {
                return m_client;
            }
            set
            {
                m_client = value;
            }
        }

        public System.Net.Security.SslStream SecureStream
        {
            get
            {
                return m_socketSSLStream;
            }
            set
            {
                m_socketSSLStream = value;
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The connected flag is cleared first, so any read or send still in progress stops at its
        /// check. Errors are logged, not thrown.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                m_bConnected = false;

                if (bDisposing)
                {
                    DisposeClient();

                    //
                    // Release receive buffer
                    //
                    m_recvBuf = null;
                    m_sendBuf = null;
                }
                
                base.Dispose(bDisposing);
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to dispose tcp socket, err={0}", e.Message.ToString());
            }
        }
        /// <summary>
        /// Streams are closed before the client. The offset is reset so leftover bytes from the old
        /// connection are never parsed together with the new connection's data.
        /// </summary>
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

                //
                // Clean out some housekeeping
                //
                m_iRecvBufOffset = 0;
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Exception CnTcpSocket DisposeClient, err={0}", e.Message.ToString());
            }
        }
        /// <summary>
        /// After closing, both fields are null, so a pending EndRead reads zero bytes and reports a
        /// bad receive.
        /// </summary>
        internal void DisposeSocketStream()
        {
            try
            {
                lock (m_objSyncSocketStream)
                {
                    if (null != m_socketStream)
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
                DbgTrace.TraceLocal("Failed to dispose socket stream, err={0}", e.Message.ToString());
            }
        }
        internal virtual void OnSocketBadSend(RetrialTimerInterval reTrialtime)
        {
        }
        /// <summary>
        /// The connected flag is set only at the end, so if any step throws, the socket stays
        /// disconnected and BeginRead does nothing. The plain stream is taken only when no
        /// SslStream was already set.
        /// </summary>
        internal virtual void OnConnected()
        {
            DbgTrace.TraceAlways("Tcp connected, time={0}", System.DateTime.Now.ToLongTimeString());
            try
            {
                if (m_recvBuf == null)
                {
                    m_iBufSize = m_client.ReceiveBufferSize / 2;
                    m_recvBuf = new byte[m_iBufSize];
                }    

                m_iRecvBufOffset = 0;
                if(m_socketSSLStream == null)
                {
                    m_socketStream = m_client.GetStream();
                }
                if (m_sendBuf == null)
                {
                    m_sendBuf = new byte[m_iBufSize];
                }
                
                InitializeSendMsgQueue();
                this.InitializeDispatchMsgQueue();

                m_bConnected = true;
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to proc OnConnected msg, err={0}", e.Message.ToString());
            }
        }
        /// <summary>
        /// Reads into the free space after any leftover bytes: with a 4096-byte buffer and 100
        /// leftover bytes, up to 3996 bytes land at index 100. I/O and disposed-stream errors
        /// report a bad receive; other errors are only logged, which ends the loop.
        /// </summary>
        protected void BeginRead()
        {
            if (false == m_bConnected) return;

            try
            {
                DbgTrace.TraceLocal("BeginRead, time={0}, thread={1}", System.DateTime.Now.ToLongTimeString(), System.Threading.Thread.CurrentThread.ManagedThreadId); 

                if (m_socketSSLStream != null)
                {
                    m_socketSSLStream.BeginRead(m_recvBuf, m_iRecvBufOffset, m_iBufSize - m_iRecvBufOffset,
                        EndRead, m_socketSSLStream);
                }
                else
                {
                    m_socketStream.BeginRead(m_recvBuf, m_iRecvBufOffset, m_iBufSize - m_iRecvBufOffset,
                        EndRead, m_socketStream);
                }
                	
            }
            catch (ArgumentOutOfRangeException e)
            {
                DbgTrace.TraceError ("Failed on BeginRead - System.ArgumentOutOfRangeException, addr={0}, err={1}, ClientID={2}", m_strIpHost, e.Message.ToString(), ConnectionID);
            }
            catch (System.IO.IOException e)
            {
                DbgTrace.TraceError ("Failed on BeginRead - System.IO.IOExceptio, addr={0}, err={1}, ClientID={2}", m_strIpHost, e.Message.ToString(), ConnectionID);
                OnSocketBadReceive();
            }
            catch (ObjectDisposedException e)
            {
                DbgTrace.TraceError ("Failed on BeginRead - System.ObjectDisposedException, addr={0}, err={1}, ClientID={2}", m_strIpHost, e.Message.ToString(), ConnectionID);
                OnSocketBadReceive();
            }
            catch (Exception e)
            {
                DbgTrace.TraceError ("Failed on BeginRead - System.Exception, addr={0}, err={1}, ClientID={2}", m_strIpHost, e.Message.ToString(), ConnectionID);
            }
        }
        /// <summary>
        /// Completes the read on whichever stream is set, using the stream that was passed as
        /// state.
        /// </summary>
        void EndRead(IAsyncResult asyn)
        {
            try
            {
            	int iByteRead=0;

                if (m_socketSSLStream != null)
                {
                    iByteRead = ((System.Net.Security.SslStream)(asyn.AsyncState)).EndRead(asyn);
                }
                else if(m_socketStream != null)
                {
                    iByteRead = ((System.Net.Sockets.NetworkStream)(asyn.AsyncState)).EndRead(asyn);
                }

                DbgTrace.TraceLocal("EndRead, iRead={0}, time={1}, thread={2}", iByteRead, System.DateTime.Now.ToLongTimeString(),System.Threading.Thread.CurrentThread.ManagedThreadId); 
                // Zero bytes, whether from a closed peer or from no stream being set, counts as a
                // bad receive.
                if(iByteRead > 0)
                {               
                	int iByteProcessed=0;

                    int iTotalByte = m_iRecvBufOffset + iByteRead;
                    OnData(m_recvBuf, ref iByteProcessed, iTotalByte);
                	
                    // Moves the unparsed tail to the front. Example: 10 leftover bytes plus 90
                    // read gives 100; if 60 were processed, bytes 60 to 99 move to 0 to 39 and the
                    // offset becomes 40.
                    if (iByteProcessed < iTotalByte)
                    {      
                        m_iRecvBufOffset = iTotalByte - iByteProcessed;

                        for (int i=0; i<m_iRecvBufOffset; ++i)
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

                // Called after every completed read, including a bad one; it returns at once when
                // the connected flag is false.
                BeginRead();
            }
            catch (System.IO.IOException e)
            {
                DbgTrace.TraceError ("Failed on EndRead - System.IO.IOException, addr={0}, err={1}, ClientID={2}", m_strIpHost, e.Message.ToString(), ConnectionID);
                OnSocketBadReceive();
            }
            catch (ObjectDisposedException e)
            {
                DbgTrace.TraceError ("Failed on EndRead - System.ObjectDisposedException, addr={0}, err={1}, ClientID={2}", m_strIpHost, e.Message.ToString(), ConnectionID);
                OnSocketBadReceive();
            }
            catch (Exception e)
            {
                DbgTrace.TraceError ("Failed on EndRead - System.Exception, addr={0}, err={1}, ClientID={2}", m_strIpHost, e.Message.ToString(), ConnectionID);
            }
        }

        /// <summary>
        /// Sets iByteProcessed to the end of the last complete packet. When disconnected, on a bad
        /// packet, or on an exception, all bytes are dropped.
        /// </summary>
        void OnData(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            if (false == m_bConnected)
            {
                iByteProcessed = iTotalByte;
                return;
            }
            
            try
            {
                int iBytes = iByteProcessed;
                
                while (iBytes < iTotalByte)
                {
                    switch (ParsePacket(buf, ref iByteProcessed, iTotalByte))
                    {
                    	case ParseResult.Ok:
                    		// An Ok result without progress stops the loop, so a parser that
                    		// consumes nothing cannot spin; its bytes stay for the next read.
                    		if (iByteProcessed <= iBytes) { iByteProcessed = iBytes; return; }
                    		iBytes = iByteProcessed;
                    		break;
                    	case ParseResult.IncompletePacket:
                    		// Rolls back to the end of the last complete packet so the partial one
                    		// is kept.
                    		iByteProcessed = iBytes;
                    		return;
                    	case ParseResult.BadPacket:
                    		iByteProcessed = iTotalByte;
                            DbgTrace.TraceAlways("Bad inbound packet");
                    		return;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError ("Failed to parse packet, err={0}", e.Message.ToString());
                iByteProcessed = iTotalByte;
            }
        }

        /// <summary>
        /// The default parse hands the whole buffer, from index 0, to Data subscribers. A handler
        /// reports the bytes it consumed by lowering args.IntValue. If the value is left unchanged,
        /// all bytes count as consumed. Bytes the handler left are kept for the next read.
        /// </summary>
        protected virtual ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {            
            // Makes the default parse run once per OnData call. Example: with 100 bytes and a
            // handler that lowers IntValue to 70, the first call returns Ok with 70, the second
            // returns IncompletePacket, and EndRead keeps 30 bytes.
            if (iByteProcessed > 0) return ParseResult.IncompletePacket;
            try
            {
                SocketEventArgs args = new SocketEventArgs(SocketEventType.Data);
                args.Data = buf;
                args.IntValue = iTotalByte;
                args.CustParam = this;
                iByteProcessed = iTotalByte;

                RaiseSocketEvent(this, args);
                
                iByteProcessed = args.IntValue;
                return ParseResult.Ok;
            }
            catch (Exception e)
            {
                DbgTrace.TraceError ("Failed to parse packet, err={0}", e.Message.ToString());
            }
            
            // Reached only when raising the event throws; OnData then drops the whole buffer.
            return ParseResult.BadPacket;
        }

        protected virtual  void OnSocketBadReceive()
        {
        }
        /// <summary>
        /// Packs a heartbeat into a new buffer and queues it; the message is dropped while
        /// disconnected.
        /// </summary>
        internal virtual void SendHeartbeat()
        {
            int iByteToSend = 0;
            byte[] packet = CnsPacker.PackHeartbeat(0, ref iByteToSend);
            	
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iByteToSend));
        }
        internal virtual void OnHeartbeat()
        {
        }
        /// <summary>
        /// Messages are dropped while disconnected instead of being queued.
        /// </summary>
        internal override void Send(CnsMsg msg)
        {
            if(false == m_bConnected) return;

            base.Send(msg);
        }

        /// <summary>
        /// Writes and flushes one queued message on the SSL or plain stream and returns true. It
        /// returns false when disconnected or when writing fails; on a failure OnSocketBadSend gets
        /// SendDataFailed, so a client socket can drop the link and retry.
        /// </summary>
        internal override bool DoSend(object sender, object obj)
        {
            if(false == m_bConnected) return false;
            
            try
            {
                int iBytes = 0;
                byte[] buf = CnsHelper.ConvertCnsMsgToByteArray(obj, ref iBytes);

                DbgTrace.TraceLocal("Write to socket stream, time{0}", System.DateTime.Now.ToLongTimeString()); 

                if (m_socketSSLStream != null)
                {
                    m_socketSSLStream.Write(buf, 0, iBytes);
                    m_socketSSLStream.Flush();
                }
                else
                {
                    m_socketStream.Write(buf, 0, iBytes);
                    m_socketStream.Flush();
                }

                return true;
            }
            catch (Exception e)
            {
                DbgTrace.TraceError ("Failed to send -System.IO.IOException-reInit, err={0}", e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.SendDataFailed);
            }
            return false;
        }
        #endregion

        #region Public Methods
        internal void SendPacket(byte[] packet, int iLen)
        {
            Send (CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }
        
        /// <summary>
        /// PackCipHeader writes from index 0 of the caller's buffer, so the payload must already
        /// sit after room for the header. Example: 10 payload bytes give a header length of 12, and
        /// 15 bytes are sent.
        /// </summary>
        public void SendData(byte[] buf, int iDataLen, ushort iPort)
        {
            int iOffset=0;
            CnsPacker.PackCipHeader(buf, ref iOffset, TcpCipPacketType.Data, (short)iPort, iDataLen+2);

            Send (CnsHelper.ConvertByteArrayToCnsMsg(buf, iDataLen+5));  // Four byte header plus one byte current response code
        }
        #endregion
    }
}
