/*
 * Base for client socket collections. Initialize builds a socket of type T, adds it to the
 * collection's list, subscribes OnSocketEvent to its SocketEvent and only then starts the
 * connection, so no event is missed. T must derive from CnTcpClientSocket: the casts use "as", so
 * any other type gives a null and a NullReferenceException.
 */
namespace Crestron.Net.Socket
{
    public abstract class CnTcpClient<T> : CnSocketCollectionTcp<T>, ICnsClient
        where T : new()
    {
        #region Constructors

        virtual public void Initialize(string strIPAddr, int iPort)
        {
            T socket = CreateCnSocketInstance();
            Connect(socket, strIPAddr, iPort);
        }

        protected T CreateCnSocketInstance()
        {
            T socket = new T();

            // update socket list
            UpdateSocketList(socket, true);

            // register socket event
            RegisterSocketEvent(socket);

            // return socket
            return socket;
        }

        protected void Connect(T socket, string strIPAddr, int iPort)
        {
			CnTcpClientSocket s = socket as CnTcpClientSocket;
			s.Initialize(strIPAddr, iPort);
        }

        virtual protected void RegisterSocketEvent<TSocket>(TSocket socket)
        {
			CnTcpClientSocket s = socket as CnTcpClientSocket;
			s.SocketEvent += OnSocketEvent;
        }

        /// <summary>
        /// A Closed event from a socket is reported to the collection as a Disconnected event.
        /// </summary>
        override protected void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            OnDisconnected(sender, new SocketEventArgs(SocketEventType.Disconnected));
        }

		#endregion Constructors
	}
}
