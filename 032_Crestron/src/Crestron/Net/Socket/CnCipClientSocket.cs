/*
 * Runs the client side of a CIP session on top of a parent TCP socket, which owns the stream, the
 * parser, the retrial timer and event dispatch. The parent hands each inbound packet to
 * ParsePacket. ParsePacket reads the header and routes by packet type: a program-ready packet can
 * trigger ConnectCip, and a connect response then sets m_bCipConnected through OnCipConnected.
 * Initialize subscribes OnCipEvent to the parser's CipEvent. Events from the parser reach the
 * parent's dispatcher only once that connected flag is set. The send methods pack a request,
 * usually arm the parent's retrial timer, and queue it on the parent; the matching response or
 * clear event stops the timer.
 */
using System;
using System.Net.Sockets;
using System.Threading;

using Crestron.Net.Utils;
using System.Collections.Generic;


namespace Crestron.Net.Socket
{
    #region CnCipClientSocket class
    /// <summary>
    /// Summary description for CnCipClientSocket.
    /// </summary>
    public class CnCipClientSocket : CnCipSocket, IDisposable
    {
        /// <summary>
        /// Stays -1 until a caller assigns it. It is the id carried in connect and disconnect
        /// events and passed to the data parser.
        /// </summary>
        private int m_iDeviceId = -1;
        /// <summary>
        /// Filled, together with the inherited m_connectMode, by the connect-response parser. Both
        /// are reset to 0 before each parse.
        /// </summary>
        private byte m_connectFlag;
        internal CnCipClientSocket(CnTcpSocket socket)
        {
            m_parent = socket;
        }

        #region properties
        public int DeviceId
        {
            get { return m_iDeviceId; }
            set { m_iDeviceId = value; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Must be called before CIP events can be forwarded, because OnCipEvent is only reached
        /// through this subscription to the parent's parser.
        /// </summary>
        internal void Initialize()
        {
            // subscribe tcp cip socket 
            m_parent.Parser.CipEvent += OnCipEvent;
        }

        public void Dispose()
        {
            // A disconnect request is only sent when a CIP connection was established, so
            // disposing before the connect response sends nothing.
            if (m_bCipConnected)
                SendDisconnectRequest();
        }
        private void ConnectCip()
        {
            DbgTrace.TraceAlways("Request cip connection, ipid={0}", m_iIpId);
            // The connect mode byte and IpId are packed into the request; the server answers with
            // a ConnectResponse handled in ParseTcpCipConnectResponse.
            byte connectMode = 0x40;
            int iPacketLen=0;
            byte[] packet = CnsPacker.PackCipConnect(IpId, connectMode, ref iPacketLen);
            // The timer is armed before sending so that a lost or unanswered request is caught.
            // ParseTcpCipConnectResponse stops it when the response arrives.
            m_parent.RestartRetrialTime(RetrialTimerInterval.WaitForCipConnectResponse, -1);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iPacketLen));
        }

        /// <summary>
        /// Sets the connected flag before dispatching, so OnCipEvent starts forwarding events from
        /// this point.
        /// </summary>
        private void OnCipConnected()
        {
            m_bCipConnected = true;
            DbgTrace.TraceAlways("Cip connected, ipid={0}, deviceId={1}", m_iIpId, m_iDeviceId);

            TcpCipEventArgs cipEventArgs = new TcpCipEventArgs(TcpCipEventType.Connect, m_iDeviceId);
            cipEventArgs.DeviceAddr = m_parent.IpHost;
            m_parent.Dispatch(cipEventArgs);
        }

        private void OnDisconnectedByServer(RetrialTimerInterval intervalStage1, RetrialCount countStage1)
        {
            TcpCipEventArgs cipEventArgs = new TcpCipEventArgs(TcpCipEventType.Disconnect, m_iDeviceId);
            cipEventArgs.DeviceAddr = m_parent.IpHost;
            // The disconnect event goes to this object's own CipEvent subscribers through
            // DoDispatch, not to the parent's dispatcher. Only after that is the parent's stream
            // closed.
            DoDispatch(this, cipEventArgs);

            DbgTrace.TraceLocal("Disconnected by server, thread={0}", Thread.CurrentThread.ManagedThreadId);
            m_parent.DisposeSocketStream();
        }

        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            try
            {
                switch (args.CipEventType)
                {
                    // All four clear and end-of-update events count as an answer to an update
                    // request, so each one stops the retrial timer armed by the SendUpdateRequest
                    // family.
                    case TcpCipEventType.ClearAll:
                        m_parent.StopRetrialTimer();
                        DbgTrace.TraceAlways("Received ClearAll");
                        break;
                    case TcpCipEventType.ClearAllWithEOU:
                        m_parent.StopRetrialTimer();
                        DbgTrace.TraceAlways("Received ClearAllWithEOU");
                        break;
                    case TcpCipEventType.SelectiveClearAll:
                        m_parent.StopRetrialTimer();
                        DbgTrace.TraceAlways("Received SelectiveClearAll");
                        break;
                    case TcpCipEventType.EndofUpdate:
                        m_parent.StopRetrialTimer();
                        DbgTrace.TraceAlways("Received EndofUpdate");
                        break;
                    case TcpCipEventType.SelectiveUpdateRequest:
                        break;
                }

                // Events that arrive before the connect response are used only for the timer
                // handling above and are not forwarded.
                if(false == m_bCipConnected) 
                    return;

                m_parent.Dispatch(args);
                
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception CnCipClientSocket-OnCipEvent, err={0}", e.Message);
            }
        }

        #endregion

        #region parse method

        /// <summary>
        /// Returns the header parser's result when it is not Ok, for example when the packet is
        /// incomplete. Once a header is read, Ok is returned whatever the type-specific parser
        /// reported, and iIndex is moved to the end of the packet.
        /// </summary>
        internal ParseResult ParsePacket(byte[] buf, ref int iIndex, 
            int iTotalBytes)
        {
            int iStartIdx = iIndex;
            TcpCipHeader header;

            ParseResult parseResult = m_parent.Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes, out header);
            if (parseResult != ParseResult.Ok)
                return parseResult;

            switch (header.Type)
            {
                case TcpCipPacketType.ConnectResponse:
                    {
                        // Connect-response and data packets start with a 2-byte handle. Only a
                        // connect response stores it in m_iHandle; the other types read it and
                        // discard it.
                        m_iHandle = DH.ReadInt16(buf, ref iIndex);
                        parseResult = ParseTcpCipConnectResponse(buf, ref iIndex, ref header);
                        break;
                    }
                case TcpCipPacketType.Disconnect:
                    {
                        DH.ReadInt16(buf, ref iIndex);//hndle
                        parseResult = ParseCipDisconnect(buf, ref iIndex, ref header);
                        break;
                    }
                case TcpCipPacketType.ProgramReady:
                    {
                        parseResult = ParseProgramReady(buf, ref iIndex, ref header);
                        break;
                    }
                case TcpCipPacketType.Data:
                        {
                            DH.ReadInt16(buf, ref iIndex);//hndle
                            parseResult = ParseData(buf, ref iIndex, ref header, iTotalBytes);
                            break;
                        }
                case TcpCipPacketType.DisconnectResponse:
                    break;
            }


            // Skips a 3-byte header plus PacketLen payload bytes, independent of how far the
            // sub-parser read. For example, a start of 10 with PacketLen 3 puts iIndex at 16.
            iIndex = iStartIdx + 1 + 2 + header.PacketLen;

            return ParseResult.Ok;
        }

        private ParseResult ParseTcpCipConnectResponse(byte[] buf, ref int iIndex, ref TcpCipHeader header)
        {
            // Any response, even a failure, ends the wait armed in ConnectCip.
            m_parent.StopRetrialTimer();
            m_connectMode = 0;
            m_connectFlag = 0;
            ParseResult parseResult = m_parent.Parser.ParseTcpCipConnectResponse(buf, ref iIndex, ref header, ref m_connectMode, ref m_connectFlag);
            if (ParseResult.Ok == parseResult)
            {
                // Only the two Ok modes count as connected. Every other mode goes to the parent's
                // bad-send handling with the CipConnectFailed interval.
                TcpCipConnectionResponseMode mode = (TcpCipConnectionResponseMode)m_connectMode;
                switch (mode)
                {
                    case TcpCipConnectionResponseMode.Ok:
                    case TcpCipConnectionResponseMode.OkWithMasterListEntryAdded:
                        OnCipConnected();
                        break;
                    default:
                        DbgTrace.TraceAlways("Failed to connect cip, mode={0}", mode.ToString());
                        m_parent.OnSocketBadSend(RetrialTimerInterval.CipConnectFailed);
                        break;
                }
            }

            return parseResult;
        }

        private ParseResult ParseCipDisconnect(byte[] buf, ref int iIndex, 
            ref TcpCipHeader header)
        {
            // PacketLen 3 covers the 2-byte handle already read plus one reason byte. Packets of
            // any other length, and the reasons not listed, are consumed without action.
            if (3 == header.PacketLen)
            {
                TcpCipDisconnectReason reason = (TcpCipDisconnectReason)DH.ReadByte(buf, ref iIndex);
                switch (reason)
                {
                    case TcpCipDisconnectReason.SymbolReloaded:
                    case TcpCipDisconnectReason.ControlSystemReboot:
                    case TcpCipDisconnectReason.ControlSystemNewIP:
                        OnDisconnectedByServer(RetrialTimerInterval.ServerReboot, RetrialCount.AfterCipServerRebootStage1);
                        break;
                }
            }

            return ParseResult.Ok;
        }

        private ParseResult ParseProgramReady(byte[] buf, ref int iIndex, ref TcpCipHeader header)
        {
            // A program-ready packet ends any pending wait before a new stage is chosen from its
            // value.
            m_parent.StopRetrialTimer();

            byte programReady = DH.ReadByte(buf, ref iIndex);
            DbgTrace.TraceAlways("Program ready={0}", programReady);

            // 0 goes to bad-send handling with the ServerReboot interval, 1 re-arms the timer to
            // wait for another program-ready packet, and 2 starts the CIP connect. Other values
            // are only logged.
            switch (programReady)
            {
                case 0:
                    m_parent.OnSocketBadSend(RetrialTimerInterval.ServerReboot);
                    break;
                case 1:
                    m_parent.RestartRetrialTime(RetrialTimerInterval.WaitForProgramReady, -1);
                    break;
                case 2:
                    ConnectCip();
                    break;
            }

            return ParseResult.Ok;
        }

        private ParseResult ParseData(byte[] buf, ref int iIndex, ref TcpCipHeader header, int iTotalBytes)
        {
            // Data is decoded by the parent's parser and attributed to m_iDeviceId.
            return m_parent.Parser.ParseCntData(buf,ref iIndex, iTotalBytes, ref header, m_iDeviceId);
        }

        #endregion

        #region send methods

        internal void SendDisconnectRequest()
        {
            int iSendLen = 0;
            // The handle field is packed as 0 with a normal-termination reason.
            byte[] packet = CnsPacker.PackCipDisconnect(0, ref iSendLen, TcpCipDisconnectReason.NormalTermination);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
        }

        /// <summary>
        /// The three update requests differ only in command type. Each one arms the
        /// WaitForUpdateRequestResp timer, which OnCipEvent stops when the matching clear or
        /// end-of-update event arrives.
        /// </summary>
        public void SendUpdateRequest()
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackCipUpdateRequest(0, ref iSendLen, CntCmdType.ClearAll);
            m_parent.RestartRetrialTime(RetrialTimerInterval.WaitForUpdateRequestResp, -1);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
            DbgTrace.TraceAlways("SendUpdateRequest");
        }

        internal void SendUpdateRequestEOU()
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackCipUpdateRequest(0, ref iSendLen, CntCmdType.UpdateRequestWithEOU);
            m_parent.RestartRetrialTime(RetrialTimerInterval.WaitForUpdateRequestResp, -1);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
            DbgTrace.TraceAlways("SendUpdateRequestEOU");
        }

        internal void SendSelectiveUpdateRequest()
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackCipUpdateRequest(0, ref iSendLen, CntCmdType.SelectiveUpdateRequest);
            m_parent.RestartRetrialTime(RetrialTimerInterval.WaitForUpdateRequestResp, -1);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
            DbgTrace.TraceAlways("SendSelectiveUpdateRequest");
        }

        /// <summary>
        /// No retrial timer is armed here, unlike the update requests.
        /// </summary>
        internal void SendEndofJoinQueryResponse()
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.SendEndofJoinQueryResponse(0, ref iSendLen, CntCmdType.EndofJoinReply);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
            DbgTrace.TraceAlways("SendEndofJoinQueryResponse");
        }
        /// <summary>
        /// Uses the handle saved from the connect response and the RepeatDigital packet type.
        /// </summary>
        internal void SendDigitalRepeat(int iJoin, int iValue, List<byte> slots)
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackDigital(m_iHandle, iJoin, iValue, slots, ref iSendLen, CntPacketType.RepeatDigital);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
        }
        #endregion
    }
    #endregion
}
