/*
 * A generic UDP client built on a socket collection. Initialize creates one socket of type T, adds
 * it to the collection, subscribes to its SocketEvent and starts it with the target address and
 * port.
 */
namespace Crestron.Net.Socket
{
	using System.Net.Sockets;
	using Crestron.Net.Utils;
	using Crestron.Net.Utils.Helpers;

	public abstract class CnUdpClient<T> : CnSocketCollection<T>, ICnsClient
		where T : new()
	{
		public virtual void Initialize(string strIPAddr, int iPort)
		{
			// T is cast to CnUdpLocalClientSocket here and in RegisterSocketEvent. A T that does
			// not derive from it gives null, and the next member access then throws.
			T socketNew = new T();
			UpdateSocketList(socketNew, true);
			// The event subscription is made before the socket is initialized.
			RegisterSocketEvent(socketNew);

			CnUdpLocalClientSocket tClientsocket = socketNew as CnUdpLocalClientSocket;
			tClientsocket.Initialize(strIPAddr, iPort);
		}

		protected virtual void RegisterSocketEvent(T socket)
		{
			CnUdpLocalClientSocket tSocket = socket as CnUdpLocalClientSocket;
			tSocket.SocketEvent += OnSocketEvent;
		}

		private T GetSocket(int iPort)
		{
			T socketTmp = default(T);

			return socketTmp;
		}

		public int Send(byte[] data, int bytes, int iPort)
		{
			return 0;
		}
	}
}
