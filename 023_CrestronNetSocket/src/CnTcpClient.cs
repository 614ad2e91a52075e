/*
 * Creates TCP client sockets of type T and connects them, keeping each one in the inherited socket
 * collection. Initialize builds the socket, registers it in the list, hooks its SocketEvent to
 * OnSocketEvent and then connects it. A closed socket is reported as a Disconnected event that
 * keeps the original custom parameter. T must be a CnTcpClientSocket subtype, because Connect and
 * RegisterSocketEvent cast to it.
 */
using System;
using System.Net.Sockets;
using Crestron.Net.Utils;


namespace Crestron.Net.Socket
{
    public abstract class CnTcpClient<T> : CnSocketCollectionTcp<T>, ICnsClient
        where T : new()
    {
        private SecureMode m_secureMode;

        #region Initialize

        /// <summary>
        /// Each call adds another socket to the collection. The event handler is attached before
        /// Connect, so events raised while connecting are not missed.
        /// </summary>
        public virtual void Initialize(string strIPAddr, int iPort)
        {
            T socket = CreateCnSocketInstance();
            Connect(socket, strIPAddr, iPort);
        }

        protected T CreateCnSocketInstance()
        {
            T socket = new T();
            UpdateSocketList(socket, true);
            RegisterSocketEvent<T>(socket);
            return socket;
        }

        protected void Connect(T socket, string strIPAddr, int iPort)
        {
            CnTcpClientSocket socketRef = socket as CnTcpClientSocket;
            socketRef.Initialize(strIPAddr, iPort);
        }

        protected virtual void RegisterSocketEvent<TSocket>(TSocket socket) 
        {
            CnTcpClientSocket socketRef = socket as CnTcpClientSocket;
            socketRef.SocketEvent += new Action<object, SocketEventArgs>(OnSocketEvent);
        }
        #endregion

        /// <summary>
        /// Builds a new args object so listeners see Disconnected rather than the close type, while
        /// CustParam is carried over.
        /// </summary>
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            OnDisconnected(sender, new SocketEventArgs(SocketEventType.Disconnected, args.CustParam));
        }  

        public SecureMode SecureSession
        {
            get { return m_secureMode; }
            set { m_secureMode = value; }
        }
    }
}
