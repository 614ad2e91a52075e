using System.Net.Sockets;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// Client holding a single socket for mouse input.
	/// </summary>
	public class CnUdpCipClient : CnUdpClient<CnUdpCipClientSocket>
	{
		private CnUdpCipClientSocket m_socketClientHid = null;

		/// <summary>
		/// Initialize for CIP session
		/// </summary>
		/// <param name="strIPAddr"></param>
		/// <param name="iPort"></param>
		public override void Initialize(string strIPAddr, int iPort)
		{
			base.Initialize(strIPAddr, iPort); 
			// this[0] is the socket that base.Initialize just added. Calling the input methods
			// before Initialize throws NullReferenceException.
			m_socketClientHid = this[0];
		}


		#region Hid session
		/// <summary>
		/// Send left button press
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendLBtnPress(int iX, int iY, bool bAbsolute)
		{
			m_socketClientHid.SendLBtnPress(iX, iY, bAbsolute);
		}

		/// <summary>
		/// Send left button release
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
		{
			m_socketClientHid.SendLBtnRelease(iX, iY, bAbsolute);
		}

		/// <summary>
		/// Send mouse move
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendMouseMove(int iX, int iY, bool bAbsolute)
		{
			m_socketClientHid.SendMouseMove(iX, iY, bAbsolute);
		}
		#endregion Hid session
	}
}
