using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Udp Server Socket
    /// </summary>
    public class CnUdpServerSocket : CnUdpSocket, ICnSocket
    {
        /// <summary>
        /// The ip endpoint to send the broadcast msg
        /// 
        /// 
        /// </summary>
        protected IPEndPoint m_ipEpBroadcast;

        /// <summary>
        /// The socket helper to dispatch udp socket events to main socket
        /// </summary>
        private CnUdpServerSocketHelper m_socketHelper;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // Releases the client and helper before the base class disposes.
                DisposeClient();
            }
            base.Dispose(bDisposing);
        }


        protected override void DisposeClient()
        {
            // Setting the fields to null makes a repeated call skip the close and the helper
            // disposal.
            base.DisposeClient();

            if (m_udpClient != null)
            {
                m_udpClient.Close();
                m_udpClient = null;
            }
            if (m_socketHelper != null)
            {
                m_socketHelper.Dispose();
                m_socketHelper = null;
            }
        }

        /// <summary>
        /// Initializes the specified STR ip addr.
        /// </summary>
        /// <param name="strIPAddr">The STR ip addr.</param>
        /// <param name="iPort">The i port.</param>
        public void Initialize(string strIPAddr, int iPort)
        {
            CnsDbg.TraceAlways(TraceEventType.Information, "Initializing, module={0}, threadId={1}",
                this.GetType().Name, Thread.CurrentThread.ManagedThreadId);
            try
            {
                // Broadcasts go to the limited broadcast address on the same port that is listened
                // on. Replies from peers on that port therefore arrive at this socket.
                m_ipEpBroadcast = new IPEndPoint(IPAddress.Broadcast, iPort);
                // Bound to IPAddress.Any, so datagrams are received on every local interface.
                IPEndPoint ipEpLocal = new IPEndPoint(IPAddress.Any, iPort);
                m_udpClient = new UdpClient(ipEpLocal);
                // Must be set before OnIpaCreated, which only starts the queues and receiving when
                // m_ipEp is non-null.
                m_ipEp = ipEpLocal;
                // The helper must exist before OnIpaCreated, which calls BeginReceive on it.
                m_socketHelper = new CnUdpServerSocketHelper(this, m_udpClient);
                m_socketHelper.Initialize();
                OnIpaCreated();


            }
            catch (ArgumentOutOfRangeException e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to Start UDP Listen - port out of range, err={0}",
                    e.Message.ToString());

            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to Start UDP Listen, err={0}",
                    e.Message.ToString());
                throw;
            }
        }

        /// <summary>
        /// Called when [ipa created].
        /// </summary>
        protected override void OnIpaCreated()
        {
            if (m_ipEp != null)
            {
                // Both queues are set up before receiving begins, so data that arrives first has
                // somewhere to go.
                InitializeDispatchMsgQueue();
                InitializeSendMsgQueue();
                m_socketHelper.BeginReceive();
            }
        }

        /// <summary>
        /// called by helper when socket receives data,  broadcast to event 
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="ep">The ep.</param>
        internal void OnData(byte[] data, IPEndPoint ep)
        {
            // A malformed datagram is traced here and the exception does not reach the helper.
            try
            {
                ParsePacket(data, ep);
            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to parse udp data, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// The base class ignores received data. Subclasses override this to decode packets.
        /// </summary>
        protected virtual void ParsePacket(byte[] data, IPEndPoint ep)
        {
        }
    }
}
