/*
 * Base for TCP listeners. StartListen binds a TcpListener to every local interface on the given
 * port, starts it and lets the subclass arm its accept loop. Accepted clients are announced
 * through SocketEvent, with the TcpClient as sender. m_bDisposing tells that loop to stop
 * re-arming.
 */
#define TRACE
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
	public abstract class CnsListener : ICnsListener, IDisposable
	{
		public event Action<Object, SocketEventArgs> SocketEvent;

		protected int m_iPort;
		protected TcpListener m_tcpListener;
		protected bool m_bDisposing;

        public int Port { get { return m_iPort; } }
        public bool Disposing { set { m_bDisposing = value; } }
		//==================================================================================
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		//==================================================================================
		protected virtual void Dispose(bool bDisposing)
		{
			try
			{
				if (bDisposing && m_tcpListener != null)
				{
					// The flag is set before Stop because stopping completes the pending accept,
					// and that callback must not re-arm.
					m_bDisposing = true;
					m_tcpListener.Stop();
                    m_tcpListener = null;
				}
			}
			catch (Exception ex)
			{
                CnsDbg.TraceLocal("Failed to dispose tcp listener, err={0}", ex.Message.ToString());
			}
		}
		 //==================================================================================
		public virtual void StartListen(int iPort)
		{
			m_iPort = iPort;

			try
			{
                // start listen on all network interfaces

                m_tcpListener = new TcpListener(IPAddress.Any, iPort);
				m_tcpListener.Start();

				BeginAcceptClient();
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to Start tcp Listener, err={0}", ex.Message.ToString());
                // The exception is rethrown after logging, so a port already in use makes
                // Initialize fail instead of leaving a silent server.
                throw;
			}
		}
		//==================================================================================
		protected abstract void BeginAcceptClient();
		//==================================================================================
		protected void OnConnected(TcpClient client)
		{
			try
			{
				// The event is raised only when a handler is attached. A handler exception is
				// logged with the port and not passed to the accept loop.
				if (SocketEvent != null)
				{					
					CnsDbg.TraceAlways(TraceEventType.Information, "Connected to {0}", client.Client.RemoteEndPoint.Serialize().ToString());
					SocketEvent.Invoke(client, new SocketEventArgs(SocketEventType.Connected));
				}
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to raise connect event, port={0}, err={1}", m_iPort, ex.Message.ToString());
			}
		}
	}
}
