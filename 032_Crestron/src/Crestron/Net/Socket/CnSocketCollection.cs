/*
 * Keeps a lock-guarded list of socket objects that are treated as CnSocket, lets derived classes
 * add, find and remove them by host and port, and routes their status events to overridable
 * handlers. Every list read or change made by these methods takes m_objSyncList, and removal
 * always pairs taking a socket out of the list with disposing it. Incoming socket events enter
 * through OnSocketEvent, which dispatches on the event type: Data events go straight to the public
 * SocketEvent, and the other types go to empty virtual hooks that subclasses fill in. Failures are
 * caught and traced rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Derives from List&lt;T&gt;, so callers can also use the list members directly. Those calls
    /// do not take m_objSyncList, which only the methods below take. Items are cast to CnSocket
    /// with 'as'. A T that is not a CnSocket therefore becomes null, and the resulting exception is
    /// caught and traced by each method.
    /// </summary>
    public class CnSocketCollection<T> : List<T>, IDisposable
    {
        /// <summary>
        /// Raised by RaiseSocketEvent with this collection as sender, not the socket the event came
        /// from.
        /// </summary>
        public event Action<Object, SocketEventArgs> SocketEvent;

        #region Data Members

        /// <summary>
        /// Guards every enumeration and change of the list done by this class. Without it, the
        /// foreach loops below would throw on a concurrent Add or Remove.
        /// </summary>
        protected readonly Object m_objSyncList = new Object();
        protected Int32 m_iPort;

        #endregion

        #region Properties

        internal Int32 Port
        {
            get { return m_iPort; }
            set { m_iPort = value; }
        }

        #endregion

        #region Methods

        #region IDispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes each socket and then empties the list, but leaves this object usable so it can
        /// be filled again afterwards. Nothing is done when bDisposing is false.
        /// </summary>
        protected virtual void Dispose(Boolean bDisposing)
        {
            if (bDisposing)
            {
                // only dispose of the sockets and not the CnSocketCollection class
                // in case the CnSocketCollection class is a shared a singleton
                try
                {
                    lock (m_objSyncList)
                    {
                        // The Count check only skips work: an empty list would skip the loop
                        // anyway, and Clear on it does nothing.
                        if (Count > 0)
                        {
                            foreach (T socket in this)
                            {
                                // dispose of the socket
                                DisposeSocket(socket);
                            }
                        }
                        // clear the list
                        Clear();
                    }
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceLocal("Failed to dispose socket collection, err={0}", ex.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Errors are caught per socket, so one failing Dispose does not stop Dispose(bool) from
        /// reaching the remaining sockets or the Clear call.
        /// </summary>
        private void DisposeSocket<TSocket>(TSocket t)
        {
            try
            {
                var sock = t as CnSocket;
                sock.Dispose();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose socket in collection, err={0}", ex.Message.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Single entry point for adding, and for removing with dispose. With bAdd false the socket
        /// is taken out first and then disposed. If it is not in the list, Remove just returns
        /// false and Dispose still runs. Any exception, including one from Dispose, is logged with
        /// the "add" message whichever direction was asked for.
        /// </summary>
        protected void UpdateSocketList(T socket, Boolean bAdd)
        {
            try
            {
                lock (m_objSyncList)
                {
                    if (bAdd)
                    {
                        Add(socket);
                        DbgTrace.TraceAlways("Added socket to list, count={0}", this.Count);
                    }
                    else
                    {
                        Remove(socket);
                        var sock = socket as CnSocket;
                        sock.Dispose();

                        DbgTrace.TraceAlways("Removed socket from list, count={0}", this.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to add socket to list, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Linear search under the lock that returns the first socket whose IpHost equals strIpAddr
        /// (ordinal string compare) and whose Port equals iPort. It returns default(T), which is
        /// null for reference types, when nothing matches or when a cast fails and the catch is
        /// taken.
        /// </summary>
        protected T GetSocket(string strIpAddr, Int32 iPort)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (T socket in this)
                    {
                        var sock = socket as CnSocket;
                        if (sock.IpHost == strIpAddr && sock.Port == iPort)
                            return socket;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }

            return default(T);
        }

        /// <summary>
        /// Same search matching on host only. With two sockets to one host on different ports, the
        /// one added earlier is returned.
        /// </summary>
        protected T GetSocket(string strIpAddr)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (T socket in this)
                    {
                        var sock = socket as CnSocket;
                        if (sock.IpHost == strIpAddr)
                            return socket;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }

            return default(T);
        }

        /// <summary>
        /// Removes and disposes only the first socket whose host matches.
        /// </summary>
        protected void RemoveSocket(string strIpAddr)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (T socket in this)
                    {
                        var sock = socket as CnSocket;
                        if( sock.IpHost == strIpAddr )
                        {
                            Remove(socket);
                            sock.Dispose();
                            DbgTrace.TraceAlways("Removed socket from list, count={0}", this.Count);
                            // Leaving the loop right after Remove is required, because advancing a
                            // List<T> enumerator after the list has changed throws
                            // InvalidOperationException.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Matches the port through IpEp.Port, whereas GetSocket(string, Int32) compares the Port
        /// property. Only the first match is removed and disposed.
        /// </summary>
        protected void RemoveSocket( string strIpAddr, Int32 iPort )
        {
            try
            {
                lock( m_objSyncList )
                {
                    foreach (T socket in this)
                    {
                        var sock = socket as CnSocket;
                        if( sock.IpHost == strIpAddr && sock.IpEp.Port == iPort )
                        {
                            Remove(socket);
                            sock.Dispose();
                            DbgTrace.TraceAlways("Removed socket from list, count={0}", this.Count);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Looks up by host and port, then removes and disposes through UpdateSocketList. When
        /// nothing matches, default(T) is passed on. For a reference T the cast inside
        /// UpdateSocketList then yields null, and the resulting exception is caught and traced
        /// there, so this method returns quietly.
        /// </summary>
        public void Dispose( String strIPAddr, Int32 iPort )
        {
            try
            {
                // retrieve the associated socket
                T socket = GetSocket(strIPAddr, iPort);

                // dispose of the socket and remove from list
                UpdateSocketList(socket, false);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to shut down socket, err={0}", ex.Message.ToString());
            }
        }
        
        /// <summary>
        /// Removes and disposes the given socket; UpdateSocketList decides what happens when it is
        /// not in the list.
        /// </summary>
        public void Dispose( T socket )
        {
            try
            {
                // dispose of the socket and remove from list
                UpdateSocketList(socket, false);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Exception in Dispose socket, err={0}", ex.Message.ToString());
            }
        }
        
        /// <summary>
        /// The sender argument is not forwarded; subscribers get this collection as sender. An
        /// exception from one subscriber stops later handlers in the invocation list, but it is
        /// caught here and does not reach the caller.
        /// </summary>
        protected virtual void RaiseSocketEvent( object sender, SocketEventArgs args )
        {
            try
            {
                if(SocketEvent != null)
                    SocketEvent(this, args);
            }
            catch( Exception ex )
            {
                DbgTrace.TraceAlways("Failed to raise connect event from tcp client, err={0}", ex.Message.ToString());
            }
        }

        
        /// <summary>
        /// Handler that socket events are wired to. The trace call dereferences sender, so a null
        /// sender ends in the catch without dispatching. Event types not listed in the switch are
        /// ignored.
        /// </summary>
        protected virtual void OnSocketEvent( object sender, SocketEventArgs args )
        {
            try
            {
                DbgTrace.TraceLocal("OnSocketEvent, sender={0}, status={1}", sender.GetType().Name, args.SocketEventType.ToString());

                switch (args.SocketEventType)
                {
                    case SocketEventType.Closed:

                        OnSocketedClosed(sender, args);
                        break;

                    case SocketEventType.Connected:

                        OnConnected(sender, args);
                        break;

                    case SocketEventType.Disconnected:

                        OnDisconnected(sender, args);
                        break;

                    case SocketEventType.Data:

                        // Data is the only type this base class re-raises. Connected and
                        // Disconnected reach subscribers only if a subclass override re-raises
                        // them.
                        RaiseSocketEvent(sender, args);
                        break;

                    case SocketEventType.SetupListenPortFailed:

                        OnListenPortStartFailed(sender, args);
                        break;

                    case SocketEventType.DnsHostNameResolutionFailed:
                        OnDnsHostNameResolutionFailed(sender, args);
                        break;
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError("Failed to proc socket event, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Empty hooks that subclasses override to react to each event type; the base class does
        /// nothing for them.
        /// </summary>
        protected virtual void OnDnsHostNameResolutionFailed(object sender, SocketEventArgs args)
        {
            
        }

        protected virtual void OnSocketedClosed(object sender, SocketEventArgs args)
        {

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

        #endregion

    }
}
