/*
 * A UDP socket that sends to a local endpoint. Initialize resolves the address, and OnIpaCreated
 * builds m_ipEp from m_ipa and m_iPort before the base creates the UdpClient and send queue. A
 * failed send raises Closed and schedules a retry.
 */
namespace Crestron.Net.Socket
{
	using System.Net;
	using System.Net.Sockets;
	using Crestron.Net.Utils;
	using Crestron.Net.Utils.Helpers;

	public class CnUdpLocalClientSocket : CnUdpClientSocket, ICnSocket
	{
		protected override void Dispose(bool bDisposing)
		{
			base.Dispose(bDisposing);
			
			if (bDisposing == true)
			{
				DisposeClient();
			}
		}

		public void Initialize(string strIPAddr, int iPort)
		{
			CreateIpa(strIPAddr, iPort);
		}

		protected override void OnIpaCreated()
		{
			if (m_ipa != null)
			{
				m_ipEp = new IPEndPoint(m_ipa, m_iPort);
				base.OnIpaCreated();
			}
		}

		/// <summary>
		/// Unless disposal is in progress, restarts the retry timer with the given interval. The -1
		/// argument is passed through unchanged.
		/// </summary>
		internal override void OnSocketBadSend(RetrialTimerInterval reTrialtime)
		{
			RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
			
			if (m_bDisposing == false)
			{
				RestartRetrialTime(reTrialtime, -1);
			}
		}

		internal override void Send(CnsMsg msg)
		{
			base.Send(msg);
		}
	}
}
