/*
 * Server-side TCP socket that parses incoming packets with the parser's UDP CIP routine. It
 * republishes the parser's mouse and key-state events to its own subscribers. Heartbeats are
 * hooked from the parser on connect, but OnHeartbeat here does nothing, leaving the response to
 * applications.
 */
using System;
using System.Net.Sockets;

using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;

namespace Crestron.Net.Socket
{
    public class CnTcpHidServerSocket : CnTcpServerSocket
    {
        public event Action<object, MouseEventArgs> MouseEvent;

        public event Action<UInt16, UInt16, bool> KeyStateChanged;

        public CnTcpHidServerSocket()
        {
            // These parser events are hooked once per instance, in the constructor.
            Parser.MouseEvent += OnMouseEvent;
            Parser.KeyStateChanged += OnKeyStateChanged;
        }
               
        private void OnKeyStateChanged(UInt16 keyCode, UInt16 mod, bool bPressed)
        {
            CnsHelper.RaiseEvent(KeyStateChanged, keyCode, mod, bPressed);
        }

        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            // The parser's sender is replaced by this socket.
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }

        //
        // overrides
        //

        /// <summary>
        /// overriden to process heartbeat differently: applications are responsible
        /// for responding heartbeat
        /// </summary>
        /// <param name="tcpClient"></param>

        internal override void OnConnected(TcpClient tcpClient)
        {
            // The heartbeat handler is hooked before the base class handles the connection.
            Parser.HeartbeatEvent += OnHeartbeat;

            base.OnConnected(tcpClient);
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iByteProcessed, int iTotalByte)
        {
            return Parser.ParseUdpCipPacket(buf, ref iByteProcessed, iTotalByte, null);
        }

        internal override void OnHeartbeat()
        {
        }
    }
}
