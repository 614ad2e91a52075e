/*
 * Base for UDP sockets that send to one peer. Once an address exists, OnIpaCreated creates an
 * unbound UdpClient, keeping any existing one, and starts the send queue; disposal closes the
 * client and clears it.
 */
using System.Net.Sockets;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
	public abstract class CnUdpClientSocket : CnUdpSocket
	{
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

        protected override void OnIpaCreated()
        {
            if (m_ipa != null)
            {
                if (m_udpClient == null)
                {
                    m_udpClient = new System.Net.Sockets.UdpClient();
                }
                InitializeSendMsgQueue();
            }
        }
        #endregion/Release
	}
}
