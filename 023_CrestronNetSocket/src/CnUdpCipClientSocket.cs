using Crestron.Net.Utils;
using Crestron.Net.Utils.Consts;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// Packs mouse and keyboard input and sends it to the endpoint fixed at Initialize.
	/// </summary>
	public class CnUdpCipClientSocket : CnUdpLocalClientSocket
	{
		#region data
		#region Hid session
		/// <summary>
		/// Send left button press
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendLBtnPress(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			// Mouse packets are packed with UdpCipPacketType.Hid. The key packers further down
			// take no packet type.
			byte[] data = CnsPacker.PackLBtnPress(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data, iLen);
		}

		/// <summary>
		/// Send left button release
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] data = CnsPacker.PackLBtnRelease(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data, iLen);
		}

		/// <summary>
		/// Send right button press
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendRBtnPress(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] data = CnsPacker.PackRBtnPress(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data, iLen);
		}

		/// <summary>
		/// Send right button release
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendRBtnRelease(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] data = CnsPacker.PackRBtnRelease(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data, iLen);
		}

		/// <summary>
		/// Send mouse move
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		/// <param name="bAbsolute"></param>
		public void SendMouseMove(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] data = CnsPacker.PackMouseMove(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data, iLen);
		}

		/// <summary>
		/// Send mouse scroll
		/// </summary>
		/// <param name="iZ"></param>
		public void SendMouseScroll(int iZ)
		{
			int iLen = 0;
			byte[] data = CnsPacker.PackMouseScroll(ref iLen, UdpCipPacketType.Hid, iZ);
			QueueMsg(ref data, iLen);
		}

		/// <summary>
		/// Send key down
		/// </summary>
		/// <param name="hidKey"></param>
		/// <param name="hidMod"></param>
		public void SendKeyDown(ushort hidKey, ushort hidMod)
		{
			int iLen = 0;
			byte[] data = CnsPacker.PackKeyDown(ref iLen, hidKey, hidMod);
			QueueMsg(ref data, iLen);
		}

		/// <summary>
		/// send key up
		/// </summary>
		/// <param name="hidKey"></param>
		/// <param name="hidMod"></param>
		public void SendKeyUp(ushort hidKey, ushort hidMod)
		{
			int iLen = 0;
			byte[] data = CnsPacker.PackKeyUp(ref iLen, hidKey, hidMod);
			QueueMsg(ref data, iLen);
		}
		#endregion Hid session
		private void QueueMsg(ref byte[] buf, int iLen)
		{
			// m_ipEp is placed in the message as its destination, and DoSend reads it back from
			// CustParam.
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen, m_ipEp));
		}
		#endregion data
	}
}
