/*
 * Accepts incoming TCP connections on one port and reports them through SocketEvent. StartListen
 * binds a TcpListener, starts it and hands off to the subclass's BeginAcceptClient. CnTcpListener
 * then runs an asynchronous accept loop: each completed accept raises a Connected event with the
 * TcpClient as sender, and a new accept is queued unless the disposing flag is set. A failed start
 * raises SetupListenPortFailed instead.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public interface ICnsListener : IDisposable
    {
        event Action<object, SocketEventArgs> SocketEvent;

        int Port { get; }
        /// <summary>
        /// Write-only flag; setting it true stops CnTcpListener from queueing another accept after
        /// the one in progress completes.
        /// </summary>
        bool Disposing { set; }

        void StartListen(int iPort);
    }

    public abstract class CnsListener : ICnsListener
    {
        public event Action<object, SocketEventArgs> SocketEvent;

        protected int m_iPort;
        protected TcpListener m_tcpListener = null;
        protected bool m_bDisposing = false;

        public int Port
        {
            get { return m_iPort; }
        }

        public bool Disposing
        {
            set { m_bDisposing = value; }
        }

        public CnsListener()
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="bDisposing"></param>
        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                // Only the explicit Dispose path stops the listener. m_bDisposing is set before
                // Stop so that the pending accept callback, which fails once the listener stops,
                // sees the flag and does not queue another accept.
                if (bDisposing && (m_tcpListener != null))
                {
                    m_bDisposing = true;
                    m_tcpListener.Stop();
                    m_tcpListener = null;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose tcp listener, err={0}",
                    ex.Message.ToString());
            }
        }

        public virtual void StartListen(int iPort)
        {
            m_iPort = iPort;
            try
            {
                // IPAddress.Any listens on every local interface; if the port is already in use,
                // Start throws and control lands in the catch below.
                m_tcpListener = new TcpListener(IPAddress.Any, iPort);
                m_tcpListener.Start();
                
                BeginAcceptClient();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to Start tcp Listener, err={0}",
                    ex.Message.ToString());
                // The event may have no subscribers. On failure the listener itself is the sender,
                // whereas Connected uses the accepted client as the sender.
                if (SocketEvent != null)
                    SocketEvent(this, new SocketEventArgs(SocketEventType.SetupListenPortFailed));
            }
        }

        protected abstract void BeginAcceptClient();

        protected void OnConnected(TcpClient client)
        {
            try
            {
                if (SocketEvent != null)
                {
                    // The serialized address is only logged. If reading the remote endpoint
                    // throws, the exception is logged and Connected is not raised for that client.
                    SocketAddress socketAddr = client.Client.RemoteEndPoint.Serialize();

                    DbgTrace.TraceAlways("Connected to {0}", socketAddr.ToString());
                    SocketEvent(client, new SocketEventArgs(SocketEventType.Connected));
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise connect event, port={0}, err={1}",
                    m_iPort, ex.Message.ToString());
            }
        }
    }

    public class CnTcpListener : CnsListener
    {
        public CnTcpListener()
        {
        }

        protected override void BeginAcceptClient()
        {
            try
            {
                DbgTrace.TraceAlways("Begin tcp listen, port={0}, threadId={1}", 
                    this.m_iPort.ToString(),
                    System.Threading.Thread.CurrentThread.ManagedThreadId);

                // The listener is passed as the async state so OnConnect ends the accept on the
                // same instance that began it.
                m_tcpListener.BeginAcceptTcpClient(new AsyncCallback(OnConnect), m_tcpListener);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to begin accept client, port={0}, err={1}",
                    m_iPort, ex.Message.ToString());
            }
        }

        private void OnConnect(IAsyncResult ar)
        {
            try
            {
                try
                {
                    TcpListener listener = (TcpListener)ar.AsyncState;

                    TcpClient client = listener.EndAcceptTcpClient(ar);

                    // notify the target server about a successful incoming connection
                    OnConnected(client);
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceError("Exception in CnTcpListener, err={0}",
                        ex.Message.ToString());
                }
            }
            finally
            {
                // The accept is re-queued after both success and failure, so one failed accept
                // does not end listening; only the disposing flag stops the loop.
                if (m_bDisposing == false)
                {
                    BeginAcceptClient();
                }
            }
        }
    }
}
