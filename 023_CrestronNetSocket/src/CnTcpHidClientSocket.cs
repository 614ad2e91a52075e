/*
 * Sends keyboard, mouse and request messages from the client side of a HID connection. Each Send
 * method asks CnsPacker for a packed buffer and its length, and QueueMsg turns the first iLen
 * bytes into a CnsMsg and passes it to the base Send. Mouse packers get UdpCipPacketType.Hid,
 * while key and request packers take only their own arguments. Incoming bytes go through the same
 * UDP-CIP parser as the server side. Heartbeats are sent by this class, and heartbeats it receives
 * are ignored.
 */
using System;
using Crestron.Net.Utils;
namespace Crestron.Net.Socket
{
    public class CnTcpHidClientSocket : CnTcpClientSocket
    {
        protected override ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            return Parser.ParseUdpCipPacket(buf, ref iByteProcessed, iTotalByte, this);
        }

        public CnTcpHidClientSocket()
        {

        }

        /// <summary>
        /// With secureEnable false, no secure type is set and the socket behaves like one made with
        /// the default constructor.
        /// </summary>
        public CnTcpHidClientSocket(bool secureEnable)
        {
			if (secureEnable)
            {
				DbgTrace.TraceAlways("[CnTcpHidClientSocket] secureEnable- SecureMode.Verify");
                SecureType(SecureMode.Verify);
            }
        }

        /// <summary>
        /// NoDelay turns off Nagle batching, so small input packets such as key presses go out
        /// right away. It is set before the base connect handling runs.
        /// </summary>
        internal override void OnConnected()
        {
			m_client.NoDelay = true;
            base.OnConnected();
        }
        
        /// <summary>
        /// iX and iY are passed through unchanged. bAbsolute is handed to the packer, which decides
        /// whether they are screen coordinates or an offset.
        /// </summary>
        public void SendLBtnPress(int iX, int iY, bool bAbsolute)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackLBtnPress(out iMsgLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackLBtnRelease(out iMsgLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendRBtnPress(int iX, int iY, bool bAbsolute)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRBtnPress(out iMsgLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, iMsgLen);
			
        }
        public void SendRBtnRelease(int iX, int iY, bool bAbsolute)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRBtnRelease(out iMsgLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, iMsgLen);

        }
        public void SendMouseMove(int iX, int iY, bool bAbsolute)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackMouseMove(out iMsgLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, iMsgLen);

        }
        /// <summary>
        /// iZ is the scroll amount and goes to the packer with no coordinates.
        /// </summary>
        public void SendMouseScroll(int iZ)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackMouseScroll(out iMsgLen, UdpCipPacketType.Hid, iZ);
            QueueMsg(ref buf, iMsgLen);

        }

        /// <summary>
        /// buf is passed by ref but is not reassigned here. Only iLen bytes are used, so a packer
        /// may return a buffer that is larger than the message.
        /// </summary>
        private void QueueMsg(ref byte[] buf, int iLen)
        {
            CnsMsg msg = CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen);
            Send(msg);
        }

        /// <summary>
        /// vk and mod go to the packer as they are, with no packet type argument, unlike the mouse
        /// methods.
        /// </summary>
        public void SendKeyDown(ushort vk, ushort mod)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackKeyDown(out iMsgLen, vk, mod);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendKeyUp(ushort vk, ushort mod)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackKeyUp(out iMsgLen, vk, mod);
            QueueMsg(ref buf, iMsgLen);
        }

        /// <summary>
        /// Empty override, so a heartbeat received from the server causes no reply and no state
        /// change.
        /// </summary>
        internal override void OnHeartbeat()
        {

        }

        /// <summary>
        /// Sends a UDP-CIP heartbeat through the same queue as every other message.
        /// </summary>
        internal override void SendHeartbeat()
        {
                int iMsgLen;
                byte[] buf = CnsPacker.PackUdpCipHeatbeat(out iMsgLen);
                QueueMsg(ref buf, iMsgLen);
        }

        /// <summary>
        /// The user name and password are handed to the packer, and its output is sent like any
        /// other message.
        /// </summary>
        public void SendAuthenticateRequest(string strUser, string strPwd)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackAuthenticateRequest(out iMsgLen, strUser, strPwd);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendInfoRequest(string infoStr)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackInfoRequest(out iMsgLen, infoStr);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendCapabilityRequest(string ver)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackCapabilityRequest(out iMsgLen, ver);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendRemoteDisplaysRequest(string strRemoteDPDeviceName)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRemoteDisplaysRequest(out iMsgLen, strRemoteDPDeviceName);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendRemoteCmdsRequest()
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRemoteCmdsRequest(out iMsgLen);
            QueueMsg(ref buf, iMsgLen);
        }

        /// <summary>
        /// cmdType and strCmd are packed together in one message.
        /// </summary>
        public void SendRemoteCmd(Int16 cmdType, string strCmd)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRemoteCmd(out iMsgLen, cmdType, strCmd);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendLanguagesRequest(string strCurLang)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackLanguagesRequest(out iMsgLen, strCurLang);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendMonitorStatusRequest()
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackMonitorStatusRequest(out iMsgLen);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendSessionStatusRequest()
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackSessionStatusRequest(out iMsgLen);
            QueueMsg(ref buf, iMsgLen);
        }


        public void SendJsonRequest(string infoStr)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackJsonRequest(out iMsgLen, infoStr);
            QueueMsg(ref buf, iMsgLen);
        }

        public void SendClipboardResponse(string CBString)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackClipboardResponse(out iMsgLen, CBString);
            QueueMsg(ref buf, iMsgLen);
        }
    }
}
