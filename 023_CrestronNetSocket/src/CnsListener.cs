using System;
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// Base TCP listener bound to all interfaces. Subclasses implement the accept loop in
	/// BeginAcceptClient.
	/// </summary>
	public abstract class CnsListener : ICnsListener 
	{
		protected	int			m_iPort = 0;
		protected	TcpListener	m_tcpListener = null;
		protected	bool		m_bDisposing = false;

		public int Port
		{
			get { return m_iPort; }
		}
		public bool Disposing { set { m_bDisposing	= value; } }

		/// <summary>
		/// A Listener Socket
		/// </summary>
		public CnsListener() : base() {}

		#region Clean/Release
		public void Dispose()
		{
			// Dispose socket
			Dispose(true);
			// Prevent  finalization code for this object
			// from executing a second time
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			try
			{
				if(bDisposing)
				{
					if(m_tcpListener != null)
					{
						// Set before Stop, so the flag is already true when Stop ends any pending
						// accept.
						m_bDisposing	= true;
						m_tcpListener.Stop();
						m_tcpListener	= null;
					}
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceLocal("Failed to dispose tcp listener, err={0}", ex.Message.ToString());
			}
		}
		#endregion

		#region Listen
		/// <summary>
		/// Start Listening
		/// </summary>
		public virtual void StartListen(int iPort)
		{		
			// The port is recorded even if listening on it fails.
			m_iPort	= iPort;

			// try to listen on our port

			try
			{
				// Create the TCP listener.
				m_tcpListener = new TcpListener(IPAddress.Any, iPort);
				// Start throws SocketException when the port is already taken. That exception is
				// reported below as SetupListenPortFailed.
				m_tcpListener.Start();
				BeginAcceptClient();
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Failed to Start tcp Listener, err={0}", ex.Message.ToString());
				
				// Set this error for the user since we can not listen on that port
				if (SocketEvent != null)
				{
					// Raised only if someone is subscribed. Otherwise the failure is only logged.
					SocketEvent(this, new SocketEventArgs(SocketEventType.SetupListenPortFailed));
				}
			}
		}

		protected void OnConnected(TcpClient client)
		{
			try
			{
				// Raise the event to let the others know that someone has connected to
				// our listening service
				if (SocketEvent != null)
				{
					// The remote address is serialized only for the log line.
					SocketAddress socketAddr = client.Client.RemoteEndPoint.Serialize();
					DbgTrace.TraceAlways("Connected to {0}", socketAddr);
				
					// The sender is the accepted TcpClient, not this listener.
					SocketEvent(client, new SocketEventArgs(SocketEventType.Connected));
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("[CnsListener][OnConnected]Failed to raise connect event, port={0}, err={1}", m_iPort.ToString(), ex.Message.ToString());
				// Forcing the socket closed when the process is busy
				client.Client.Close();
				client.Client = null;
			}
		}

		protected abstract void BeginAcceptClient();
		#endregion
		public event Action<object, SocketEventArgs> SocketEvent;
	}
}
