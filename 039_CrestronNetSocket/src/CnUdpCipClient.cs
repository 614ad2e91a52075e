/*
 * Gives access to one CnUdpCipClientSocket, the first socket the base Initialize creates, and
 * forwards mouse button and move calls to it.
 */
namespace Crestron.Net.Socket
{
	public class CnUdpCipClient: CnUdpClient<CnUdpCipClientSocket>
	{
		#region Members
		private CnUdpCipClientSocket m_socketClientHid;

		#endregion

		public override void Initialize(string strIPAddr, int iPort)
		{
			base.Initialize(strIPAddr, iPort);
			// Index 0 is the first socket ever added; another Initialize adds a socket but this
			// field keeps the first.
			m_socketClientHid = base[0];
		}

		public void SendLBtnPress(int iX, int iY, bool bAbsolute)
		{
			m_socketClientHid.SendLBtnPress(iX, iY, bAbsolute);
		}
		public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
		{
			m_socketClientHid.SendLBtnRelease(iX, iY, bAbsolute);
		}
		public void SendMouseMove(int iX, int iY, bool bAbsolute)
		{
			m_socketClientHid.SendMouseMove(iX, iY, bAbsolute);
		}
	}// end of Cn Hid Client
}
