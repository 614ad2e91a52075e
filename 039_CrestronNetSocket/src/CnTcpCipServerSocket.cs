/*
 * Runs the server side of a TCP CIP session on top of the base TCP server socket. When a client
 * connects it sends a program-ready packet. ParsePacket reads each incoming header, hands the
 * packet to a handler chosen by its type, then moves the index to the packet's end however much
 * the handler read. A connect or connect-DHCP packet sends a connect response, raises a Connect
 * event, and then stores the IP ID and sets the CIP-connected flag. Until that flag is set, events
 * routed through OnCipEvent are dropped; the Send methods pack joins and commands with CnsPacker
 * and queue them through the base Send.
 */
using System;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net.Sockets;

namespace  Crestron.Net.Socket
{
    public class CnTcpCipServerSocket : CnTcpServerSocket
    {
        /// <summary>
        /// This is -1 until a connect packet is parsed. It is also the device ID put into
        /// Disconnect and Heartbeat events, so events raised before a connect carry -1.
        /// </summary>
        int m_iIpId = -1;
        /// <summary>
        /// The parser fills this in on connect; nothing in this class reads it.
        /// </summary>
        byte m_connectMode;
        /// <summary>
        /// OnCipConnected sets this. It gates OnCipEvent and decides whether Dispose sends a
        /// disconnect request.
        /// </summary>
        bool m_bCipConnected = false;
        /// <summary>
        /// SendSerial uses this encoding for serial join strings; it is ASCII unless replaced.
        /// </summary>
        Encoding m_TextEncoder = Encoding.ASCII;


        /// <summary>
        /// The Connect event is raised on this directly; other events reach it through DoDispatch.
        /// </summary>
        public event Action<object, TcpCipEventArgs> CipEvent;

        public int IpId
        {
            get
            {
                return m_iIpId;
            }
        }

        public Encoding TextEncoding
        {
            get
            {
                return m_TextEncoder;
            }
            set
            {
                m_TextEncoder = value;
            }
        }

        public CnTcpCipServerSocket()
        {
            // Events raised by the shared Parser pass through OnCipEvent, so they get the
            // connected check and the device address.
            Parser.CipEvent += OnCipEvent;
        }

        internal override void OnConnected(TcpClient tcpClient)
        {
            // The base handling runs first. Then program-ready is sent to the new client before
            // any connect packet has arrived.
            base.OnConnected(tcpClient);
            SendProgramReady();
        }

        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // The disconnect request is sent only on explicit disposal while a CIP session is
                // active. It blocks the caller for two seconds after queueing.
                if (bDisposing && m_bCipConnected)
                {
                    SendDisconnectRequest();
                }
                base.Dispose(bDisposing);
            }
            catch (Exception e)
            {
                // A failure during disposal is logged instead of rethrown.
                CnsDbg.TraceLocal("Failed to dispose cip server socket, err={0}", e.Message.ToString());
            }
        }

        protected override void OnSocketBadReceive()
        {
            try
            {
                // Clears the connection flag and then raises Disconnect straight through
                // DoDispatch, which skips OnCipEvent's connected check.
                m_bConnected = false;
                DoDispatch(this, new TcpCipEventArgs(TcpCipEventType.Disconnect, m_iIpId));
                base.OnSocketBadReceive();
            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error,
                    "Exception CnTcpCipServerSocket-OnSocketBadReceive, err={0}", e.Message);
            }
        }

        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            try
            {
                // Events that arrive before a connect packet are dropped here.
                if (!m_bCipConnected) { return; }
                // set IP host since it may be forwarded by control system
                args.DeviceAddr = m_strIpHost;
                Dispatch(args); // delegate to server socket
            }
            catch (Exception e)
            {
                CnsDbg.TraceAlways(TraceEventType.Error,
                    "Exception CnTcpCipServerSocket-OnCipEvent, err={0}", e.Message);
            }
        }

        protected override bool DoDispatch(object sender, object obj)
        {
            // An object that is not a TcpCipEventArgs turns into null here and is raised as null.
            TcpCipEventArgs args = obj as TcpCipEventArgs;
            CnsHelper.RaiseEvent(CipEvent, this, args);
            return true;
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            // The start is saved so the index can be set from it, whatever each handler consumed.
            int iPacketStart = iIndex;

            TcpCipHeader header;
            ParseResult res = Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes, out header);
            // A non-Ok header result is returned at once, and the repositioning below does not
            // run.
            if (res != ParseResult.Ok) { return res; }

            switch (header.Type)
            {
                case TcpCipPacketType.Connect:
                    res = ParseTcpCipConnect(buf, ref iIndex, iTotalBytes);
                    break;
                case TcpCipPacketType.ConnectDhcp:
                    res = ParseTcpCipConnectDhcp(buf, ref iIndex, iTotalBytes);
                    break;
                case TcpCipPacketType.ConnectResponse:
                    break; // never happen on control system
                case TcpCipPacketType.Disconnect:
                    // The two-byte length field is skipped because the header already holds the
                    // packet length.
                    DH.ReadInt16(buf, ref iIndex); // packet length
                    res = ParseCipDisconnect(buf, ref iIndex, ref header);
                    break;
                case TcpCipPacketType.DisconnectResponse:
                    break; // control system does not receive other than client specific error           
                case TcpCipPacketType.HeartbeatRequest:
                    DH.ReadInt16(buf, ref iIndex); // packet length
                    OnHeartbeat();
                    // Heartbeats go through OnCipEvent, so they are raised only after CIP has
                    // connected.
                    OnCipEvent(this, new TcpCipEventArgs(TcpCipEventType.Heartbeat, m_iIpId));
                    break;
                case TcpCipPacketType.Data:
                    DH.ReadInt16(buf, ref iIndex); // packet length
                    res = ParseData(buf, ref iIndex, ref header, iTotalBytes);
                    break;
            }

            // For example, a packet starting at index 10 with PacketLen 3 gives a next index of
            // 10+1+2+3 = 16. Types with no handler are skipped the same way.
            iIndex = iPacketStart + 1 + 2 + header.PacketLen; // start + type + len + data
            return res;
        }

        private ParseResult ParseTcpCipConnect(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            int iIpId = -1;
            ParseResult res = Parser.ParseTcpCipConnect(buf, ref iIndex, ref iIpId, ref m_connectMode);
            // Only a successful parse marks the session as connected.
            if (res == ParseResult.Ok) { OnCipConnected(iIpId); }
            return res;
        }
        private ParseResult ParseTcpCipConnectDhcp(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            int iIpId = -1;
            ParseResult res = Parser.ParseTcpCipConnectDhcp(buf, ref iIndex, ref iIpId, ref m_connectMode);
            if (res == ParseResult.Ok) { OnCipConnected(iIpId); }
            return res;
        }
        /// <summary>
        /// The IP ID and the connected flag are stored only after the Connect event returns, so
        /// while that handler runs, IpId still reports the earlier value.
        /// </summary>
        private void OnCipConnected(int iIpId)
        {
            CnsDbg.TraceAlways(TraceEventType.Information,
                "Cip connected, id={0}, time={1}", iIpId, DateTime.Now.ToLongTimeString());

            SendConnectResponse();

            // evt happens in network thread
            TcpCipEventArgs e = new TcpCipEventArgs(TcpCipEventType.Connect, iIpId);
            // The event is raised directly, not through OnCipEvent, because OnCipEvent would drop
            // it: the connected flag is not set yet.
            e.DeviceAddr = m_strIpHost; // device info 
            CnsHelper.RaiseEvent(CipEvent, this, e);

            m_iIpId = iIpId;
            m_bCipConnected = true;
        }
        private ParseResult ParseCipDisconnect(byte[] buf, ref int iIndex, ref TcpCipHeader header)
        {
            // Only a 3-byte payload is acted on. Any other length returns Ok and changes nothing.
            if (header.PacketLen == 3)
            {
                // Reads a 16-bit value and keeps its low byte as the reason.
                TcpCipDisconnectReason reason = (TcpCipDisconnectReason)(byte)DH.ReadInt16(buf, ref iIndex);
                SendDisconnectResponse();
                // Blocks the parsing thread for two seconds after queueing the response, before
                // the connection is marked down.
                Thread.Sleep(2000);
                m_bConnected = false;
                Dispatch(new TcpCipEventArgs(TcpCipEventType.Disconnect, m_iIpId));
                CnsDbg.TraceAlways(TraceEventType.Information, "Cip disconnected, id={0}", m_iIpId);
            }
            return ParseResult.Ok;
        }
        private ParseResult ParseData(byte[] buf, ref int iIndex, ref TcpCipHeader header, int iTotalBytes)
        {
            // Data joins are parsed by the shared Parser and tagged with the current IP ID.
            return Parser.ParseCntData(buf, ref iIndex, iTotalBytes, ref header, m_iIpId);
        }
        private void SendProgramReady()
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCipProgramReady(ref iTotalBytes);
            CnsDbg.TraceAlways(TraceEventType.Information, "Send program ready to cip client");
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        internal void SendConnectResponse()
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCipConnectResponse(0, 0, ref iTotalBytes);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }

        internal void SendDisconnectResponse()
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCipDisconnectResponse(0, ref iTotalBytes);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        internal void SendDisconnectRequest()
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCipDisconnect(0, ref iTotalBytes,
                TcpCipDisconnectReason.ControlSystemReboot);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
            // Dispose calls this before base disposal, and the thread blocks for two seconds after
            // the request is queued.
            Thread.Sleep(2000);
        }

        internal void SendClearAll()
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCipClearAll(0, ref iTotalBytes, CntCmdType.ClearAll);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        internal void SendClearAllEOU()
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCipClearAll(0, ref iTotalBytes, CntCmdType.ClearAllWithEOU);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        internal void SendSelectiveClearAll(string str)
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCipSelectiveClearAll(0, ref iTotalBytes, str);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        internal void SendReservedJoinQuery(CntCmdType type, short[] joins)
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackReservedJoinQuery(0, ref iTotalBytes, type, joins);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        internal void SendCalendarSetTimeAndDate(byte bHour, byte bMinute, byte bSecond, byte bMonth, byte bDay, byte bYear)
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackCalendarSetTimeDate(ref iTotalBytes, bHour, bMinute, bSecond, bMonth, bDay, bYear);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        //----------------------------------------------------------------------
        public void SendDigital(int iJoin, int iValue, List<byte> slots)
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackDigital(0, iJoin, iValue,
                slots, ref iTotalBytes, CntPacketType.Digital);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        public void SendAnalog(int iJoin, int iValue, List<byte> slots)
        {
            int iTotalBytes = 0;
            byte[] bytes = CnsPacker.PackAnalog14(0, iJoin, iValue, slots, ref iTotalBytes);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, iTotalBytes));
        }
        public void SendSerial(int iJoin, string strValue, List<byte> slots)
        {
            int iPacketCounts = 0;

            // The return value is a single CnsMsg when one packet is reported, and otherwise a
            // List of CnsMsg.
            object objBytes = CnsPacker.PackSerials15(0, iJoin, strValue, slots, ref iPacketCounts, TextEncoding);

            // A count of exactly 1 is cast to one message. Any other count is treated as a list,
            // and its messages are sent in order.
            if (iPacketCounts == 1)
            {
                this.Send((CnsMsg)objBytes);
            }
            else
            {
                List<CnsMsg> lst = objBytes as List<CnsMsg>;
                foreach (CnsMsg msg in lst)
                {
                    this.Send(msg);
                }
            }
        }
    }//class CnTcpCipServerSocket : CnTcpServerSocket

}//namespace Crestron.Net.Socket
