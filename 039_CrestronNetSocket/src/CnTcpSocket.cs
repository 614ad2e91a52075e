/*
 * Base TCP socket that owns the TcpClient, its plain or SSL stream, and a receive buffer in which
 * partial packets carry over between reads. OnConnected sizes the buffers, picks the stream, sets
 * up the send and dispatch queues and sets the connected flag. BeginRead and EndRead then loop:
 * each read is appended after any leftover bytes, parsed by OnData through the overridable
 * ParsePacket, and the unparsed tail is moved to the front. Sends go through the base queue to
 * DoSend, which writes synchronously. A failed read calls OnSocketBadReceive and a failed write
 * calls OnSocketBadSend, and the connected flag gates reading, parsing and sending.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;


namespace Crestron.Net.Socket
{
	public abstract class CnTcpSocket : CnSocket
    {
        protected TcpClient m_client;
        /// <summary>
        /// The stream used for all reads and writes; it is the SSL stream when one was set before
        /// OnConnected, otherwise the client's network stream.
        /// </summary>
        System.IO.Stream m_socketStream;
        protected readonly object m_objSyncSocketStream = new object();
        SecureMode m_secureMode;
        System.Net.Security.SslStream m_socketSSLStream;

        protected virtual bool SecureValidation() { return true; }

        protected virtual void SecureType(SecureMode mode) { }

        public SecureMode SessionSecureMode
        {
            get { return m_secureMode; }
            // The mode is stored before the SecureType hook runs, so an override can read
            // SessionSecureMode.
            set { m_secureMode = value; SecureType(value); }
        }

        public TcpClient Client
        {
            get { return m_client; }
        }

        /// <summary>
        /// Set by the secure layer; reads and writes then go through it instead of the plain stream.
        /// </summary>
        public System.Net.Security.SslStream SecureStream
        {
            get { return m_socketSSLStream; }
            set { m_socketSSLStream = value; }
        }
        protected bool m_bConnected;
        /// <summary>
        /// Receive buffer of m_iBufSize bytes; m_iRecvBufOffset is the count of unparsed bytes held
        /// at its start from the previous read.
        /// </summary>
        byte[] m_recvBuf;
        int m_iBufSize;
        int m_iRecvBufOffset;
        byte[] m_sendBuf;

        /// <summary>
        /// The connected flag is cleared first so a read or send in flight stops issuing more work.
        /// Buffers are dropped only when disposing, and any exception is logged rather than thrown.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                m_bConnected = false;

                if (bDisposing)
                {
                    DisposeClient();

                    m_recvBuf = null;
                    m_sendBuf = null;
                }

                base.Dispose(bDisposing);
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to dispose tcp socket, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// Buffers are kept so a later OnConnected reuses them. The carried-over byte count is
        /// reset so a new connection does not parse stale bytes.
        /// </summary>
        protected override void DisposeClient()
        {
            m_bConnected = false;

            if (m_client != null)
            {
                DisposeSocketStream();

                // dispose socket stream
                m_socketStream = null;

                // dispose client
                m_client.Close();
                m_client = null;
            }
            base.DisposeClient();

            m_iRecvBufOffset = 0;
        }

        /// <summary>
        /// Closes both streams under m_objSyncSocketStream. The SSL stream reference is cleared
        /// here, so a new one must be assigned before the next OnConnected if the link is to stay
        /// secure.
        /// </summary>
        protected internal void DisposeSocketStream()
        {
            try
            {
                lock (m_objSyncSocketStream)
                {
                    if (m_socketStream != null)
                        m_socketStream.Close();
                    if (m_socketSSLStream != null)
                    {
                        m_socketSSLStream.Close();
                        m_socketSSLStream = null;
                    }
                }
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to dispose socket stream, err={0}", e.Message.ToString());
            }
        }

        virtual internal void OnSocketBadSend() { }

        /// <summary>
        /// Bad send with a wait: the retry timer takes this interval before the socket is
        /// re-initialised.
        /// </summary>
        internal void OnSocketBadSend(RetrialTimerInterval reTrialtime)
        {
            if (m_retrialTimer != null)
                m_retrialTimer.Interval = (int)reTrialtime;
            OnSocketBadSend();
        }

        public bool Connected
        {
            get { return m_bConnected; }
            set { m_bConnected = value; }
        }

        // heartbeat request from the remote side
        internal virtual void OnHeartbeat()
        {
            int index = 0;
            byte[] bytes = CnsPacker.PackCipHeartbeatResponse(0, ref index);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }

        // called after established tcp connection with remote side
        virtual internal void OnConnected()
        {
            CnsDbg.TraceAlways(TraceEventType.Information, "Tcp connected, time={0}", DateTime.Now.ToLongTimeString());
            try
            {
                if (m_recvBuf == null)
                {
                    m_iBufSize = m_client.ReceiveBufferSize / 2;
                    m_recvBuf = new byte[m_iBufSize];
                }
                m_iRecvBufOffset = 0;

                m_socketStream = m_socketSSLStream != null ? m_socketSSLStream : m_client.GetStream();

                if (m_sendBuf == null)
                {
                    m_sendBuf = new byte[m_iBufSize];
                }

                InitializeSendMsgQueue();

                InitializeDispatchMsgQueue();

                m_bConnected = true;
            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to proc OnConnected msg, err={0}", e.Message.ToString());
            }
        }
        
        /// <summary>
        /// Reads into the space after the carried-over bytes; for example, with a 4096-byte buffer
        /// and 100 bytes carried, up to 3996 bytes are read starting at index 100. IO and disposal
        /// failures are reported as a bad receive, while argument and other errors are only logged.
        /// In every failure case no further read is started.
        /// </summary>
        protected void BeginRead()
        {
            if (!m_bConnected)
            {
                return;
            }

            try
            {
                CnsDbg.TraceLocal("BeginRead, time={0}, thread={1}", DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId);

                m_socketStream.BeginRead(m_recvBuf, m_iRecvBufOffset, m_iBufSize - m_iRecvBufOffset, EndRead, m_socketStream);
            }
            catch (ArgumentOutOfRangeException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed on BeginRead - System.ArgumentOutOfRangeException, addr={0}, err={1}", m_strIpHost, e.Message.ToString());
            }
            catch (System.IO.IOException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed on BeginRead - System.IO.IOExceptio, addr={0}, err={1}", m_strIpHost, e.Message.ToString());
                OnSocketBadReceive();
            }
            catch (ObjectDisposedException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed on BeginRead - System.ObjectDisposedException, addr={0}, err={1}", m_strIpHost, e.Message.ToString());
                OnSocketBadReceive();
            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed on BeginRead - System.Exception, addr={0}, err={1}", m_strIpHost, e.Message.ToString());
            }
        }

        void EndRead(IAsyncResult asyn)
        {
            try
            {
                // The stream comes from the async state, not from the field, so the read completes
                // on the stream it was started on.
                System.IO.Stream stream = (System.IO.Stream)asyn.AsyncState;
                int iRead = stream.EndRead(asyn);
                CnsDbg.TraceLocal("EndRead, iRead={0}, time={1}, thread={2}", iRead, DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId);

                if (iRead > 0)
                {
                    int iProcessed = 0;
                    // Total valid bytes in the buffer: the carried-over bytes plus the new read.
                    int iRemaining = m_iRecvBufOffset + iRead;

                    OnData(m_recvBuf, ref iProcessed, iRemaining);

                    if (iProcessed < iRemaining)
                    {
                        // Moves the unparsed tail to the front; for example, 10 carried plus 90
                        // read gives 100, and if 80 are processed, bytes 80 to 99 move to 0 to 19
                        // and the offset becomes 20.
                        m_iRecvBufOffset = iRemaining - iProcessed;
                        for (int i = 0; i < m_iRecvBufOffset; ++i)
                        {
                            m_recvBuf[i] = m_recvBuf[iProcessed++];
                        }
                    }
                    else
                    {
                        m_iRecvBufOffset = 0;
                    }
                }
                else
                {
                    // A zero-byte read means the remote side closed the connection.
                    OnSocketBadReceive();
                }

                // Runs after both data and a zero-byte read; once the connection is flagged down,
                // BeginRead returns without reading.
                BeginRead();
            }
            catch (System.IO.IOException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed on EndRead - System.IO.IOException, addr={0}, err={1}", m_strIpHost, e.Message.ToString());
                OnSocketBadReceive();
            }
            catch (ObjectDisposedException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed on EndRead - System.ObjectDisposedException, addr={0}, err={1}", m_strIpHost, e.Message.ToString());
                OnSocketBadReceive();
            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed on EndRead - System.Exception, addr={0}, err={1}", m_strIpHost, e.Message.ToString());
            }
        }

        /// <summary>
        /// On return, iByteProcessed marks where unparsed bytes begin; EndRead keeps everything
        /// after it. While disconnected, all bytes are treated as consumed and dropped.
        /// </summary>
        void OnData(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            if (!m_bConnected)
            {
                iByteProcessed = iTotalByte;
                return;
            }

            try
			{
				int iIndex = iByteProcessed;
				// iIndex is the start of the packet being parsed, and ParsePacket moves
				// iByteProcessed past what it consumed.
				while (iIndex < iTotalByte)
				{
					ParseResult result = ParsePacket(buf, ref iByteProcessed, iTotalByte);
					switch (result)
					{
						case ParseResult.Ok:
							// An Ok that consumed nothing ends the loop, so it cannot spin, and
							// keeps the remaining bytes for the next read.
							if (iByteProcessed <= iIndex) { iByteProcessed = iIndex; return; }
							iIndex = iByteProcessed;
							break;

						case ParseResult.IncompletePacket:
							// Rewinds to the start of the partial packet so it is kept and
							// completed by the next read.
							iByteProcessed = iIndex;
							return;

						case ParseResult.BadPacket:
							// A bad packet, like an exception, drops every buffered byte, because
							// the stream position can no longer be trusted.
							iByteProcessed = iTotalByte;
							CnsDbg.TraceAlways(TraceEventType.Error, "Bad inbound packet");
							return;
					}
				}
			}
			catch (Exception e)
			{
				CnsDbg.TraceAlways(TraceEventType.Error, "Failed to parse packet, err={0}", e.Message.ToString());
				iByteProcessed = iTotalByte;
			}
        }

        /// <summary>
        /// Default: passes the whole buffer to listeners, which may set args.IntValue to the bytes
        /// they consumed; otherwise all bytes count as consumed. Bytes they left are kept for the
        /// next read. A handler exception gives BadPacket, so the buffered bytes are dropped.
        /// </summary>
        virtual protected ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            // Only the whole buffer is offered, once per OnData call. For example, with 100 bytes,
            // if a listener sets IntValue to 60, the Ok result moves iIndex to 60. The next call
            // returns IncompletePacket, so OnData stops at 60 and EndRead carries the other 40
            // bytes. Unlike the CIP subclass, CustParam here holds the socket itself.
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
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to parse packet, err={0}", e.Message.ToString());
            }
            return ParseResult.BadPacket;
        }

        virtual protected void OnSocketBadReceive() { }
        

        /// <summary>
        /// Messages sent while disconnected are dropped silently rather than queued.
        /// </summary>
        protected internal override void Send(CnsMsg msg)
        {
            if (!m_bConnected)
            {
                return;
            }

            base.Send(msg);
        }

        /// <summary>
        /// Runs from the base send path and writes and flushes each message synchronously. Only IO
        /// and disposal failures call OnSocketBadSend. Null-reference and other errors just return
        /// false.
        /// </summary>
        protected override bool DoSend(object sender, object obj)
        {
            if (!m_bConnected)
            {
                return false;
            }

            try
            {
                int iLen = 0;

                byte[] buf = CnsHelper.ConvertCnsMsgToByteArray(obj, ref iLen);
                CnsDbg.TraceLocal("Write to socket stream, time{0}", DateTime.Now.ToLongTimeString());
                m_socketStream.Write(buf, 0, iLen);
                m_socketStream.Flush();
            }
            catch (System.IO.IOException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to send -System.IO.IOException-reInit, err={0}", e.Message.ToString());
                OnSocketBadSend();
                return false;
            }
            catch (ObjectDisposedException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to send - System.ObjectDisposedException-reInit, err={0}", e.Message.ToString());
                OnSocketBadSend();
                return false;
            }
            catch (NullReferenceException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to send - System.NullReferenceException, err={0}", e.Message.ToString());
                return false;
            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to send - System.Exception, err={0}", e.Message.ToString());
                return false;
            }

            return true;
        }
    }
}
