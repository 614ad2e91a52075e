/*
 * Runs a TCP server that keeps one socket object of type T per accepted client. Initialize starts
 * a CnTcpListener and routes its events to OnSocketEvent. OnConnected receives each accepted
 * client, builds a T, evicts older sockets from the same remote, adds the new one to the socket
 * list and hands it the TcpClient. Closed and Disconnected events from a socket remove it from the
 * list again. T must be a CnTcpServerSocket, because OnConnected casts to that type.
 */
using System;

using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public class CnTcpServer<T> : CnSocketCollectionTcp<T>, ICnsServer
        where T:new()
    {
        /// <summary>
        /// Created by Initialize and disposed together with the server.
        /// </summary>
        protected CnsListener m_listener;
        private SecureMode m_secureMode;
        /// <summary>
        /// Chooses how RemoveDuplicateTcpClientFromList matches duplicates: by address and port
        /// when true, by address alone when false.
        /// </summary>
        private bool m_allowMutliSameIP;

        /// <summary>
        /// Exceptions during disposal are logged rather than thrown.
        /// </summary>
        protected override void Dispose (bool bDisposing)
        {
            try
            {
                if(bDisposing)
                {
                    if (m_listener != null)
                    {
                        m_listener.Dispose();
                        m_listener = null;
                    }
                }

                base.Dispose (bDisposing);
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal ("Failed to dispose tcp server, err={0}", e.Message.ToString());
            }
        }

        public virtual void Initialize (int iPort)
        {
            this.m_listener = new CnTcpListener();
            this.m_listener.SocketEvent += this.OnSocketEvent;
            this.m_listener.StartListen(iPort);
        }
        public SecureMode SecureSession
        {
            get
            {
                return m_secureMode;
            }
            set
            {
                m_secureMode = value;
            }

        }
        public bool AllowMutliSameIP
        { 
            get
            {
                return m_allowMutliSameIP;
            }
            set
            {
                m_allowMutliSameIP = value;
            }
        }
        /// <summary>
        /// Order matters here. The secure mode and port are set before serverSocket.OnConnected,
        /// because setting SessionSecureMode creates the secure helper that the connect step
        /// validates. If that step leaves the client closed or not connected, as after a failed
        /// certificate check, the base connected notification is skipped; otherwise the socket is
        /// passed on in CustParam.
        /// </summary>
        protected override void OnConnected(object sender, SocketEventArgs args)
        {
            T socket = new T();

            var tcpClient = sender as System.Net.Sockets.TcpClient;

            if (tcpClient.Client.RemoteEndPoint != null)
            {
                (socket as CnTcpSocket).IpEp = (System.Net.IPEndPoint)tcpClient.Client.RemoteEndPoint;
            }

            RemoveDuplicateTcpClientFromList<T>(sender);

            this.UpdateSocketList(socket, true);
            this.RegisterSocketEvent<T>(socket);

            
            // A T that is not a CnTcpServerSocket becomes null here and throws on the next line.
            CnTcpServerSocket serverSocket = (CnTcpServerSocket)(socket as CnTcpServerSocket);
            serverSocket.SessionSecureMode = m_secureMode;
            serverSocket.Port = m_listener.Port;
            serverSocket.OnConnected(tcpClient);
            if ((tcpClient.Client == null) || !tcpClient.Client.Connected)
            {
                return;
            }
            args.CustParam = serverSocket;
            base.OnConnected(serverSocket, args);
        }
        protected virtual void RegisterSocketEvent<TSocket>(TSocket socket)
        {
            (socket as CnTcpServerSocket).SocketEvent += this.OnSocketEvent;
        }
        /// <summary>
        /// When AllowMutliSameIP is true, only an existing socket with the same address and port is
        /// removed, so several clients from one host can coexist. When false, any socket from the
        /// same address is removed, so a reconnecting host replaces its old entry. Errors are
        /// logged and the new client is still added.
        /// </summary>
        protected virtual void RemoveDuplicateTcpClientFromList<TSocket>(object sender)
        {
            try
            {
                var tcpClient = sender as System.Net.Sockets.TcpClient;

                // Remove duplicate socket object in socket list if any
                if (AllowMutliSameIP)
                {
                    string strNewIP = Helpers.EThernetHelper.ExtractEndPointIPAddress(tcpClient.Client.RemoteEndPoint);

                    int iNewPort = ((System.Net.IPEndPoint)tcpClient.Client.RemoteEndPoint).Port;
                    base.RemoveSocket(strNewIP, iNewPort);
                }
                else
                {
                    string strNewIP = Helpers.EThernetHelper.ExtractEndPointIPAddress(tcpClient.Client.RemoteEndPoint);
                    base.RemoveSocket(strNewIP);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to remove duplicate socket from list, err={0}", e.Message.ToString());
            }
        }
        /// <summary>
        /// The base handles the event first, then the socket is removed from the list; sender must
        /// be a T.
        /// </summary>
        protected override void OnDisconnected(object sender, SocketEventArgs args)
        {
            base.OnDisconnected (sender, args);

            T socket = (T)sender;
            this.UpdateSocketList(socket, false);
        }

        /// <summary>
        /// Turns a Closed event into Disconnected, keeping the original CustParam, so both paths
        /// share the same cleanup.
        /// </summary>
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            OnDisconnected(sender, new SocketEventArgs(SocketEventType.Disconnected, args.CustParam));
        }
        /// <summary>
        /// Errors, including a target that is not a CnTcpSocket, are logged and not rethrown.
        /// </summary>
        public void Send(object target, byte[] data, int iDataLen)
        {
            try
            {
                (target as CnTcpSocket).Send(data, iDataLen);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to send binary data to tcp client, err={0}", e.Message.ToString());
            }
        }
    }
}
