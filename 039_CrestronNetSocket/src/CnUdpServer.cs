/*
 * Base for UDP servers: one CnUdpServerSocket listener, made by an overridable factory, plus the
 * inherited collection holding one T per remote endpoint. Initialize lets a subclass supply the
 * listener and attach handlers before m_listener.Initialize is called with the port. AddSocket
 * finds or creates the entry for an endpoint under m_objSyncList, GetSocket only finds it, and a
 * closed socket is removed from the list.
 */
#define TRACE
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
    public abstract class CnUdpServer<T> : CnSocketCollection<T>, ICnsServer, IDisposable where T : new()
    {
        protected CnUdpServerSocket m_listener;

        protected override void Dispose(bool bDisposing)
        {
            // Unlike the TCP server, the base tears down the list before the listener is disposed.
            base.Dispose(bDisposing);
            if (bDisposing && m_listener != null)
            {
                m_listener.Dispose();
                m_listener = null;
            }
        }
        //==================================================================================
        public virtual void Initialize(int iPort)
        {
            m_listener = CreateListener();
            // Order matters: overrides of RegisterSocketEvent cast m_listener, so it must already
            // exist, and handlers are attached before Initialize(null, iPort) runs.
            RegisterSocketEvent();			
            m_listener.Initialize(null, iPort);
        }
        //==================================================================================
        protected virtual CnUdpServerSocket CreateListener()
        {
            return new CnUdpServerSocket();
        }
        //==================================================================================
        protected virtual void RegisterSocketEvent()
        {
            m_listener.SocketEvent += new Action<object, SocketEventArgs>(OnSocketEvent);
        }
        //==================================================================================
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            UpdateSocketList((T)sender, false);
        }
        //==================================================================================
        protected T AddSocket(IPEndPoint ep)
        {
            T socket = default(T);

            try
            {
                // find existing socket
                lock (m_objSyncList)
                {
                    foreach (T t in this)
                    {
                        CnSocket sock = t as CnSocket;

                        if (sock.IpEp.ToString() == ep.ToString())
                            return t;
                    }

                    // Creating and adding inside the lock keeps two concurrent calls for the same
                    // endpoint from both adding a socket.
                    socket = new T();
                    this.Add(socket);

                    CnsDbg.TraceAlways(TraceEventType.Verbose, "Added socket to list, count={0}", this.Count);
                }

                // initialize client object
                CnUdpRemoteClientSocket udpSocket = socket as CnUdpRemoteClientSocket;
                // Only CnUdpRemoteClientSocket entries get the event subscription and endpoint
                // setup. On failure the result is default(T), or the socket already added if the
                // error came later.
                if (udpSocket != null)
                {
                    udpSocket.SocketEvent += new Action<object, SocketEventArgs>(OnSocketEvent);
                    udpSocket.OnIpaCreated(ep);
                }
            }
            catch (Exception ex)
            {
                CnsDbg.TraceLocal("Failed to add socket, err={0}", ex.Message.ToString());
            }

            return socket;
        }
        //==================================================================================
        protected T GetSocket(IPEndPoint ep)
        {
            try
            {
                lock (m_objSyncList)
                {
                    if (this.Count > 0)
                    {
                        foreach (T socket in this)
                        {
                            CnSocket t = socket as CnSocket;

                            // IPEndPoint equality compares address and port, and object.Equals
                            // also accepts a null IpEp.
                            if (object.Equals(t.IpEp, ep))
                                return socket;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }

            return default(T);
        }
    }
}
