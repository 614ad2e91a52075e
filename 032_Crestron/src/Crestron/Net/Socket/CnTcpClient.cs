using System;


namespace Crestron.Net.Socket
{
    public interface ICnsClient
    {
        void Initialize( String strIPAddr, Int32 iPort );
        void Dispose();
    }

    /// <summary>
    /// T needs a parameterless constructor and must be a CnTcpClientSocket for Connect and event
    /// registration to work.
    /// </summary>
    public abstract class CnTcpClient<T> : CnSocketCollectionTcp<T>, ICnsClient 
        where T: new()
    {
        #region Data Members

        private SecureMode m_secureMode;

        #endregion

        #region Methods


        /// <summary>
        /// Each call creates and lists a new socket, so calling it twice leaves two sockets in the
        /// collection.
        /// </summary>
        public virtual void Initialize( String strIPAddr, Int32 iPort )
        {
            // create an instance of the client socket class if
            // it doesn't already exist
            T socket = CreateCnSocketInstance();

            // connect the sessioned socket class to the device
            Connect(socket, strIPAddr, iPort);
        }

        /// <summary>
        /// The socket is added to the list before its events are wired, so Dispose reaches it even
        /// if registration fails.
        /// </summary>
        protected T CreateCnSocketInstance()
        {
            //just ignore the warning there is a test for the default to null
            T socket = (default(T) != null) ? default(T) : Activator.CreateInstance<T>();

            // when the constructor returns, add the socket to the list
            UpdateSocketList(socket, true);
  
            //for subclass registers event handler to receive es
            RegisterSocketEvent(socket);

            return socket;
        }

        protected void Connect( T socket, String strIPAddr, Int32 iPort)
        {
            // cast the handle to the client socket
            var clientSocket = socket as CnTcpClientSocket;

            // connect the socket
            clientSocket.Initialize(strIPAddr, iPort);
        }

        protected virtual void RegisterSocketEvent<TSocket>(TSocket socket)
        {
            var clientSocket = socket as CnTcpClientSocket;
            // register to receive a callback when the initialization
            // timer occurs
            clientSocket.SocketEvent += OnSocketEvent;
        }


        /// <summary>
        /// A close is reported to subscribers as Disconnected, keeping the same CustParam.
        /// </summary>
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            OnDisconnected(sender, new SocketEventArgs(SocketEventType.Disconnected, args.CustParam));
        }


        #endregion


        #region Properties

        public SecureMode SecureSession
        {
            get { return m_secureMode; }
            set { m_secureMode = value; }
        }

        #endregion
    }
}
