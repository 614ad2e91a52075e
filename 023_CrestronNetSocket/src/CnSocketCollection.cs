/*
 * Keeps a lock-guarded list of sockets, each treated as a CnSocket, and disposes members as they
 * leave the list. Derived servers and clients add sockets through UpdateSocketList and look them
 * up by host string, optionally with a port. A socket leaves either through UpdateSocketList,
 * which raises Disconnected and then disposes it, or through RemoveSocket, which disposes it
 * without an event. Socket events reaching OnSocketEvent are routed by type to overridable hooks,
 * and Data events go straight out through this collection's SocketEvent.
 */
using System;
using System.Collections.Generic;

using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Every list change and lookup here takes m_objSyncList; outside code that enumerates the list
    /// directly should take ListLock as well.
    /// </summary>
    public class CnSocketCollection<T> : List<T>, IDisposable
    {
        protected readonly object m_objSyncList = new object();

        protected int m_iPort;

        public event Action<object, SocketEventArgs> SocketEvent;

        internal int Port
        {
            get
            {
                return m_iPort;
            }
            set
            {
                m_iPort = value;
            }
        }

        /// <summary>
        /// Exposes the collection's own lock, so outside code can hold it while it enumerates or
        /// changes the list.
        /// </summary>
        public object ListLock
        {
            get
            {
                return m_objSyncList;
            }
        }

        public CnSocketCollection()
        {
        }

        // IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every member and then empties the list, all under the lock. DisposeSocket
        /// traces a member that fails, and the loop moves on to the rest.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                try
                {
                    lock (m_objSyncList)
                    {
                        if (this.Count > 0)
                        {
                            foreach (T item in this)
                            {
                                DisposeSocket(item);
                            }
                        }
                        Clear();
                    }
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceLocal("Failed to dispose socket collection, err={0}",
                        ex.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Casts with as, so an item that is not a CnSocket becomes null; the resulting exception
        /// is traced, not thrown.
        /// </summary>
        private void DisposeSocket<TSocket>(TSocket t)
        {
            try
            {
                (t as CnSocket).Dispose();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose socket in collection, err={0}",
                    ex.Message.ToString());
            }
        }

        /// <summary>
        /// Adding sets the socket's ConnectionID from its endpoint, so IpEp must already be set.
        /// Removing raises Disconnected and then disposes the socket. Both run inside the lock, so
        /// event handlers run while it is held.
        /// </summary>
        protected void UpdateSocketList(T socket, bool bAdd)
        {
            try
            {
                lock (m_objSyncList)
                {
                    if (bAdd)
                    {
                        Add(socket);

                        CnSocket cnSocket = socket as CnSocket;
                        cnSocket.ConnectionID = cnSocket.IpEp.ToString();

                        DbgTrace.TraceAlways
                        (
                            "[UpdateSocketList] Added socket to list, count={0}",
                            Count
                        );
                    }
                    else
                    {
                        Remove(socket);

                        // RaiseSocketEvent below always sends the collection as sender, so
                        // listeners do not receive the removed socket.
                        RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Disconnected));

                        CnSocket cnSocket = socket as CnSocket;
                        DbgTrace.TraceAlways
                        (
                            "[UpdateSocketList][RemoveSocket] Removed [Disconnected] socket from list IP-Port={0}  count={1}",
                            cnSocket.IpEp, Count
                        );

                        cnSocket.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to add socket to list, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Compares the stored host string exactly and case-sensitively, plus the Port property.
        /// Returns the first match, or default(T), which is null for reference types, when nothing
        /// matches or an exception occurs.
        /// </summary>
        protected T GetSocket(string strIpAddr, int iPort)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (T t in this)
                    {
                        CnSocket cnSocket = t as CnSocket;
                        if (cnSocket.IpHost == strIpAddr && cnSocket.Port == iPort)
                        {
                            return t;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}",
                    ex.Message.ToString());
            }

            return default(T);
        }

        /// <summary>
        /// Ignores the port and returns the earliest-added socket on that host, even if the host
        /// has several connections.
        /// </summary>
        protected T GetSocket(string strIpAddr)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (T t in this)
                    {
                        CnSocket cnSocket = t as CnSocket;
                        if (cnSocket.IpHost == strIpAddr)
                        {
                            return t;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}",
                    ex.Message.ToString());
            }

            return default(T);
        }

        //ea = Embedded Authentication: IPID for AV Controller (0x12), to find and remove the current port
        protected void RemoveSocket(string strIpAddr)
        {
            try
            {
                lock (m_objSyncList)
                {
                    //Query the list, to find socket object to delete, erase it from the List
                    foreach (T t in this)
                    {
                        CnSocket cnSocket = t as CnSocket;
                        // Removes only the first socket on that host and raises no Disconnected
                        // event. The break is required: the list has just changed, and continuing
                        // the foreach would throw InvalidOperationException.
                        if (cnSocket.IpHost == strIpAddr)
                        {
                            DbgTrace.TraceAlways("[RemoveSocket] Removed socket from list IP={0} , count={1}", strIpAddr, Count);

                            Remove(t);
                            cnSocket.Dispose();

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}",
                    ex.Message.ToString());
            }
        }

        protected void RemoveSocket(string strIpAddr, int iPort)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (T t in this)
                    {
                        CnSocket cnSocket = t as CnSocket;
                        // Matches on IpEp.Port, the endpoint's port, whereas GetSocket compares
                        // the Port property.
                        if (cnSocket.IpHost == strIpAddr && cnSocket.IpEp.Port == iPort)
                        {
                            DbgTrace.TraceAlways("[RemoveSocket] Removed socket from list IP={0} port={1}, count={2}", strIpAddr, iPort, Count);

                            Remove(t);
                            cnSocket.Dispose();

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}",
                    ex.Message.ToString());
            }
        }

        /// <summary>
        /// Looks the socket up by host and port, then removes it through UpdateSocketList, so
        /// listeners get Disconnected before the socket is disposed.
        /// </summary>
        public void Dispose(string strIPAddr, int iPort)
        {
            try
            {
                T socket = GetSocket(strIPAddr, iPort);

                UpdateSocketList(socket, false);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to shut down socket, err={0}",
                    ex.Message.ToString());
            }
        }

        public void Dispose(T socket)
        {
            try
            {
                UpdateSocketList(socket, false);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Exception in Dispose socket, err={0}",
                    ex.Message.ToString());
            }
        }

        /// <summary>
        /// Invokes handlers with this collection as sender and drops the sender argument. Handler
        /// exceptions are traced and swallowed.
        /// </summary>
        protected virtual void RaiseSocketEvent(object sender, SocketEventArgs args)
        {
            try
            {
                if (SocketEvent != null)
                    SocketEvent(this, args);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Failed to raise connect event from tcp client, err={0}",
                    ex.Message.ToString());
            }
        }

        /// <summary>
        /// Connected, Disconnected, Closed, listen-port failures and DNS failures go to virtual
        /// hooks; Data is forwarded unchanged; any other type is ignored. If a hook throws,
        /// OnSocketedClosed runs as a fallback.
        /// </summary>
        protected virtual void OnSocketEvent(object sender, SocketEventArgs args)
        {
            DbgTrace.TraceAlways("[OnSocketEvent] ");

            //this try...catch clause catches exceptions during OnSocketedClosed()
            //power subsystem shutdown randomly when Tcp Server socket being closed
            try
            {
                switch (args.SocketEventType)
                {
                    case SocketEventType.Closed:
                        DbgTrace.TraceAlways("[OnSocketEvent] SocketEventType.Closed");
                        OnSocketedClosed(sender, args);
                        break;
                    case SocketEventType.Connected:
                        DbgTrace.TraceAlways("[OnSocketEvent] SocketEventType.Connected");
                        OnConnected(sender, args);
                        break;
                    case SocketEventType.Disconnected:
                        DbgTrace.TraceAlways("[OnSocketEvent] SocketEventType.Disconnected");
                        OnDisconnected(sender, args);
                        break;
                    case SocketEventType.Data:
                        DbgTrace.TraceAlways("[OnSocketEvent] SocketEventType.Data");
                        RaiseSocketEvent(sender, args);
                        break;

                    //task#120651 - Control Subsystem dropping connection after 4m20s when not communicating
                    case SocketEventType.SetupListenPortFailed:
                        DbgTrace.TraceAlways("[OnSocketEvent] SocketEventType.SetupListenPortFailed:");
                        OnListenPortStartFailed(sender, args);
                        break;

                    case SocketEventType.DnsHostNameResolutionFailed:
                        DbgTrace.TraceAlways("[OnSocketEvent] SocketEventType.DnsHostNameResolutionFailed");
                        OnDnsHostNameResolutionFailed(sender, args);
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[OnSocketEvent] Failed to proc socket event, err={0}", ex.Message.ToString());
                OnSocketedClosed(sender, args);
                DbgTrace.TraceAlways("[OnSocketEvent] Failed to proc socket event Socketed Closed ");
            }
        }
        /// <summary>
        /// The default hooks do nothing; a derived collection overrides the ones it needs.
        /// </summary>
        protected virtual void OnDnsHostNameResolutionFailed(object sender, SocketEventArgs args)
        {
            return;
        }
        protected virtual void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            return;
        }

        protected virtual void OnConnected(object sender, SocketEventArgs args)
        {
        }

        protected virtual void OnDisconnected(object sender, SocketEventArgs args)
        {
        }

        protected virtual void OnListenPortStartFailed(object sender, SocketEventArgs args)
        {
        }
    }
}
