/*
 * Listens for UDP datagrams on a port across all local addresses, with broadcast enabled, and
 * hands each one to the overridable ParsePacket. Initialize binds the client and, through
 * OnIpaCreated, sets up the dispatch and send queues before the first asynchronous receive is
 * posted. Receiving then runs as a chain: each EndReceive handles one datagram and posts the next
 * BeginReceive.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public class CnUdpServerSocket : CnUdpSocket, ICnSocket, IDisposable
    {
        /// <summary>
        /// Broadcast endpoint on the listening port, for derived classes that send to every host.
        /// </summary>
        protected IPEndPoint m_ipEpBroadcast;
        /// <summary>
        /// Hides the base class's m_udpClient, so this class and CnUdpSocket each close their own
        /// field in their DisposeClient.
        /// </summary>
        private new UdpClient m_udpClient;

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // DisposeClient is also reached through base.Dispose. The second pass finds the
                // field null and skips the close.
                DisposeClient();
            }

            base.Dispose(bDisposing);
        }

        protected override void DisposeClient()
        {
            base.DisposeClient();
            if (m_udpClient != null)
            {
                m_udpClient.Close();
                m_udpClient = null;
            }
        }

        /// <summary>
        /// Binds to IPAddress.Any on iPort; strIPAddr does not affect the binding. A port out of
        /// range, such as 70000, is traced and swallowed, so no receive starts. Every other failure
        /// is traced and rethrown.
        /// </summary>
        public void Initialize(string strIPAddr, int iPort)
        {
            DbgTrace.TraceAlways("Initializing, module={0}, threadId={1}",
                new object[] { GetType().Name, System.Threading.Thread.CurrentThread.ManagedThreadId });


            try
            {
                m_ipEpBroadcast = new IPEndPoint(IPAddress.Broadcast, iPort);
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, iPort);
                m_udpClient = new UdpClient(ep);
                m_ipEp = ep;
                m_udpClient.EnableBroadcast = true;

                OnIpaCreated();
            }
            catch (ArgumentOutOfRangeException ex)
            {
                DbgTrace.TraceError("Failed to Start UDP Listen - port out of range, err={0}",
                    new object[] { ex.Message.ToString() });
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to Start UDP Listen, err={0}", new object[] { ex.Message.ToString() });
                throw;
            }
        }

        protected override void OnIpaCreated()
        {
            // Queues are created only when an endpoint was bound, and before BeginReceive, so a
            // datagram arriving at once has queues to go through.
            if (m_ipEp != null)
            {
                this.InitializeDispatchMsgQueue();
                this.InitializeSendMsgQueue();

                DbgTrace.TraceLocal("Begin udp receive, time={0}, threadId={1}",
                    new object[] { DateTime.Now.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId });

                BeginReceive();
            }
        }

        internal void BeginReceive()
        {
            DbgTrace.TraceLocal("Begin udp receive, time={0}, threadId={1}",
                new object[] { DateTime.Now.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId });

            // The client is passed as the async state, so EndReceive completes the receive on the
            // same instance that started it.
            m_udpClient.BeginReceive(new AsyncCallback(EndReceive), m_udpClient);
        }

        void EndReceive(IAsyncResult asyn)
        {
            try
            {
                UdpClient client = (UdpClient)asyn.AsyncState;
                IPEndPoint ep = null;
                // EndReceive fills ep with the sender's address and port, which OnData passes on
                // with the payload.
                byte[] data = client.EndReceive(asyn, ref ep);

                DbgTrace.TraceLocal("End udp receive, addr={0}, port={1}",
                    new object[] { ep.Address.ToString(), ep.Port });

                OnData(data, ep);
                data = null;

                // The next receive is posted only after this datagram has been handled. A socket
                // error re-arms it below; any other exception from EndReceive, such as a closed
                // client, ends the loop.
                BeginReceive();
            }
            catch (ObjectDisposedException ex)
            {
                // Raised once the client has been closed. The receive chain ends here with no
                // re-arm.
                DbgTrace.TraceError("Failed to retrieve udp data - System.ObjectDisposedException, err={0}",
                    new object[] { ex.Message.ToString() });
            }
            catch (SocketException ex)
            {
                DbgTrace.TraceError("Failed to retrieve udp data - System.Net.Sockets.SocketException, err={0}",
                    new object[] { ex.Message.ToString() });
                try
                {
                    BeginReceive();
                }
                catch (Exception exRearm)
                {
                    DbgTrace.TraceError("Failed to restart udp receive, err={0}", new object[] { exRearm.Message.ToString() });
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to retrieve udp data - System.Exception, err={0}",
                    new object[] { ex.Message.ToString() });
            }
        }

        /// <summary>
        /// Catches parse failures here, so one malformed datagram cannot escape into EndReceive's
        /// general catch and stop the receive chain.
        /// </summary>
        internal void OnData(byte[] data, IPEndPoint ep)
        {
            try
            {
                ParsePacket(data, ep);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to parse udp data, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        /// <summary>
        /// No-op hook; derived classes override it to decode datagrams.
        /// </summary>
        protected virtual void ParsePacket(byte[] data, IPEndPoint ep)
        {
        }
    }
}
