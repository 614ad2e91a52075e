/*
 * Client side of the HID link, which turns mouse, keyboard, authentication, capability, remote
 * display, remote command and language requests into packed messages and sends them. Every send
 * method asks CnsPacker for a byte buffer and its used length, then QueueMsg wraps those bytes in
 * a CnsMsg and hands it to Send. The shared Parser reads incoming data as UDP-CIP packets.
 * Heartbeats go out in UDP-CIP form, and received ones are ignored.
 */
using Crestron.Net.Utils.Socket;
using Crestron.Net.Utils;


namespace Crestron.Net.Socket
{
    public class CnTcpHidClientSocket : CnTcpClientSocket
    {
        /// <summary>
        /// Parsing is delegated to the parser's UDP-CIP routine, which gets the ref index and this
        /// socket.
        /// </summary>
        protected override ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            return this.Parser.ParseUdpCipPacket(buf, ref iByteProcessed, iTotalByte, this);
        }
        
        /// <summary>
        /// A constructor
        /// </summary>
        public CnTcpHidClientSocket()
        {
        }

        /// <summary>
        /// Only true switches the socket to SecureMode.Basic, and false leaves the same settings as
        /// the parameterless constructor.
        /// </summary>
        public CnTcpHidClientSocket(bool secureEnable)
        {
            if (secureEnable )
            {
                this.SecureType(SecureMode.Basic);
            }
        }
        
        internal override void OnConnected()
        {
            // NoDelay is turned on before the base connect handling runs.
            m_client.NoDelay = true;

            base.OnConnected();
        }

        public void SendLBtnPress(int iX, int iY, bool bAbsolute)
        {
            int outLen = 0;
            // The mouse packers take UdpCipPacketType.Hid, while the keyboard and request packers
            // take no packet type.
            byte[] buf = CnsPacker.PackLBtnPress(ref outLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, outLen);
        }

        public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackLBtnRelease(ref outLen,  UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, outLen);
        }

        public void SendRBtnPress(int iX, int iY, bool bAbsolute)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackRBtnPress(ref outLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, outLen);
        }

        public void SendRBtnRelease(int iX, int iY, bool bAbsolute)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackRBtnRelease(ref outLen,UdpCipPacketType.Hid,  iX, iY, bAbsolute);
            QueueMsg(ref buf, outLen);
        }

        public void SendMouseMove(int iX, int iY, bool bAbsolute)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackMouseMove(ref outLen, UdpCipPacketType.Hid, iX, iY, bAbsolute);
            QueueMsg(ref buf, outLen);
        }

        /// <summary>
        /// Only the length reported by the packer is used when the buffer is converted, so spare
        /// capacity in buf is not sent.
        /// </summary>
        private void QueueMsg(ref byte[] buf, int iLen )
        {
            CnsMsg msg = CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen);
            Send(msg);
        }

        public void SendKeyDown(ushort vk, ushort mod)
        {
            int outLen = 0;
            // The key code and modifier values go to the packer unchanged.
            byte[] buf = CnsPacker.PackKeyDown(ref outLen, vk, mod);
            QueueMsg(ref buf, outLen);
        }

        public void SendKeyUp(ushort vk, ushort mod)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackKeyUp(ref outLen, vk, mod );
            QueueMsg(ref buf, outLen);
        }
        /// <summary>
        /// Left empty so this class does no handling of incoming heartbeats.
        /// </summary>
        internal override void OnHeartbeat()
        {
        }
        /// <summary>
        /// Overridden so heartbeats go out as a packed UDP-CIP heartbeat through QueueMsg.
        /// </summary>
        internal override void SendHeartbeat()
        {
            int outLen=0;
            byte[] buf = CnsPacker.PackUdpCipHeatbeat(ref outLen);
            QueueMsg(ref buf, outLen);
        }
        public void SendAuthenticateRequest(string strUser, string strPwd)
        {
            int outLen = 0;
            // The user name and password are passed to the packer as given, and this method does
            // no hashing.
            byte[] buf = CnsPacker.PackAuthenticateRequest(ref outLen, strUser, strPwd);
            QueueMsg(ref buf, outLen);
        }
        
        public void SendCapabilityRequest(string ver)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackCapabilityRequest(ref outLen, ver);
            QueueMsg(ref buf, outLen);
        }

        /// <summary>
        /// A function send remote display request
        /// </summary>
        /// <param name="strRemoteDPDeviceName"></param>
        public void SendRemoteDisplaysRequest(string strRemoteDPDeviceName)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackRemoteDisplaysRequest(ref outLen, strRemoteDPDeviceName);
            QueueMsg(ref buf, outLen);
        }

        /// <summary>
        /// A function send remote commands request
        /// </summary>
        public void SendRemoteCmdsRequest()
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackRemoteCmdsRequest(ref outLen);
            QueueMsg(ref buf, outLen);
        }

        /// <summary>
        /// A function send remote commands
        /// </summary>
        /// <param name="cmdType"></param>
        public void SendRemoteCmd(short cmdType, string strCmd)
        {
            // The command type and text are packed together, so both travel in one message.
            int outLen = 0;
            byte[] buf = CnsPacker.PackRemoteCmd(ref outLen, cmdType, strCmd);
            QueueMsg(ref buf, outLen);
        }

        /// <summary>
        /// A function send language request
        /// </summary>
        public void SendLanguagesRequest(string strCurLang)
        {
            int outLen = 0;
            byte[] buf = CnsPacker.PackLanguagesRequest(ref outLen, strCurLang);
            QueueMsg(ref buf, outLen);
        }
    }
}
