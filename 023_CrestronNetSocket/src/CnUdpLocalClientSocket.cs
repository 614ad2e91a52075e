/*
 * Client socket that sends to a fixed address and port. Initialize resolves the address, and
 * OnIpaCreated then builds the destination endpoint before the base creates the UdpClient and send
 * queue.
 */
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
	public class CnUdpLocalClientSocket : CnUdpClientSocket, ICnSocket
	{
        #region Cleanup/Release
        /// <summary>
        /// Cleanup
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            // DisposeClient runs again after base cleanup; the null checks on m_udpClient skip the
            // second close.
            base.Dispose(bDisposing);
            if (bDisposing)
            {
                DisposeClient();
            }
        }
        #endregion/Release

        #region Initialize
		public void Initialize(string strIPAddr, int iPort)
		{
			CreateIpa(strIPAddr, iPort);
		}

		protected override void OnIpaCreated()
		{
			if (m_ipa != null)
			{
				// m_ipEp must be set before the base starts the send queue, because QueueMsg in
				// CnUdpCipClientSocket addresses every message to it.
				m_ipEp = new IPEndPoint(m_ipa, m_iPort);
				base.OnIpaCreated();
			}
		}
		#endregion Initialize

        #region Socket Close
        internal override void OnSocketBadSend(RetrialTimerInterval reTrialtime)
        {
            RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
            // Reports Closed, then schedules a retry unless disposal is under way.
            if (false == m_bDisposing)
            {
                RestartRetrialTime(reTrialtime, -1);
            }
        }
        #endregion Socket Close

		#region Send
		/// <summary>
		/// Called when sending a message
		/// </summary>
		/// <param name="msg"></param>
		internal override void Send(CnsMsg msg)
		{
			base.Send(msg);
		}
		#endregion Send

	}
}
