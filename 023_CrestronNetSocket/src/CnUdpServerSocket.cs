using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Consts;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// UDP socket bound to any local address on one port, with broadcast enabled. Every received
	/// datagram goes to ParsePacket.
	/// </summary>
	public class CnUdpServerSocket : CnUdpSocket, ICnSocket
	{
        protected   IPEndPoint      m_ipEpBroadcast;  // broadcast endpoint on the listening port
        #region Cleanup/Release
		/// <summary>
		/// Cleanup
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				DisposeClient();
			}
			base.Dispose(bDisposing);
		}

		protected override void DisposeClient()
		{
			base.DisposeClient();
			if (m_udpClient != null)
			{
				m_udpClient.Close();
				m_udpClient = null;
			}
		}
		#endregion/Release

		#region Initialize
		/// <summary>
		/// Initialize 
		/// </summary>
		public void Initialize(string strIPAddr, int iPort)
		{
			// strIPAddr is not used. The socket always binds to IPAddress.Any.
			DbgTrace.TraceAlways("Initializing, module={0}, threadId={1}", GetType().Name, Thread.CurrentThread.ManagedThreadId);
			try
			{
				m_ipEpBroadcast = new IPEndPoint(IPAddress.Broadcast, iPort);

				IPEndPoint ipep = new IPEndPoint(IPAddress.Any, iPort);
				// Throws SocketException if the port is already bound. The exception is logged
				// below and rethrown; m_udpClient stays null and receiving never starts.
				m_udpClient = new UdpClient(ipep);
				m_ipEp = ipep;
				// Needed for sends to m_ipEpBroadcast. Without it, the socket refuses broadcast
				// sends.
				m_udpClient.EnableBroadcast = true; 

				// m_ipEp was assigned just above, so the null check in OnIpaCreated passes.
				OnIpaCreated();
			}
			catch (ArgumentOutOfRangeException ex)
			{
				DbgTrace.TraceError("Failed to Start UDP Listen - port out of range, err={0}", ex.Message.ToString());
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Failed to Start UDP Listen, err={0}", ex.Message.ToString());
				throw;
			}    
		}

		protected override void OnIpaCreated()
		{
			if (m_ipEp != null)
			{
                // Both queues exist before the first BeginReceive.
                InitializeDispatchMsgQueue();
				InitializeSendMsgQueue();
				DbgTrace.TraceLocal("Begin udp receive, time={0}, threadId={1}", DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);
				BeginReceive();
			}
		}
		#endregion Initialize

		#region Receive
		internal void BeginReceive()
		{
			DbgTrace.TraceLocal("Begin udp receive, time={0}, threadId={1}", DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);
			m_udpClient.BeginReceive(new AsyncCallback(EndReceive), m_udpClient);
		}

		/// <summary>
		/// End receive
		/// </summary>
		/// <param name="asyn"></param>
		private void EndReceive(IAsyncResult asyn)
		{
			try
			{
				// AsyncState is the UdpClient passed to BeginReceive.
				UdpClient client = (UdpClient)asyn.AsyncState;
				IPEndPoint ep = null;
    
				// ep is filled in with the sender's endpoint.
				byte[] data = client.EndReceive(asyn, ref ep);
				DbgTrace.TraceLocal("End udp receive, addr={0}, port={1}", ep.Address.ToString(), ep.Port);

				OnData(data, ep);
				data = null;
				// Receive is re-armed only after OnData returns, so datagrams are handled one at a
				// time. A socket error re-arms it below; any other exception before this line ends
				// the receive loop for good, for example ObjectDisposedException after Close.
				BeginReceive();
			}
			catch (ObjectDisposedException ex)
			{
				DbgTrace.TraceError("Failed to retrieve udp data - System.ObjectDisposedException, err={0}", ex.Message.ToString());
			}
			catch (SocketException ex)
			{
				DbgTrace.TraceError("Failed to retrieve udp data - System.Net.Sockets.SocketException, err={0}", ex.Message.ToString());
				try
				{
					BeginReceive();
				}
				catch (Exception exRearm)
				{
					DbgTrace.TraceError("Failed to restart udp receive, err={0}", exRearm.Message.ToString());
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Failed to retrieve udp data - System.Exception, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// On data
		/// </summary>
		/// <param name="data"></param>
		internal void OnData(byte[] data, IPEndPoint ep)
		{
			try
			{
                // Parser exceptions are caught here so that EndReceive still re-arms the receive.
                ParsePacket(data, ep);
			}
			catch(Exception ex)
			{
				DbgTrace.TraceError("Failed to parse udp data, err={0}", ex.Message.ToString());
			}
		}

        /// <summary>
        /// No-op by default. Subclasses decode the datagram, and ep identifies the sender.
        /// </summary>
        protected virtual void ParsePacket(byte[] data, IPEndPoint ep)
        {
        }
		#endregion
	}
}
