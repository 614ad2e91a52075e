using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;


namespace Crestron.Net.Socket {
    /// <summary>
    /// This class implements the UDP CIP protocol for control systems (server).
    /// </summary>
    /// <example>
    /// This sample shows how to initialize the CnUdpCipServer with the default CIP port.
    /// <code>
    /// 	CnUdpCipServer server = new CnUdpCipServer();
    /// 	server.Initialize();
    /// </code>
    /// </example>
    /// 	
    /// <example>
    /// This sample shows how to initialize the CnUdpCipServer with the user bind port.
    /// <code>
    /// 	CnUdpCipServer server = new CnUdpCipServer();
    ///     // user specified port here
    /// 	server.Initialize(41796);
    /// </code>
    /// </example>
    public class CnUdpCipServer : CnUdpServer<CnUdpRemoteClientSocket>, ICnsServer
    {
        /// <summary>
        /// User can initialize the CnUdpCipServer with 41794 as bind port.
        /// <para><b>Remark:</b> </para>
        /// You usually use this method
        /// </summary>
        public void Initialize()
        {
            // Uses 41794 as the bind port; call the int overload when that port is already taken
            // on this machine.
            Initialize(41794);
        }

        /// <summary>
        /// User can initialize the CnUdpCipServer with his customzed bind port.
        /// <para><b>Remark:</b> </para>
        /// This method is used only when user has some conflict with the bind port and 
        /// he needs to use a different one.
        /// </summary>
        /// <param name="iPort">The customized listening port.</param>
        public new void Initialize(int iPort)
        {
            // This hides the base Initialize(int) with "new", so a call made through a base-typed
            // reference goes straight to the base method and skips this one.
            base.Initialize(iPort);
        }

        /// <inheritdoc />
        protected override CnUdpServerSocket CreateListener()
        {
            // RegisterSocketEvent and the public send methods cast m_listener to
            // CnUdpCipServerSocket, so any other listener type here makes those casts throw
            // InvalidCastException.
            return new CnUdpCipServerSocket();
        }

        /// <inheritdoc />
        protected override void RegisterSocketEvent()
        {
            // The base registrations run first, and then the CIP-only events are wired onto the
            // same listener.
            base.RegisterSocketEvent();
            
            var listener = (CnUdpCipServerSocket)m_listener;
            listener.MouseEvent += OnMouseEvent;
            listener.KeyboardEvent += OnKeyStateChanged;
            listener.AutoDiscoveryQueryEvent += OnAutoDiscoveryQueryEvent;
            listener.AutoDiscoveryQueryResponseEvent += OnAutoDiscoveryQueryResponseEvent;
            listener.MasterOperationEvent += OnMasterOperationEvent;
        }

        /// <summary>
        /// Retrieves a remote client CIP socket with the specified host name
        /// </summary>
        /// <param name="hostName">The remote client host name</param>
        /// <returns>CnUdpRemoteClientSocket if client socket is existing, otherwise null is returned.</returns>
        protected CnUdpRemoteClientSocket GetSocket(string hostName)
        {
            // Any exception while walking the list is traced and swallowed, so a null result can
            // mean either "no such host" or "lookup failed".
            try
            {
                // Enumerates under m_objSyncList so the client collection is not walked while
                // another holder of that lock is changing it.
                lock (m_objSyncList)
                {
                    if (Count > 0)
                    {
                        foreach (CnUdpRemoteClientSocket socket in this)
                        {
                            // The first socket with a matching name wins. Comparison is ordinal
                            // and case-sensitive, so "Panel1" and "panel1" count as different
                            // hosts.
                            if (socket.RemoteClientHostName == hostName)
                            {
                                return socket;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", new object[] { err.Message.ToString() });
            }
            return null;
        }

        private Action<object, MouseEventArgs> m_mouseStateChanged;
        /// <summary>
        /// Event notification that occurs when a mouse event has been received and processed.
        /// <example>
        /// 	<code>
        /// 	server.MouseEvent = OnMouseEvent;
        /// 
        ///     private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        ///     {
        ///     }
        ///     </code>
        /// </example>
        /// </summary>
        public event Action<object, MouseEventArgs> MouseEvent
        {
            // Lock-free subscribe: combine into a snapshot and publish it with CompareExchange. If
            // another thread replaced the field in between, the loop retries with the new value,
            // so no concurrent subscription is lost.
            add
            {
                System.Action<object, MouseEventArgs> prev, current;
                do
                {
                    prev = m_mouseStateChanged;
                    current = (System.Action<object, MouseEventArgs>)System.Delegate.Combine(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_mouseStateChanged, current, prev) != prev);
            }
            // Same retry pattern as add. Removing a handler that was never subscribed leaves the
            // delegate unchanged, so the exchange succeeds on the first pass.
            remove
            {
                System.Action<object, MouseEventArgs> prev, current;
                do
                {
                    prev = m_mouseStateChanged;
                    current = (System.Action<object, MouseEventArgs>)System.Delegate.Remove(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_mouseStateChanged, current, prev) != prev);
            }
        }

        private Action<object, KeyboardEventArgs> m_keyStateChanged;
        /// <summary>
        /// Event notification that occurs when a keyboard event has been received and processed.
        /// <example>
        /// 	<code>
        /// 	server.KeyboardEvent = OnKeyboardEvent;
        /// 
        ///     private void OnKeyboardEvent(object arg1, KeyboardEventArgs arg2)
        ///     {
        ///     }
        ///     </code>
        /// </example>
        /// </summary>
        public event Action<object, KeyboardEventArgs> KeyboardEvent
        {
            // Same lock-free combine-and-retry pattern as MouseEvent.
            add
            {
                System.Action<object, KeyboardEventArgs> prev, current;
                do
                {
                    prev = m_keyStateChanged;
                    current = (System.Action<object, KeyboardEventArgs>)System.Delegate.Combine(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_keyStateChanged, current, prev) != prev);
            }
            remove
            {
                System.Action<object, KeyboardEventArgs> prev, current;
                do
                {
                    prev = m_keyStateChanged;
                    current = (System.Action<object, KeyboardEventArgs>)System.Delegate.Remove(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_keyStateChanged, current, prev) != prev);
            }
        }
                
        private Action<object, AutoDiscoveryQueryEventArgs> m_autoDiscoveryQuery;
        /// <summary>
        /// Event generated when detected the AutoDiscoveryQuery packet.
        /// </summary>
        public event Action<object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent
        {
            // Same lock-free combine-and-retry pattern as MouseEvent.
            add
            {
                System.Action<object, AutoDiscoveryQueryEventArgs> prev, current;
                do
                {
                    prev = m_autoDiscoveryQuery;
                    current = (System.Action<object, AutoDiscoveryQueryEventArgs>)System.Delegate.Combine(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_autoDiscoveryQuery, current, prev) != prev);
            }
            remove
            {
                System.Action<object, AutoDiscoveryQueryEventArgs> prev, current;
                do
                {
                    prev = m_autoDiscoveryQuery;
                    current = (System.Action<object, AutoDiscoveryQueryEventArgs>)System.Delegate.Remove(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_autoDiscoveryQuery, current, prev) != prev);
            }
        }

        private Action<object, AutoDiscoveryQueryResponseEventArgs> m_autoDiscoveryQueryResponse;
        /// <summary>
        /// Event generated when detected the AutoDiscoveryQueryResponse packet.
        /// </summary>
        public event System.Action<object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent
        {
            // Same lock-free combine-and-retry pattern as MouseEvent.
            add
            {
                System.Action<object, AutoDiscoveryQueryResponseEventArgs> prev, current;
                do
                {
                    prev = m_autoDiscoveryQueryResponse;
                    current = (System.Action<object, AutoDiscoveryQueryResponseEventArgs>)System.Delegate.Combine(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_autoDiscoveryQueryResponse, current, prev) != prev);
            }
            remove
            {
                System.Action<object, AutoDiscoveryQueryResponseEventArgs> prev, current;
                do
                {
                    prev = m_autoDiscoveryQueryResponse;
                    current = (System.Action<object, AutoDiscoveryQueryResponseEventArgs>)System.Delegate.Remove(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_autoDiscoveryQueryResponse, current, prev) != prev);
            }
        }

        private Action<object, MasterOperationEventArgs> m_masterOperation;
        /// <summary>
        /// Event generated when detected the Master operation query.
        /// </summary>
        public event Action<object, MasterOperationEventArgs> MasterOperationEvent
        {
            // Same lock-free combine-and-retry pattern as MouseEvent.
            add
            {
                System.Action<object, MasterOperationEventArgs> prev, current;
                do
                {
                    prev = m_masterOperation;
                    current = (System.Action<object, MasterOperationEventArgs>)System.Delegate.Combine(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_masterOperation, current, prev) != prev);
            }
            remove
            {
                System.Action<object, MasterOperationEventArgs> prev, current;
                do
                {
                    prev = m_masterOperation;
                    current = (System.Action<object, MasterOperationEventArgs>)System.Delegate.Remove(prev, value);
                } while (System.Threading.Interlocked.CompareExchange(
                             ref m_masterOperation, current, prev) != prev);
            }
        }

        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            // Re-raised with the server as the sender, not the listener.
            CnsHelper.RaiseEvent(m_mouseStateChanged, this, arg2);
        }
        private void OnKeyStateChanged(object sender, KeyboardEventArgs args)
        {
            CnsHelper.RaiseEvent(m_keyStateChanged, this, args);
        }

        private void OnAutoDiscoveryQueryEvent(object sender, AutoDiscoveryQueryEventArgs args)
        {
            // eliminate the local client blind scanning
            if (args.PacketType == UdpCipPacketType.AutoDiscoveryQuery && args.HostName == Utils.Helpers.EThernetHelper.GetHostName())
            {
                // Returning here also skips AutoDiscoveryQueryEvent, so subscribers never see
                // queries that carry this machine's own host name.
                return;
            }

            // add the remote client address[custom parameter] to the list
            // later server needs it to send the difused packet to remote clients
            if (args.PacketType == UdpCipPacketType.AutoDiscoveryQuery && (args.QueryFlag & AutoDiscoveryQueryFlag.MatchIpTableHostName) == AutoDiscoveryQueryFlag.MatchIpTableHostName)
            {
                // CustParam is cast to IPEndPoint. A non-null value of any other type throws
                // InvalidCastException, and nothing in this method catches it.
                if (args.CustParam != null)
                {
                    CnUdpRemoteClientSocket socketCip = AddSocket((IPEndPoint)args.CustParam);
                    // If AddSocket yields null, no host name is recorded. GetSocket then cannot
                    // find this client, and SendAutoDiscoveryQueryResponse to it quietly sends
                    // nothing.
                    if (socketCip != null)
                    {
                        socketCip.RemoteClientHostName = args.HostName;
                    }
                }
            }
            // Raised for every query that was not filtered out above, whether or not a socket was
            // added or named.
            CnsHelper.RaiseEvent(m_autoDiscoveryQuery, this, args);
        }

        private void OnAutoDiscoveryQueryResponseEvent(object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            CnsHelper.RaiseEvent(m_autoDiscoveryQueryResponse, this, args);
        }

        private void OnMasterOperationEvent(object sender, MasterOperationEventArgs args)
        {
            CnsHelper.RaiseEvent(m_masterOperation, this, args);
        }

        /// <summary>
        /// User can broadcast the HostName and Local IP Address
        /// </summary>
        public void BroadcastHostNameAndAddress()
        {
            var listener = (CnUdpCipServerSocket)m_listener;
            listener.BroadcastHostNameAndAddress();
        }

        /// <summary>
        /// User can send the AutoDiscoveryQueryResponse directly to the specified remote client
        /// </summary>
        /// <param name="hostName">The remote client's host name</param>
        /// <param name="flag">The response flag</param>
        /// <param name="id">The control system IP ID</param>
        /// <param name="strFirmwareVersion">The control system firmware version</param>
        public void SendAutoDiscoveryQueryResponse(string hostName, AutoDiscoveryQueryResponseFlag flag, int id, string strFirmwareVersion)
        {
            // A socket carries a host name only after OnAutoDiscoveryQueryEvent has seen a query
            // from that host with MatchIpTableHostName set. Otherwise nothing is sent, and the
            // caller gets no error.
            CnUdpRemoteClientSocket socket = GetSocket(hostName);
            if (socket != null)
            {
                socket.SendAutoDiscoveryQueryResponse(flag, id, strFirmwareVersion);
            }
        }

        /// <summary>
        /// User can initiate the AutoDiscoveryQuery to find the remote devices
        /// </summary>
        public void SendAutoDiscoveryQueryBroadcast()
        {
            var listener = (CnUdpCipServerSocket)m_listener;
            listener.BroadcastAutoDiscoveryQuery();
        }

        /// <summary>
        /// User can send the response to the remote client for the AutoDiscoveryQuery or Resolve HostName query
        /// </summary>
        /// <param name="args">The arguments received from the remote client</param>
        /// <param name="type">The type of the response, e.g. AutoDiscoveryQueryResponse or ResolveHostNameResponse</param>
        public void SendMasterOperationResponse(MasterOperationEventArgs args, UdpCipPacketType type)
        {
            var listener = (CnUdpCipServerSocket)m_listener;
            listener.SendMasterOperationResponse(args, type);
        }

        /// <summary>
        /// Server can query the remote client's IP address according to the specified HostName
        /// </summary>
        /// <param name="strHost">The host name of remote client.</param>
        public void SendHostNameQuery(string strHost)
        {
            var listener = (CnUdpCipServerSocket)m_listener;
            listener.BroadcastHostNameQuery(strHost);
        }
    }
}
