/*
 * Accepts TCP connections through a CnTcpListener and keeps one T per connected client in the
 * inherited collection, with listener and per-client events wired to the inherited OnSocketEvent.
 * When OnConnected gets an accepted TcpClient as sender, it drops any older socket for the same
 * remote address, then adds and subscribes a new T, gives it the client and raises the connect
 * event for it. T must derive from CnTcpServerSocket, because the casts here otherwise give null.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;

using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
	public class CnTcpServer<T> : CnSocketCollectionTcp<T>, ICnsServer, IDisposable where T : new()
    {
		protected CnsListener m_listener;

		//==================================================================================
		protected override void Dispose(bool bDisposing)
		{
			try
			{
                // The listener is disposed first, so its accept loop stops re-arming before the
                // base class tears down the client list; errors are logged and swallowed.
                if (bDisposing && m_listener != null)
                {
                    m_listener.Dispose();
                    m_listener = null;
                }
                base.Dispose(bDisposing);
			}
			catch (Exception ex)
			{
                CnsDbg.TraceLocal("Failed to dispose tcp server, err={0}", ex.Message.ToString());
			}
		}
		//==================================================================================
		public virtual void Initialize(int iPort)
		{		
			m_listener = new CnTcpListener();
            // Subscribe before StartListen, which begins accepting at once, so no early connection
            // is missed.
            m_listener.SocketEvent += new Action<object, SocketEventArgs>(OnSocketEvent);
			m_listener.StartListen(iPort);
		}
		//==================================================================================
		protected override void OnConnected(object sender, SocketEventArgs args)
		{			
			T socket = new T();			

            RemoveDuplicateTcpClientFromList<T>(sender);			

			UpdateSocketList(socket, true);
			RegisterSocketEvent(socket);

			CnTcpServerSocket newSocket = socket as CnTcpServerSocket;
			TcpClient client = sender as TcpClient;
			newSocket.Port = m_listener.Port;

            newSocket.OnConnected(client);

			// The collection event then carries the new socket, not the raw TcpClient, both as
			// sender and in CustParam.
			args.CustParam = newSocket;
			base.OnConnected(newSocket, args);
		}
		//==================================================================================
        protected virtual void RegisterSocketEvent<TSocket>(TSocket socket)
		{
			CnTcpServerSocket cnSocket = socket as CnTcpServerSocket;			
			cnSocket.SocketEvent += new Action<object, SocketEventArgs>(OnSocketEvent);
		}
		//==================================================================================
		// attempt to remove socket with same remote ip address as new connection
		protected virtual void RemoveDuplicateTcpClientFromList<TSocket>(object sender)
		{
			try
			{
				TcpClient client = sender as TcpClient;

				string strRemote = EThernetHelper.ExtractEndPointIPAddress(client.Client.RemoteEndPoint);
				RemoveSocket(strRemote);
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to remove duplicate socket from list, err={0}", ex.Message.ToString());
			}
		}
		//==================================================================================
		protected override void OnDisconnected(object sender, SocketEventArgs args)
		{	
			// Handlers run while the socket is still in the list; it is removed only afterwards.
			base.OnDisconnected(sender, args);

			T socket = (T)sender;
			UpdateSocketList(socket, false);
		}
        //==================================================================================
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            OnDisconnected(sender, new SocketEventArgs(SocketEventType.Disconnected));
        }
		//==================================================================================
		public void Send(object target, byte[] data, int iDataLen)
		{
			try
			{
				// A target that is not a CnTcpSocket, or a failed send, is logged and not
				// rethrown, so callers get no error signal.
				CnTcpSocket tcpSocket = target as CnTcpSocket;
				tcpSocket.Send(data, iDataLen);
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to send binary data to tcp client, err={0}", ex.Message.ToString());
			}
		}
	}
}
