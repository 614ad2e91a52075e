/*
 * For each Initialize call, creates one socket of type T, adds it to the collection, subscribes to
 * its events and then starts its address resolution. T must be a CnUdpLocalClientSocket, or the
 * casts throw.
 */
using System;
using Crestron.Net.Utils;
using System.Net.Sockets;


namespace Crestron.Net.Socket
{
	/// <summary>
	/// broad cast message - deterministic
	/// </summary>
    public abstract class CnUdpClient<T> : CnSocketCollection<T>, ICnsClient
        where T:new()
    {
        #region ICnsClient Members

		public virtual void Initialize(string strIPAddr, int iPort)
		{
			T socket = new T(); // use generic method new()
			UpdateSocketList(socket, true);
			// Subscribes before Initialize so events raised during the first CreateIpa, such as a
			// DNS failure, already reach OnSocketEvent.
			RegisterSocketEvent(socket);

            CnUdpLocalClientSocket cnSocket = (CnUdpLocalClientSocket)(object)socket;
			cnSocket.Initialize(strIPAddr, iPort);
		}

		protected virtual void RegisterSocketEvent(T socket)
		{
            CnUdpLocalClientSocket cnSocket = (CnUdpLocalClientSocket)(object)socket;
			cnSocket.SocketEvent += new Action<object, SocketEventArgs>(OnSocketEvent);
		}

		private T GetSocket(int iPort)
		{
			return default(T);
		}

		public int Send(byte[] data, int bytes, int iPort)
		{
			return 0;
        }
        #endregion
    }//end of CnUdpClient
}
