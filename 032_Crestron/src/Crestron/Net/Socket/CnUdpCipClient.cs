/*
 * A UDP client that owns one CIP socket and forwards left-button and mouse-move events to it.
 * Initialize has to run first, because it sets the socket that every Send method uses.
 */
namespace Crestron.Net.Socket
{
	/// <summary>
	/// UDP Client
	/// </summary>
	public class CnUdpCipClient : CnUdpClient<CnUdpCipClientSocket>
	{
		private CnUdpCipClientSocket m_socketClientHid;

		public override void Initialize(string strIPAddr, int iPort)
		{
			base.Initialize(strIPAddr, iPort);

			// The socket that base.Initialize just added sits at index 0 when it is the
			// collection's first socket.
			m_socketClientHid = this[0];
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
	}
}
