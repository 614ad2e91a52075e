/*
 * Packs mouse press, release and move actions as HID packets with CnsPacker and queues them for
 * the destination endpoint; CnUdpSocket.DoSend then sends them.
 */
namespace Crestron.Net.Socket
{
	/// <summary>
	/// Implements buffer bypass and proxy: client, server, client
	/// </summary>
	public class CnUdpCipClientSocket : CnUdpLocalClientSocket
	{
		public void SendLBtnPress(int iX, int iY, bool bAbsolute)
		{
			byte[] data = CnsPacker.PackLBtnPress(UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data);
		}
		public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
		{
			byte[] data = CnsPacker.PackLBtnRelease(UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data);
		}
		public void SendMouseMove(int iX, int iY, bool bAbsolute)
		{
			byte[] data = CnsPacker.PackMouseMove(UdpCipPacketType.Hid, iX, iY, bAbsolute);
			QueueMsg(ref data);
		}

		private void QueueMsg(ref byte[] buf)
		{
			// Uses m_ipEp as it is when the message is queued, so messages queued before
			// resolution succeeds carry a null endpoint.
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, buf.Length, m_ipEp));
		}
	}
}
