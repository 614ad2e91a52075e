/*
 * Implements the server side of a TCP HID session. It parses incoming packets with the UDP CIP
 * parser and re-raises the parser's mouse and keyboard events with this socket as sender. On each
 * connection it subscribes to parser heartbeats, which it ignores, and turns off Nagle delay so
 * input traffic goes out at once. The Send methods pack HID responses such as authentication,
 * capabilities, languages, displays and remote commands, and write them through Send.
 */
namespace Crestron.Net.Socket
{
    using Crestron.Net.Protocol;
    using Crestron.Net.Utils.SystemInput;
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;

    public class CnTcpHidServerSocket : CnTcpServerSocket
    {
        public event Action<object, MouseEventArgs> MouseEvent;

        public event Action<object, KeyboardEventArgs> KeyboardEvent;

        public CnTcpHidServerSocket()
        {
            // Parser input events are subscribed once, at construction.
            this.Parser.MouseEvent += new Action<object, MouseEventArgs>(this.OnMouseEvent);
            this.Parser.KeyboardEvent += new Action<object, KeyboardEventArgs>(this.OnKeyboardEvent);
        }

        /// <summary>
        /// Keyboard and mouse handlers receive this socket as sender.
        /// </summary>
        private void OnKeyboardEvent(object sender, KeyboardEventArgs args)
        {
            CnsHelper.RaiseEvent(this.KeyboardEvent, this, args);
        }

        /// <summary>
        /// Handlers receive this socket as sender, not the parser.
        /// </summary>
        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            CnsHelper.RaiseEvent(this.MouseEvent, this, arg2);
        }

        internal override void OnConnected(TcpClient tcpClient)
        {
            // Subscribes to heartbeats on every call, so a socket object that is connected more
            // than once gets the handler added each time.
            this.Parser.HeartbeatEvent += new Action(this.OnHeartbeat);
            // NoDelay makes small HID packets go out without waiting to be batched.
            tcpClient.NoDelay = true;
            base.OnConnected(tcpClient);
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            // The parser consumes the packet and moves the processed index; this socket is passed
            // so that it can be used as the source.
            return this.Parser.ParseUdpCipPacket(buf, ref iByteProcessed, iTotalByte, this);
        }

        /// <summary>
        /// Heartbeats are accepted with no reply and no state change.
        /// </summary>
        internal override void OnHeartbeat()
        {
        }

        /// <summary>
        /// Each response method packs its fields, takes the packed length through num and sends
        /// that many bytes wrapped as a message.
        /// </summary>
        public void SendHidAuthenticateResponse(string strToken, int iPort, NetworkProtocol protocol)
        {
            int num = 0;
            byte[] vpkt = CnsPacker.PackAuthenticateResponse(ref num, strToken, iPort, protocol);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, num));
        }

        public void SendCapabilityResponse(string strProdName, string strVer, long iCap)
        {
            int num = 0;
            byte[] vpkt = CnsPacker.PackCapabilityResponse(ref num, strProdName, strVer, iCap);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, num));
        }

        public void SendLanguagesResponse(string curLang, List<string> langList)
        {
            int num = 0;
            byte[] vpkt = CnsPacker.PackLanguagesResponse(ref num, curLang, langList);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, num));
        }

        public void SendRemoteDisplaysResponse(string strPrimaryDisplayName, List<string> displayNameList)
        {
            int num = 0;
            byte[] vpkt = CnsPacker.PackRemoteDisplaysResponse(ref num, strPrimaryDisplayName, displayNameList);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, num));
        }

        /// <summary>
        /// The command list is passed by reference, so the packer can replace the caller's list.
        /// </summary>
        public void SendRemoteCmdsResponse(ref List<string> cmdList)
        {
            int num = 0;
            byte[] vpkt = CnsPacker.PackRemoteCmdsResponse(ref num, ref cmdList);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, num));
        }

        public void SendRemoteCmdFeedback(short cmdType, string strCmd, short cmdFeedback)
        {
            int num = 0;
            byte[] vpkt = CnsPacker.PackRemoteCmdFeedback(ref num, cmdType, strCmd, cmdFeedback);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, num));
        }
    }
}
