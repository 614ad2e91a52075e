/*
 * Handles one accepted HID connection on the server side. Its parser decodes UDP-CIP packets, and
 * the mouse and keyboard events the parser raises are raised again with this socket as sender. The
 * server can then tell connections apart and answer through the matching socket. Each heartbeat is
 * answered at once and its time recorded. The Send methods pack a response with CnsPacker, wrap
 * the returned buffer and length in a CnsMsg, and send it on this connection.
 */
using Crestron.Net.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Net.Utils.SystemInput;
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
    public class CnTcpHidServerSocket : CnTcpServerSocket
    {
        #region Events

        public event Action<object, MouseEventArgs> MouseEvent;
        public event Action<object, KeyboardEventArgs> KeyboardEvent;
        /// <summary>
        /// Set to DateTime.Now (local time) on construction and after each heartbeat reply, so it
        /// holds the time of the last heartbeat or of creation.
        /// </summary>
        public DateTime m_LastHeartbeatTime;
        public bool m_bWaitingOnShutdown;
        #endregion

        #region Constructor

        /// <summary>
        /// The parser is hooked in the constructor, so events from the first parsed packet are
        /// already forwarded.
        /// </summary>
        public CnTcpHidServerSocket()
        {
            Parser.MouseEvent += new Action<object, MouseEventArgs>(OnMouseEvent);
            Parser.KeyboardEvent += new Action<object, KeyboardEventArgs>(OnKeyboardEvent);
            m_LastHeartbeatTime = DateTime.Now;
        }

        #endregion

        #region Event Handling

        private void OnKeyboardEvent(object sender, KeyboardEventArgs args)
        {
            CnsHelper.RaiseEvent(KeyboardEvent, this, args);
        }

        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }
        #endregion

        #region override from Base
        /// <summary>
        /// NoDelay turns off Nagle batching for this accepted connection before base setup, so
        /// small responses go out at once.
        /// </summary>
        internal override void OnConnected(TcpClient tcpClient)
        {
			tcpClient.NoDelay = true;
            base.OnConnected(tcpClient);
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            return Parser.ParseUdpCipPacket(buf, ref iByteProcessed, iTotalByte, this);
        }

        /// <summary>
        /// The reply is sent before the timestamp is updated. If SendHeartbeatResponse throws, the
        /// time is not updated.
        /// </summary>
        internal override void OnHeartbeat()
        {
            SendHeartbeatResponse();
            m_LastHeartbeatTime = DateTime.Now;
        }
        #endregion

        #region Send Message

        /// <summary>
        /// The token, port and protocol are packed together into one authentication reply.
        /// </summary>
        public void SendHidAuthenticateResponse(string strToken, int iPort, NetworkProtocol protocol)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackAuthenticateResponse(out iMsgLen, strToken, iPort, protocol);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        public void SendCapabilityResponse(string strProdName, string strVer, Int64 iCap)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackCapabilityResponse(out iMsgLen, strProdName, strVer, iCap);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        /// <summary>
        /// curLang and the list of languages are packed into the same message.
        /// </summary>
        public void SendLanguagesResponse(string curLang, List<string> langList)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackLanguagesResponse(out iMsgLen, curLang, langList);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        public void SendMonitorStatusResponse(Int16 s)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackMonitorStatusResponse(out iMsgLen, s);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        public void SendSessionStatusResponse(Int16 s)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackSessionStatusResponse(out iMsgLen, s);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        public void SendJsonsResponse(string s)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackJsonResponse(out iMsgLen, s);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

		public void SendClipboardResponse(string CBString)
		{
			int iMsgLen;
			byte[] buf = CnsPacker.PackClipboardResponse(out iMsgLen, CBString);
			this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
		}
        public void SendVolumeStatusResponse(Int16 s)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackVolumeStatusResponse(out iMsgLen, s);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        /// <summary>
        /// Uses the same packer as SendVolumeStatusResponse, so the message on the wire has the
        /// same form as a volume status reply, with s as its value.
        /// </summary>
        public void SendClientCountStatusResponse(Int16 s)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackVolumeStatusResponse(out iMsgLen, s);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        public void SendRemoteDisplaysResponse(string strPrimaryDisplayName, List<string> displayNameList)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRemoteDisplaysResponse(out iMsgLen, strPrimaryDisplayName, displayNameList);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        /// <summary>
        /// cmdList is passed by ref straight to the packer.
        /// </summary>
        public void SendRemoteCmdsResponse(ref List<string> cmdList)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRemoteCmdsResponse(out iMsgLen, ref cmdList);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }

        public void SendRemoteCmdFeedback(Int16 cmdType, string strCmd, Int16 cmdFeedback)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackRemoteCmdFeedback(out iMsgLen, cmdType, strCmd, cmdFeedback);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));


        }

        /// <summary>
        /// size is passed with timePacket so the packer knows how many of its bytes to use.
        /// </summary>
        public void SendDeviceTimeResponse(Byte[] timePacket, int size)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackDeviceTimeResponse(out iMsgLen, timePacket, size);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));

        }
        public void SendInfoResponse(string strToken)
        {
            int iMsgLen;
            byte[] buf = CnsPacker.PackInfoResponse(out iMsgLen, strToken);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iMsgLen));
        }
        #endregion
    }
}
