/*
 * Runs a TCP client that sends mouse button, mouse move and key input as packed byte arrays.
 * ParsePacket reports Ok without moving the index, so incoming data is not interpreted. Each base
 * heartbeat tick sends a UDP CIP heartbeat packet through the same path, without tracking missed
 * responses.
 */
namespace Crestron.Net.Socket
{
    public class CnTcpHidClientSocket : CnTcpClientSocket
    {
        #region from Socket

        protected override ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            return ParseResult.Ok;
        }

        #endregion

        #region api for client side 
        public void SendLBtnPress(int iX, int iY, bool bAbsolute) {
            byte[] buf = CnsPacker.PackLBtnPress(
                UdpCipPacketType.Hid, iX, iY, bAbsolute);
            this.QueueMsg(ref buf);
        }
        public void SendLBtnRelease(int iX, int iY, bool bAbsolute) {
            byte[] buf = CnsPacker.PackLBtnRelease(
                UdpCipPacketType.Hid, iX, iY, bAbsolute);
            this.QueueMsg(ref buf);
        }
        public void SendMouseMove(int iX, int iY, bool bAbsolute) {
            byte[] buf = CnsPacker.PackMouseMove(
                UdpCipPacketType.Hid, iX, iY, bAbsolute);
            this.QueueMsg(ref buf);
        }

        /// <summary>
        /// The whole array, buf.Length bytes, is wrapped as a data message and passed straight to
        /// Send.
        /// </summary>
        private void QueueMsg(ref byte[] buf)
        {
            CnsMsg pMsg = CnsHelper.ConvertByteArrayToCnsMsg(buf, buf.Length);
            this.Send(pMsg);
        }
        public void SendKeyDown(ushort vk, ushort mod)
        {
            byte [] buf = CnsPacker.PackKeyDown(vk, mod);
            this.QueueMsg(ref buf);
        }
        public void SendKeyUp(ushort vk, ushort mod)
        {
            byte[] buf = CnsPacker.PackKeyUp(vk, mod);
            this.QueueMsg(ref buf);
        }
        #endregion

        /// <summary>
        /// Unlike the CIP client, this heartbeat does not count or report missed responses.
        /// </summary>
        protected override void SendHeartbeat()
        {
            byte[] buf = CnsPacker.PackUdpCipHeatbeat();
            this.QueueMsg(ref buf);
        }
    }
}
