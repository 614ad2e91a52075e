/*
 * Runs a TCP server that accepts clients through a CnTcpListener and keeps one server socket of
 * type T per accepted client. For each accepted TcpClient it creates a T, records the remote
 * endpoint, removes an older socket from the same address, and adds and subscribes the new one. It
 * then applies the secure mode and port, and reports the connection to the base collection. Closed
 * and disconnected events remove the socket from the list, and Send writes raw bytes to a chosen
 * socket. T must be both a CnTcpSocket and a CnTcpServerSocket, or the casts produce null and the
 * calls on it throw.
 */
namespace Crestron.Net.Socket
{
    using Crestron.Net.Protocol;
    using Crestron.Net.Utils;
    using Crestron.Net.Utils.Helpers;
    using System;
    using System.Net;
    using System.Net.Sockets;

    public class CnTcpServer<T> : CnSocketCollectionTcp<T>, ICnsServer, IDisposable where T: new()
    {
        protected CnsListener m_listener;
        private SecureMode m_secureMode;
        private bool m_allowMutliSameIP;

        /// <summary>
        /// The listener is disposed before the base collection, and any exception from either is
        /// traced rather than rethrown.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                if (bDisposing && (this.m_listener != null))
                {
                    this.m_listener.Dispose();
                    this.m_listener = null;
                }
                base.Dispose(bDisposing);
            }
            catch (Exception exception)
            {
                DbgTrace.TraceLocal("Failed to dispose tcp server, err={0}", new object[] { exception.Message.ToString() });
            }
        }

        /// <summary>
        /// The event handler is attached before listening starts, so no accepted connection is
        /// missed.
        /// </summary>
        public virtual void Initialize(int iPort)
        {
            this.m_listener = new CnTcpListener();
            this.m_listener.SocketEvent += new Action<object, SocketEventArgs>(this.OnSocketEvent);
            this.m_listener.StartListen(iPort);
        }

        /// <summary>
        /// The duplicate is removed before the new socket is added, so the new socket is not
        /// removed with it. If the socket's OnConnected leaves the client disconnected, for example
        /// after a failed secure check, the base is not told of the connection.
        /// </summary>
        protected override void OnConnected(object sender, SocketEventArgs args)
        {
            T socket = new T();
            TcpClient client = sender as TcpClient;
            if (client.Client.RemoteEndPoint != null)
            {
                ((object)socket as CnTcpSocket).IpEp = (IPEndPoint)client.Client.RemoteEndPoint;
            }
            this.RemoveDuplicateTcpClientFromList<T>(sender);
            this.UpdateSocketList(socket, true);
            this.RegisterSocketEvent<T>(socket);
            CnTcpServerSocket serverSocket = (object)socket as CnTcpServerSocket;
            serverSocket.SessionSecureMode = this.m_secureMode;
            serverSocket.Port = this.m_listener.Port;
            serverSocket.OnConnected(client);
            if ((client.Client == null) || !client.Client.Connected)
            {
                return;
            }
            // The base handler receives the server socket in CustParam and the socket itself as
            // sender.
            args.CustParam = serverSocket;
            base.OnConnected(serverSocket, args);
        }

        protected virtual void RegisterSocketEvent<TSocket>(TSocket socket)
        {
            CnTcpServerSocket serverSocket = (object)socket as CnTcpServerSocket;
            serverSocket.SocketEvent += new Action<object, SocketEventArgs>(this.OnSocketEvent);
        }

        protected virtual void RemoveDuplicateTcpClientFromList<TSocket>(object sender)
        {
            try
            {
                TcpClient client = sender as TcpClient;
                if (this.AllowMutliSameIP)
                {
                    string strAddr = EThernetHelper.ExtractEndPointIPAddress(client.Client.RemoteEndPoint);
                    int iPort = ((IPEndPoint)client.Client.RemoteEndPoint).Port;
                    this.RemoveSocket(strAddr, iPort);
                }
                else
                {
                    string strIpAddr = EThernetHelper.ExtractEndPointIPAddress(client.Client.RemoteEndPoint);
                    this.RemoveSocket(strIpAddr);
                }
            }
            catch (Exception exception)
            {
                DbgTrace.TraceError("Failed to remove duplicate socket from list, err={0}", new object[] { exception.Message.ToString() });
            }
        }

        /// <summary>
        /// The base is notified first and the socket is removed from the list afterwards.
        /// </summary>
        protected override void OnDisconnected(object sender, SocketEventArgs args)
        {
            base.OnDisconnected(sender, args);
            T socket = (T)sender;
            this.UpdateSocketList(socket, false);
        }

        /// <summary>
        /// A close is handled as a disconnect, and CustParam is carried over into the new event.
        /// </summary>
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            this.OnDisconnected(sender, new SocketEventArgs(SocketEventType.Disconnected, args.CustParam));
        }

        /// <summary>
        /// Any failure, including a target that is not a CnTcpSocket, is traced instead of thrown
        /// to the caller.
        /// </summary>
        public void Send(object target, byte[] data, int iDataLen)
        {
            try
            {
                CnTcpSocket tcpSocket = target as CnTcpSocket;
                tcpSocket.Send(data, iDataLen);
            }
            catch (Exception exception)
            {
                DbgTrace.TraceError("Failed to send binary data to tcp client, err={0}", new object[] { exception.Message.ToString() });
            }
        }

        public SecureMode SecureSession
        {
            get
            {
                return this.m_secureMode;
            }
            set
            {
                this.m_secureMode = value;
            }
        }

        public bool AllowMutliSameIP
        {
            get
            {
                return this.m_allowMutliSameIP;
            }
            set
            {
                this.m_allowMutliSameIP = value;
            }
        }
    }
}
