using System;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// T must derive from CnUdpLocalClientSocket. Initialize and RegisterSocketEvent cast with
	/// "as", and any other type ends in a NullReferenceException.
	/// </summary>
	public abstract class CnUdpClient<T> : CnSocketCollection<T> , ICnsClient
		where T : new()
	{
		/// <summary>
		/// Initialize 
		/// </summary>
		public virtual void Initialize(string strIPAddr, int iPort)
		{
            // The socket is listed and subscribed before its Initialize runs, so events raised
            // during initialization reach OnSocketEvent.
            T socket = Activator.CreateInstance<T>();
            UpdateSocketList(socket, true);
			RegisterSocketEvent(socket);
			(socket as CnUdpLocalClientSocket).Initialize(strIPAddr, iPort);
		}

		/// <summary>
		/// Register socket event, all its children inheriting this class should override this function
		/// </summary>
		/// <param name="socket"></param>
		protected virtual void RegisterSocketEvent(T socket)
		{
			(socket as CnUdpLocalClientSocket).SocketEvent += OnSocketEvent;
		}

		/// <summary>
		/// Get socket based on port number
		/// </summary>
		/// <param name="iPort"></param>
		/// <returns></returns>
		private T GetSocket(int iPort)
		{
			return default(T);
		}

		/// <summary>
		/// Send
		/// </summary>
		/// <param name="data"></param>
		/// <param name="bytes"></param>
		/// <param name="iPort"></param>
		/// <returns></returns>
		public int Send(byte[] data, int bytes, int iPort)
		{
			return 0;
		}
	}
}
