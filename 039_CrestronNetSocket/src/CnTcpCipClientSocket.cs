/*
 * Runs a CIP session on top of a TCP client connection. Once the base class reports the TCP link
 * up, it sends a CIP connect request for its IP ID and waits for the server's connect response.
 * ParsePacket reads each packet's type and length, stores the handle from a connect response,
 * reacts to server disconnects, and passes data packets to the shared Parser. The Parser's
 * CipEvent comes back through OnCipEvent and is raised outward as CipEvent only while
 * m_bCipConnected is true. That flag is set by an accepted connect response and cleared in
 * DisposeClient. After a reboot-style disconnect, reconnect intervals back off from 20 s down to 2
 * s.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using Crestron.Net;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// CnTcpCipClientSocket class
    /// </summary>
    public class CnTcpCipClientSocket : CnTcpClientSocket
    {
        #region Variables

        /// <summary>
        /// CipEvent event - Occurs when there is any income event from server
        /// </summary>
        public event Action<object, TcpCipEventArgs> CipEvent;

        /// <summary>
        /// Ip table entry id of this socket
        /// </summary>
        private int m_iIpId = -1;
        /// <summary>
        /// Sent in the CIP connect request by ConnectCip. It must be set before the TCP connection
        /// completes, because OnConnected sends the request straight away.
        /// </summary>
        public int IpId
        {
            get { return m_iIpId; }
            set { m_iIpId = value; }
        }

        /// <summary>
        /// User assigned number - to identify an object
        /// </summary>
        private int m_iDeviceId = -1;
        /// <summary>
        /// Not sent to the server. It is copied into the Connect and Disconnect events raised here
        /// and is passed to the data parser.
        /// </summary>
        public int DeviceId
        {
            get { return m_iDeviceId; }
            set { m_iDeviceId = value; }
        }

        /// <summary>
        /// Handle the flag number assigned by server (slot) 
        /// </summary>
        private short m_iHandle = 0;
        /// <summary>
        /// Read from the first two body bytes of a ConnectResponse and used for digital, analog and
        /// serial sends, while heartbeat, disconnect and update requests pack 0 instead. It stays 0
        /// until a connect response arrives.
        /// </summary>
        public short Handle
        {
            get { return m_iHandle; }
        }

        /// <summary>
        /// Cip connect mode - defines what kind of server side event handling is required for this Cip connection
        /// </summary>
        private byte m_connectMode = 0;

        /// <summary>
        /// Cip connect flags - defined in more detail attributes of to the server
        /// </summary>
        private byte m_connectFlag = 0;

        /// <summary>
        /// Divisor for the post-reboot retry interval. It starts at 1, doubles after each interval
        /// that is still at or above the default, and is reset to 1 when CIP connects.
        /// </summary>
        private int m_iRetrialConnectCipCount = 1;

        private Encoding m_TextEncoder = Encoding.ASCII;
        public Encoding TextEncoding
        {
            get { return m_TextEncoder; }
            set { m_TextEncoder = value; } 
        }

        /// <summary>
        /// True between an accepted connect response and DisposeClient. It gates event forwarding
        /// in OnCipEvent and decides whether Dispose sends a disconnect request.
        /// </summary>
        private bool m_bCipConnected = false;

        /// <summary>
        /// Set when the server disconnects for a symbol reload, a reboot or a new IP, which selects
        /// the backoff branch in GetRetrialTimerIntervalOnConnectFailed. It is cleared on the next
        /// CIP connect.
        /// </summary>
        private bool m_bRetrialCipConnectAfterServerDisconnect = false;

        #endregion

        #region Methods Public

        /// <summary>
        /// Default constructor
        /// </summary>
        public CnTcpCipClientSocket()
        {
            // event handlers
            Parser.CipEvent += OnCipEvent;
        }
      
        #endregion

        #region Methods Protected

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="bDisposing"></param>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // The disconnect request goes out only on an explicit dispose while CIP is up. It
                // is sent before base.Dispose runs, and SendDisconnectRequest blocks this thread
                // for two seconds.
                if (bDisposing && m_bCipConnected)
                {
                    SendDisconnectRequest();
                }

                base.Dispose(bDisposing);
            }
            catch (Exception ex)
            {
                // Any exception from the disconnect send or from base disposal is traced and not
                // rethrown.
                CnsDbg.TraceLocal("Failed to cip client socket, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Dispose client, which cleans up unmanaged resource
        /// </summary>
        protected override void DisposeClient()
        {
            // Cleared before base cleanup, so parser events arriving afterwards are dropped by
            // OnCipEvent and a later Dispose skips the disconnect request.
            m_bCipConnected = false;
            base.DisposeClient();
        }

        /// <summary>
        /// Override - Called when connected normally
        /// </summary>
        internal override void OnConnected()
        {
            base.OnConnected();

            CnsDbg.TraceAlways(TraceEventType.Information, "Request cip connection, ipid={0}", m_iIpId);
            // The CIP request follows the TCP connect immediately, on whichever thread called
            // OnConnected, such as the helper's connect callback.
            ConnectCip();
        }

        #endregion

        #region Methods Private

        /// <summary>
        /// Send Cip connect request
        /// </summary>
        private void ConnectCip()
        {
            // Only HbDrptRequest is put in the mode byte. The mode and flag the server sends back
            // are parsed separately into m_connectMode and m_connectFlag.
            byte byConnectMode = (byte)TcpCipPacketModeFlag.HbDrptRequest;
            int iLen = 0;
            // The packer fills iLen, which tells the converter how many bytes of packet to use.
            Byte[] packet = CnsPacker.PackCipConnect(IpId, byConnectMode, ref iLen);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Performs actions when Cip is connected - fire connected event
        /// </summary>
        private void OnCipConnected()
        {
            // Resets the backoff state, so a later server disconnect starts again from the 20 s
            // interval, and puts the retrial timer back to its 2 s default.
            m_iRetrialConnectCipCount = 1;
            m_bRetrialCipConnectAfterServerDisconnect = false;
            m_retrialTimer.Interval = (int)RetrialTimerInterval.Default;

            m_bCipConnected = true;
            CnsDbg.TraceAlways(TraceEventType.Information, "Cip connected, ipid={0}, deviceId={1}", m_iIpId, m_iDeviceId);
            // Connect is dispatched after the flag is set, so OnCipEvent forwards parser events
            // from this point on.
            Dispatch(new TcpCipEventArgs(TcpCipEventType.Connect, m_iDeviceId));
        }

        /// <summary>
        /// Raises Disconnect straight through DoDispatch rather than Dispatch. It then arms the
        /// post-reboot backoff, zeroes the base retry counter and drops the socket stream.
        /// </summary>
        private void OnDisconnectedByServer(RetrialTimerInterval intervalStage1, RetrialCount countStage1)
        {
            DoDispatch(this, new TcpCipEventArgs(TcpCipEventType.Disconnect, m_iDeviceId));

            m_bRetrialCipConnectAfterServerDisconnect = true;
            m_iReTryCount = 0;
            CnsDbg.TraceLocal("Disconnected by server, thread={0}", Thread.CurrentThread.ManagedThreadId);
            DisposeSocketStream();
        }

        /// <summary>
        /// Override - Get retrial timer interval milli-seconds after connect failed
        /// </summary>
        /// <returns></returns>
        protected override int GetRetrialTimerIntervalOnConnectFailed()
        {
            // Example of the backoff: with the count at 1 the interval is 20000 and the count
            // becomes 2. Then come 10000, 5000 and 2500 as the count goes to 16. 20000/16 is 1250,
            // which is below 2000, so the interval is clamped to 2000 and the count stops
            // doubling, keeping every later retry at 2000 until CIP connects.
            if (m_bRetrialCipConnectAfterServerDisconnect)
            {
                int iRandInterval = ((int)RetrialTimerInterval.AfterCipServerReboot) / m_iRetrialConnectCipCount;
                if (iRandInterval < (int)RetrialTimerInterval.Default)
                {
                    iRandInterval = (int)RetrialTimerInterval.Default;
                }
                else
                {
                    m_iRetrialConnectCipCount *= 2;
                }
                return iRandInterval;
            }
            else
            {
                return base.GetRetrialTimerIntervalOnConnectFailed();
            }
        }

        /// <summary>
        /// Perform actions and fire event when there are events happened on Cip connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            // Parser events that arrive before a connect response is accepted, or after
            // DisposeClient, are discarded.
            if (!m_bCipConnected)
            {
                return;
            }
            Dispatch(args);
        }


        #endregion

        #region internal methods

        /// <summary>
        /// Performs actions when any event happened - fire CipEvent event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="obj"></param>
        protected override bool DoDispatch(object sender, object obj)
        {
            // If obj is not a TcpCipEventArgs, args is null and CipEvent is raised with null. The
            // method returns true in every case.
            TcpCipEventArgs args = obj as TcpCipEventArgs;

            CnsHelper.RaiseEvent(CipEvent, this, args);
            return true;
        }

        /// <summary>
        /// Overide - Parse Cip packet
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="iIndex"></param>
        /// <param name="iTotalBytes"></param>
        /// <returns></returns>
        protected override ParseResult ParsePacket(Byte[] buf, ref int iIndex, int iTotalBytes)
        {
            // Start of this packet, kept so the next position can be computed from the header
            // alone.
            int iCmdIndex = iIndex;
            TcpCipHeader header;

            ParseResult iRes = Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes, out header);
            if (iRes != ParseResult.Ok)
            {
                return iRes;
            }

            // parse body
            switch (header.Type)
            {
                case (TcpCipPacketType.ConnectResponse):
                    // The handle is read before the mode and flag bytes that
                    // ParseTcpCipConnectResponse reads next.
                    m_iHandle = DH.ReadInt16(buf, ref iIndex);
                    iRes = ParseTcpCipConnectResponse(buf, ref iIndex, ref header);
                    break;
                case (TcpCipPacketType.Disconnect):
                    // skip handle
                    DH.ReadInt16(buf, ref iIndex);

                    iRes = ParseCipDisconnect(buf, ref iIndex, ref header);
                    break;
                case (TcpCipPacketType.Data):
                    // skip handle
                    DH.ReadInt16(buf, ref iIndex);
                    iRes = ParseData(buf, ref iIndex, ref header, iTotalBytes);
                    break;
                // DisconnectResponse and ProgramReady are accepted without reading the body, and
                // the position is still advanced past it below.
                case (TcpCipPacketType.DisconnectResponse):
                    break;
                case (TcpCipPacketType.ProgramReady):
                    break;
            }

            // Skips 1 type byte, 2 length bytes and PacketLen body bytes; for example, a packet at
            // index 10 with PacketLen 3 leaves iIndex at 16, whatever the body parser consumed.
            // Only header parse failures are returned; body results are not.
            iIndex = iCmdIndex + 1 + 2 + header.PacketLen;
            return ParseResult.Ok;
        }

        private ParseResult ParseTcpCipConnectResponse(Byte[] buf, ref int iIndex, ref TcpCipHeader header)
        {
            // Zeroed so that values from an earlier response do not carry over.
            m_connectMode = 0;
            m_connectFlag = 0;

            ParseResult iResult = Parser.ParseTcpCipConnectResponse(
                buf, ref iIndex, ref header, ref m_connectMode, ref m_connectFlag);

            if (iResult == ParseResult.Ok)
            {
                TcpCipConnectionResponseMode mode = (TcpCipConnectionResponseMode)m_connectMode;
                switch (mode)
                {
                    // Both accepting modes mark CIP as connected and raise Connect.
                    case (TcpCipConnectionResponseMode.Ok):
                        OnCipConnected();
                        break;
                    case (TcpCipConnectionResponseMode.OkWithMasterListEntryAdded):
                        OnCipConnected();
                        break;
                    default:
                        // Any other mode, such as a timeout or a licence refusal, waits one second
                        // on the receiving thread and then sends the connect request again.
                        Thread.Sleep(1000);
                        CnsDbg.TraceAlways(TraceEventType.Error, "Failed to connect cip, mode={0}", mode.ToString());
                        ConnectCip();
                        break;
                }
            }
            return iResult;
        }

        private ParseResult ParseCipDisconnect(Byte[] buf, ref int iIndex, ref TcpCipHeader header)
        {
            // Only a 3-byte body (a 2-byte handle plus a reason byte) carries a reason; a body
            // without a reason is ignored.
            if (header.PacketLen == TcpCipSize.DisconnectRequestWidthReason)
            {
                TcpCipDisconnectReason reason = (TcpCipDisconnectReason)DH.ReadByte(buf, ref iIndex);
                // NormalTermination and ActivationExpired match no case and cause no action.
                switch (reason)
                {
                    case (TcpCipDisconnectReason.SymbolReloaded):
                    case (TcpCipDisconnectReason.ControlSystemReboot):
                    case (TcpCipDisconnectReason.ControlSystemNewIP):
                        OnDisconnectedByServer(RetrialTimerInterval.AfterCipServerReboot, RetrialCount.AfterCipServerRebootStage1);
                        break;
                }
            }
            return ParseResult.Ok;
        }

        private ParseResult ParseData(Byte[] buf, ref int iIndex, ref TcpCipHeader header, int iTotalBytes)
        {
            // Data events reach callers only through Parser.CipEvent and OnCipEvent; this call
            // only returns a parse status.
            return Parser.ParseCntData(buf, ref iIndex, iTotalBytes, ref header, m_iDeviceId);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sends a buffer that is already packed, using its first iLen bytes.
        /// </summary>
        internal void SendPacket(Byte[] packet, int iLen)
        {
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Override - called when it is time to send heartbeat
        /// </summary>
        protected override void SendHeartbeat()
        {
            int iLen = 0;
            // Heartbeats carry handle 0 rather than the server-assigned Handle.
            Byte[] packet = CnsPacker.PackHeartbeat(0, ref iLen);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Send disconnect
        /// </summary>
        internal void SendDisconnectRequest()
        {
            int iLen = 0;
            Byte[] packet = CnsPacker.PackCipDisconnect(0, ref iLen, TcpCipDisconnectReason.NormalTermination);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
            // Blocks the caller for two seconds after the request is handed to Send.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Request update
        /// </summary>
        internal void SendUpdateRequest()
        {
            int iLen = 0;
            // The three update requests differ only in the command type: ClearAll here,
            // UpdateRequestWithEOU and SelectiveUpdateRequest below.
            Byte[] packet = CnsPacker.PackCipUpdateRequest(0, ref iLen, CntCmdType.ClearAll);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Request update
        /// </summary>
        internal void SendUpdateRequestEOU()
        {
            int iLen = 0;
            Byte[] packet = CnsPacker.PackCipUpdateRequest(0, ref iLen, CntCmdType.UpdateRequestWithEOU);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }


        /// <summary>
        /// Request selective update
        /// </summary>
        internal void SendSelectiveUpdateRequest()
        {
            int iLen = 0;
            Byte[] packet = CnsPacker.PackCipUpdateRequest(0, ref iLen, CntCmdType.SelectiveUpdateRequest);

            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        internal void SendEndofJoinQueryResponse()
        {
            int iLen = 0;
            Byte[] packet = CnsPacker.SendEndofJoinQueryResponse(0, ref iLen, CntCmdType.EndofJoinReply);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Send Digital
        /// </summary>
        /// <param name="iJoin"></param>
        /// <param name="iValue"></param>
        /// <param name="slots"></param>
        internal void SendDigital(int iJoin, int iValue, List<Byte> slots)
        {
            int iLen = 0;
            // Digital and repeat-digital sends differ only in the packet type given to the packer.
            // Both use Handle and the caller's slot list.
            Byte[] packet = CnsPacker.PackDigital(
                Handle, iJoin, iValue, slots, ref iLen, CntPacketType.Digital);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Send DigitalRepeat
        /// </summary>
        internal void SendDigitalRepeat(int iJoin, int iValue, List<Byte> slots)
        {
            int iLen = 0;
            Byte[] packet = CnsPacker.PackDigital(
                Handle, iJoin, iValue, slots, ref iLen, CntPacketType.RepeatDigital);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Send Analog
        /// </summary>
        /// <param name="iJoin"></param>
        /// <param name="iValue"></param>
        /// <param name="slots"></param>
        internal void SendAnalog(int iJoin, int iValue, List<Byte> slots)
        {
            int iLen = 0;
            // Analogs are packed as type 0x14 with the server-assigned Handle.
            Byte[] packet = CnsPacker.PackAnalog14(Handle, iJoin, iValue, slots, ref iLen);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iLen));
        }

        /// <summary>
        /// Send Serial
        /// </summary>
        /// <param name="iJoin"></param>
        /// <param name="strValue"></param>
        /// <param name="slots"></param>
        internal void SendSerial(int iJoin, string strValue, List<Byte> slots)
        {
            int iLen = 0;
            Object packet = CnsPacker.PackSerials15(Handle, iJoin, strValue, slots, ref iLen, m_TextEncoder);
            // The packer reports in iLen how many messages it built. If it is 1, packet is a
            // single CnsMsg; otherwise it is a List<CnsMsg>, whose messages are sent in order.
            if (iLen == 1)
            {
                Send((CnsMsg)packet);
            }
            else
            {
                List<CnsMsg> list = packet as List<CnsMsg>;
                foreach (CnsMsg msg in list)
                {
                    Send(msg);
                }
            }
        }

        #endregion
    }
}
