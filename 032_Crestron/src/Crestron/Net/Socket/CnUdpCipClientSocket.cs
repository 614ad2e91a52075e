/*
 * Turns mouse and keyboard input into HID packets sent over UDP. Each Send method packs a buffer
 * with CnsPacker, which also returns the valid length in iLen. QueueMsg then wraps the first iLen
 * bytes into a CnsMsg addressed to m_ipEp and passes it to the base Send.
 */
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
	public class CnUdpCipClientSocket : CnUdpLocalClientSocket
	{
		/// <summary>
		/// iX and iY are passed to the packer together with bAbsolute. Only the packer decides how
		/// bAbsolute affects the coordinates.
		/// </summary>
		public void SendLBtnPress(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackLBtnPress(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref buf, iLen);
		}

		public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackLBtnRelease(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref buf, iLen);
		}

		public void SendRBtnPress(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackRBtnPress(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref buf, iLen);
		}

		public void SendRBtnRelease(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackRBtnRelease(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref buf, iLen);
		}

		public void SendMouseMove(int iX, int iY, bool bAbsolute)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackMouseMove(ref iLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref buf, iLen);
		}

		/// <summary>
		/// Key events pass no packet type to the packer, unlike the mouse methods, which all pass
		/// UdpCipPacketType.Hid.
		/// </summary>
		public void SendKeyDown(ushort hidKey, ushort hidMod)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackKeyDown(ref iLen, hidKey, hidMod);
			QueueMsg(ref buf, iLen);
		}

		public void SendKeyUp(ushort hidKey, ushort hidMod)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackKeyUp(ref iLen, hidKey, hidMod);
			QueueMsg(ref buf, iLen);
		}

		////////////////////////////////////////////////////////////////////////////
		// Internal function: Cns message queue
		////////////////////////////////////////////////////////////////////////////
		private void QueueMsg(ref byte[]buf, int iLen)
		{
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen, m_ipEp));
		}
	
	}
}
