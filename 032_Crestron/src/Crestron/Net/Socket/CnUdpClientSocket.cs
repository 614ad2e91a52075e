/*
 * Base class for UDP client sockets that owns a UdpClient. The UdpClient is created once an
 * address exists, and is closed and released when the socket is disposed.
 */
namespace Crestron.Net.Socket
{
	using System.Net.Sockets;
	using Crestron.Net.Utils;

	public abstract class CnUdpClientSocket : CnUdpSocket
	{
		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing == true)
			{
				DisposeClient();
			}

			base.Dispose(bDisposing);
		}

		/// <summary>
		/// Sets m_udpClient to null after closing it. Because of the null check, a repeated call
		/// does nothing to the closed client.
		/// </summary>
		protected override void DisposeClient()
		{
			base.DisposeClient();

			if (m_udpClient != null)
			{
				m_udpClient.Close();
				m_udpClient = null;
			}
		}

		#region Override base functions

		/// <summary>
		/// Does nothing until m_ipa is set. An existing UdpClient is reused, and the send queue is
		/// set up after the client exists.
		/// </summary>
		protected override void OnIpaCreated()
		{
			if (m_ipa != null)
			{
				if (m_udpClient == null) m_udpClient = new UdpClient();
				InitializeSendMsgQueue();
			}
		}

		#endregion
	}
}
