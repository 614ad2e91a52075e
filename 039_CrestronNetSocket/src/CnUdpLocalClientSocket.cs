/*
 * Socket created by CnUdpClient. Initialize starts resolution, and on success the endpoint is
 * built from the resolved address and port before the base creates the UdpClient and send queue. A
 * failed send raises Closed and starts the retry cycle.
 */
using System.Net;
using Crestron.Net.Utils.Helpers;
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// user defined udp client to be used in csharp user module or crestron control
	/// </summary>
	public class CnUdpLocalClientSocket : CnUdpClientSocket, ICnSocket
	{
		#region Destructor
		protected override void Dispose(bool bDisposing)
		{
			base.Dispose(bDisposing);
			if (bDisposing)
			{
                DisposeClient();
            }
		}
		#endregion

		#region Methods

		public void Initialize(string strIPAddr, int iPort)
		{
			CreateIpa(strIPAddr, iPort);
		}

		protected override void OnIpaCreated()
		{
			if (m_ipa != null)
			{
                // Set before base.OnIpaCreated so messages queued right after initialization have
                // a destination.
                m_ipEp = new IPEndPoint(m_ipa, m_iPort);

                base.OnIpaCreated();
            }
		}

		internal override void OnSocketBadSend()
		{
            RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed));
			// Returns false without retrying if another ReInitialize already holds the flag.
			base.ReInitialize();
		}

		protected internal override void Send(CnsMsg msg)
		{
			base.Send(msg);
		}
		#endregion
	}
}
