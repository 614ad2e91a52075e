/*
 * Adds the UdpClient lifecycle to the base socket. A successful resolution creates the client and
 * the send queue, and DisposeClient closes it, including each time ReInitialize runs during
 * retries.
 */
using System.Net.Sockets;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Abtract udp client 
    /// </summary>
    public abstract class CnUdpClientSocket: CnUdpSocket
    {
        #region Destructor/Constructor
        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // Closes the transport before base.Dispose stops the timer and releases the
                // parser.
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
                // Nulled so the next OnIpaCreated builds a fresh UdpClient.
                m_udpClient = null;
            }
        }
        #endregion

        #region Method
        protected override void OnIpaCreated()
        {
            if (m_ipa != null)
            {
                // Reuses an existing client; after a retry's DisposeClient it is null and gets
                // rebuilt.
                if (m_udpClient == null)
                    m_udpClient = new UdpClient();

                // init send msg queue
                InitializeSendMsgQueue();
            }
        }
        #endregion
    }// end of CnUdpClientSocket
}
