/*
 * Serves UDP clients through one listener socket and keeps one T per remote endpoint. Initialize
 * creates the listener through an overridable factory, subscribes to it, and binds it to the port
 * with no address. AddSocket finds or creates the socket for an endpoint under the list lock, and
 * GetSocket only looks one up. A close event removes the sender from the list.
 */
namespace Crestron.Net.Socket
{
    using Crestron.Net.Protocol;
    using Crestron.Net.Utils;
    using Crestron.Net.Utils.Helpers;
    using System;
    using System.Net;
    using System.Net.Sockets;

    public abstract class CnUdpServer<T> : CnSocketCollection<T>, ICnsServer, IDisposable where T: new()
    {
        protected CnUdpServerSocket m_listener;

        /// <summary>
        /// The base collection is disposed first and the listener after it.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            base.Dispose(bDisposing);
            if (bDisposing && (this.m_listener != null))
            {
                this.m_listener.Dispose();
                this.m_listener = null;
            }
        }

        public virtual void Initialize(int iPort)
        {
            this.m_listener = this.CreateListener();
            this.RegisterSocketEvent();
            this.m_listener.Initialize(null, iPort);
        }

        /// <summary>
        /// Subclasses override this to supply their own listener type; Initialize calls it before
        /// subscribing.
        /// </summary>
        protected virtual CnUdpServerSocket CreateListener()
        {
            return new CnUdpServerSocket();
        }

        protected virtual void RegisterSocketEvent()
        {
            this.m_listener.SocketEvent += new Action<object, SocketEventArgs>(this.OnSocketEvent);
        }

        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            this.UpdateSocketList((T)sender, false);
        }

        /// <summary>
        /// Returns the existing socket when the endpoint's text form matches, without subscribing
        /// to it again. Otherwise it adds a new T inside the lock, then wires events and passes the
        /// endpoint outside the lock, and only when T is a CnUdpRemoteClientSocket. On an
        /// exception, it returns whatever newSocket holds, which is default(T) if creation did not
        /// happen.
        /// </summary>
        protected T AddSocket(IPEndPoint ep)
        {
            T newSocket = default(T);
            try
            {
                lock (this.m_objSyncList)
                {
                    foreach (T local in this)
                    {
                        CnSocket existing = (object)local as CnSocket;
                        if (existing.IpEp.ToString() != ep.ToString())
                        {
                            continue;
                        }
                        return local;
                    }
                    newSocket = new T();
                    base.Add(newSocket);
                    DbgTrace.TraceAlways("Added socket to list, count={0}", new object[] { base.Count });
                }
                CnUdpRemoteClientSocket remoteSocket = (object)newSocket as CnUdpRemoteClientSocket;
                if (remoteSocket != null)
                {
                    remoteSocket.SocketEvent += new Action<object, SocketEventArgs>(this.OnSocketEvent);
                    remoteSocket.OnIpaCreated(ep);
                }
            }
            catch (Exception exception)
            {
                DbgTrace.TraceError("Failed to add socket, err={0}", new object[] { exception.Message.ToString() });
            }
            return newSocket;
        }

        /// <summary>
        /// Matches with IPEndPoint equality, which compares address and port. It returns default(T)
        /// when no socket matches or when the lookup throws.
        /// </summary>
        protected T GetSocket(IPEndPoint ep)
        {
            try
            {
                lock (this.m_objSyncList)
                {
                    if (base.Count > 0)
                    {
                        foreach (T local in this)
                        {
                            CnSocket existing = (object)local as CnSocket;
                            if (object.Equals(existing.IpEp, ep))
                            {
                                return local;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", new object[] { exception.Message.ToString() });
            }
            return default(T);
        }
    }
}
