/*
 * Decodes the two framings this networking layer receives and turns each decoded packet into a
 * .NET event. UDP/CIP packets carry a six-byte header of type, transaction number, flags and
 * payload length; TCP/IP CIP packets carry a three-byte header of type and length, followed for
 * CNT data by a length/type pair that may be wrapped in slot encapsulation layers. In both paths
 * the caller passes the buffer with an index by ref, and handlers chosen from per-type delegate
 * dictionaries read their fields from that index. The UDP handlers check every field against the
 * payload end and drop a truncated packet without raising anything. The mouse decoder keeps button
 * state across packets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// A single instance serves both framings, because its delegate tables are filled once in the
    /// constructor. Its mouse button fields persist between packets, so HID packets from one source
    /// are expected to go through the same instance in arrival order.
    /// </summary>
    public class CnsParser : IDisposable
    {
        #region Events
        #region Authentication Events
        /// <summary>
        /// Authentication Request packet received event.
        /// </summary>
        public event Action<Object, AuthenticateRequestEventArgs> AuthenticationRequest;

        /// <summary>
        /// Authentication Response packet receicved event.
        /// </summary>
        public event Action<Object, AuthenticateResponseEventArgs> AuthenticationResponse;
        #endregion

        #region Capability Events
        /// <summary>
        /// Capability Request packet received event.
        /// </summary>
        public event Action<Object, CapabilityRequestEventArgs> CapabilityRequest;

        /// <summary>
        /// Capability Response packet received event.
        /// </summary>
        public event Action<Object, CapabilityResponseEventArgs> CapabilityResponse;
        #endregion

        #region Language Events
        /// <summary>
        /// Languages Request packet received event.
        /// </summary>
        public event Action<Object, LanguagesRequestEventArgs> LanguagesRequest;

        /// <summary>
        /// Languages Response packet received event.
        /// </summary>
        public event Action<Object, LanguagesResponseEventArgs> LauguagessResponse;
        #endregion

        #region Remote Displays Events
        /// <summary>
        /// Remote Displays Request packet received event.
        /// </summary>
        public event Action<Object, RemoteDisplaysRequestEventArgs> RemoteDisplaysRequest;

        /// <summary>
        /// Remote Displays Response packet received event.
        /// </summary>
        public event Action<Object, RemoteDisplaysResponseEventArgs> RemoteDisplaysResponse;
        #endregion

        #region Remote Commands Events
        /// <summary>
        /// Remote Commands Request packet received event.
        /// </summary>
        public event Action<Object, RemoteCmdsRequestEventArgs> RemoteCmdsRequest;

        /// <summary>
        /// Remote Commands Response packet received event.
        /// </summary>
        public event Action<Object, RemoteCmdsResponseEventArgs> RemoteCmdsResponse;

        /// <summary>
        /// Remote Commands Send packet received event.
        /// </summary>
        public event Action<Object, RemoteCmdSendEventArgs> RemoteCmdSend;

        /// <summary>
        /// Remote Commands Feedback packet received event.
        /// </summary>
        public event Action<Object, RemoteCmdFeedbackEventArgs> RemoteCmdFeedback;
        #endregion
        #region Mouse and Keyboard Events
        /// <summary>
        /// Raised once per HID mouse packet that passes the length checks, carrying either a button
        /// transition, a wheel move or a pointer move.
        /// </summary>
        internal event Action<Object, MouseEventArgs> MouseEvent;
        /// <summary>
        /// Received Packet of UdpCip HID Data (Keyboard portion) event
        /// </summary>
        public event Action<object, KeyboardEventArgs> KeyboardEvent;
        #endregion
        #region TCP/IP CIP Packet Events
        /// <summary>
        /// Shared channel for all TCP/IP CIP content (digital, analog and serial joins, commands,
        /// sleep/wake, FITC notices). Subscribers tell the cases apart by the TcpCipEventType held
        /// in the args, not by which event fired.
        /// </summary>
        internal event Action<Object, TcpCipEventArgs> CipEvent;
        #endregion

        #region Heartbeat Event
        /// <summary>
        /// Takes no sender or arguments, so a subscriber learns only that a heartbeat arrived, not
        /// from where.
        /// </summary>
        public event Action HeartbeatEvent;
        #endregion

        #region AutoDiscovery Events
        /// <summary>
        /// AutoDiscovery Master query packet received event.
        /// </summary>
        public event Action<object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;

        /// <summary>
        /// AutoDiscovery query response packet received event.
        /// </summary>
        public event Action<object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;
        #endregion

        #region Master Operations Events
        /// <summary>
        /// Master Operation event. The Slaves echo the master's event to all other slaves.
        /// </summary>
        public event Action<object, MasterOperationEventArgs> MasterOperationEvent;
        #endregion

        #endregion

        /// <summary>
        /// Maps each UDP/CIP packet type to its handler. Types missing from this table are accepted
        /// by ParseUdpCipPacket but raise no event.
        /// </summary>
        private Dictionary<UdpCipPacketType, UdpCipParseDelegate> m_udpCipParseDelDict = new Dictionary<UdpCipPacketType, UdpCipParseDelegate>();
        /// <summary>
        /// Maps each CNT packet type to its decoder. Variants that differ only in layout share one
        /// decoder, which gets the type so it can tell them apart.
        /// </summary>
        private Dictionary<CntPacketType, CntParseDelegate> m_cntParseDelDict = new Dictionary<CntPacketType, CntParseDelegate>();

        /// <summary>
        /// Both tables must be filled before any parse call. Dictionary.Add throws on a duplicate
        /// key, so each packet type can be registered only once.
        /// </summary>
        public CnsParser()
        {
            CreateUdpCipParseDelegateDictionary();
            CreateCntParseDelegateDictionary();
        }

        #region UDP and Tcp/IP Parsing
        /// <summary>
        /// ProcessStop, ProcessStart and ProgramReset share ParseMasterOperation, which records the
        /// header's packet type in its args so listeners can tell the three apart.
        /// </summary>
        private void CreateUdpCipParseDelegateDictionary()
        {
            m_udpCipParseDelDict.Add(UdpCipPacketType.ProcessStop, this.ParseMasterOperation);
            m_udpCipParseDelDict.Add(UdpCipPacketType.ProcessStart, this.ParseMasterOperation);
            m_udpCipParseDelDict.Add(UdpCipPacketType.ProgramReset, this.ParseMasterOperation);
            m_udpCipParseDelDict.Add(UdpCipPacketType.AutoDiscoveryQuery, this.ParseAutoDiscoveryQuery);
            m_udpCipParseDelDict.Add(UdpCipPacketType.AutoDiscoveryQueryResponse, this.ParseAutoDiscoveryQueryReponse);
            m_udpCipParseDelDict.Add(UdpCipPacketType.HostNameQuery, this.OnHostNameQuery);
            m_udpCipParseDelDict.Add(UdpCipPacketType.HostNameQueryResponse, this.ParseHostNameQueryResponse);
            m_udpCipParseDelDict.Add(UdpCipPacketType.HidData, this.ParseHidData);
            m_udpCipParseDelDict.Add(UdpCipPacketType.Heartbeat, this.ParseHeartbeat);
            m_udpCipParseDelDict.Add(UdpCipPacketType.AuthenticationRequest, ParseAuthenticateRequest);
            m_udpCipParseDelDict.Add(UdpCipPacketType.AuthenticationResponse, ParseAuthenticateResponse);
            m_udpCipParseDelDict.Add(UdpCipPacketType.CapabilityRequest, ParseCapabilityRequest);
            m_udpCipParseDelDict.Add(UdpCipPacketType.CapabilityResponse, ParseCapabilityResponse);
            m_udpCipParseDelDict.Add(UdpCipPacketType.LanguagesRequest, ParseLanguagesRequest);
            m_udpCipParseDelDict.Add(UdpCipPacketType.LanguagesResponse, ParseLanguagesResponse);
            m_udpCipParseDelDict.Add(UdpCipPacketType.RemoteDisplaysRequest, ParseRemoteDisplaysRequest);
            m_udpCipParseDelDict.Add(UdpCipPacketType.RemoteDisplaysResponse, ParseRemoteDisplaysResponse);
            m_udpCipParseDelDict.Add(UdpCipPacketType.RemoteCmdsRequest, ParseRemoteCmdsRequest);
            m_udpCipParseDelDict.Add(UdpCipPacketType.RemoteCmdsResponse, ParseRemoteCmdsResponse);
            m_udpCipParseDelDict.Add(UdpCipPacketType.RemoteCmdSend, ParseRemoteCmdSend);
            m_udpCipParseDelDict.Add(UdpCipPacketType.RemoteCmdFeedback, ParseRemoteCmdFeedback);
        }

        /// <summary>
        /// Digital and DigitalWithNumRun share one decoder, as do the two analog forms.
        /// SerialWithNumRun uses the comma/CR text decoder, while Serial15 has its own fixed
        /// layout.
        /// </summary>
        private void CreateCntParseDelegateDictionary()
        {
            m_cntParseDelDict.Add(CntPacketType.Digital, this.ParseDigital);
            m_cntParseDelDict.Add(CntPacketType.DigitalWithNumRun, this.ParseDigital);
            m_cntParseDelDict.Add(CntPacketType.Analog01, this.ParseAnalog);
            m_cntParseDelDict.Add(CntPacketType.AnalogWithNumRun, this.ParseAnalog);
            m_cntParseDelDict.Add(CntPacketType.Serial15, this.ParseSerial15);
            m_cntParseDelDict.Add(CntPacketType.Serial02, this.ParseSerial02);
            m_cntParseDelDict.Add(CntPacketType.SerialWithNumRun, this.ParseSerial02);
            m_cntParseDelDict.Add(CntPacketType.Command, this.ParseCommand);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Dispose resource
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool bDisposing)
        {
        }
        #endregion

        #region UDP/CIP Packet Parsing
        /// <summary>
        /// Parse valid UDP data buffer for UDP packet types.
        /// </summary>
        /// <param name="data">Byte data buffer with data to parse</param>
        /// <param name="custObj"> custom param</param>
        internal void ParseUdpCipPacket(byte[] data, Object custObj)
        {
            // Convenience entry for a buffer holding exactly one packet from offset 0. The
            // ParseResult is discarded, so an incomplete packet here is silently ignored.
            int iIndex = 0;
            ParseUdpCipPacket(data, ref iIndex, data.Length, custObj);
        }

        /// <summary>
        /// Parse valid UDP data buffer for CIP packet types.
        /// </summary>
        /// <param name="data">Byte data buffer with data to parse</param>
        /// <param name="iIndex">Starting and ending index during parsing</param>
        /// <param name="iTotalSize">The total length of byte array</param>
        /// <param name="custObj"> custom param</param>
        /// <returns>ParseResult</returns>
        internal ParseResult ParseUdpCipPacket(byte[] data, ref int iIndex, int iTotalSize, Object custObj)
        {
            //must have at least packettype(1), tranNum(1), flags(2), datalen(2) bytes
            if (iTotalSize - iIndex < 6)
                return ParseResult.IncompletePacket;

            // Filled field by field in ParseUdpCipHeader through an out parameter, so every field
            // must be assigned there.
            UdpCipPacketHeader theHeader;

            // The header read happens only after the six-byte minimum check above, so the header
            // fields are always in range.
            ParseUdpCipHeader(data, ref iIndex, out theHeader);
            // Rejects a packet whose declared payload (DataLen) runs past iTotalSize. For example,
            // with 20 bytes total, an index of 6 after the header and a DataLen of 16, only 14
            // bytes remain, so the packet is reported as incomplete.
            if (iTotalSize - iIndex < theHeader.DataLen)
            {
                return ParseResult.IncompletePacket;
            }

            // The handlers receive the header so each can bound its own reads to iIndex + DataLen
            // instead of the buffer length.
            UdpCipParseDelegate pfunc;
            if (m_udpCipParseDelDict.TryGetValue(theHeader.PacketType, out pfunc))
            {
                pfunc(data, ref iIndex, theHeader, custObj);
            }
            // Ok is returned whether or not a handler was found, and also when a handler returned
            // early on a truncated field.
            return ParseResult.Ok;
        }

        /// <summary>
        /// Parse the UDP packet header
        /// </summary>
        /// <param name="data">Byte array buffer to parse.</param>
        /// <param name="iIndex">Index to start</param>
        /// <param name="header">Returned parsed header.</param>
        private void ParseUdpCipHeader(byte[] data, ref int iIndex, out UdpCipPacketHeader header)
        {
            // The field order here fixes the wire order: type byte, transaction byte, 16-bit
            // flags, 16-bit payload length.
            header.PacketType = (UdpCipPacketType)DH.ReadByte(data, ref iIndex);
            header.TransNumber = DH.ReadByte(data, ref iIndex);
            header.Flags = DH.ReadUInt16(data, ref iIndex);
            header.DataLen = DH.ReadUInt16(data, ref iIndex);
        }

        /// <summary>
        /// Checks that count bytes can be read at iIndex without passing iEnd.
        /// </summary>
        private static bool HasBytes(int iIndex, int iEnd, int count)
        {
            // Written as count <= iEnd - iIndex rather than iIndex + count <= iEnd so a large
            // count cannot overflow the sum. A negative count or index fails outright. Example:
            // iIndex 10, iEnd 14 allows a count of 4 but not 5.
            return count >= 0 && iIndex >= 0 && count <= iEnd - iIndex;
        }
        #endregion

        #region TCP/IP CIP Packet Parsing
        /// <summary>
        /// Parse the Tcp header
        /// </summary>
        /// <param name="buf">Byte array buffer to parse.</param>
        /// <param name="iIndex">Start and end index during the parse.</param>
        /// <param name="header">Returned parsed header.</param>
        internal ParseResult ParseTcpCipHeader(byte[] buf, ref int iIndex, int iTotalBytes, out TcpCipHeader header)
        {
            // Three bytes are needed for the type byte and the 16-bit length. Because header is an
            // out parameter, it must still be assigned on this early return, hence the Dummy type
            // and zero length.
            if (iTotalBytes - iIndex < 3)
            {
                header.Type = TcpCipPacketType.Dummy;
                header.PacketLen = 0;
                return ParseResult.IncompletePacket;
            }

            // After these two reads iIndex sits at the packet body, which the caller passes on to
            // the body parsers.
            header.Type = (TcpCipPacketType)DH.ReadByte(buf, ref iIndex);
            header.PacketLen = DH.ReadUInt16(buf, ref iIndex);
            // Reports IncompletePacket when the body named by PacketLen is not yet fully buffered,
            // so the caller can wait for more data and parse again.
            if ((iTotalBytes - iIndex) < header.PacketLen)
            {
                return ParseResult.IncompletePacket;
            }

            return ParseResult.Ok;
        }

        /// <summary>
        /// Parse TCP/IP CIP Connect request
        /// </summary>
        /// <param name="buf">Data buffer</param>
        /// <param name="iIndex">Start/End index into buf; Index after the parse.</param>
        /// <param name="iCipId">Returned CIP ID</param>
        /// <param name="connectMode">Returned connect mode</param>
        /// <returns></returns>
        internal ParseResult ParseTcpCipConnect(byte[] buf, ref int iIndex, ref int iCipId, ref byte connectMode)
        {
            // The four reserved bytes come before the CIP ID in this layout. Nothing here checks
            // the buffer length, so the caller must already know the body is complete.
            iIndex += 4; //Skip reserved bytes
            iCipId = DH.ReadInt16(buf, ref iIndex);
            connectMode = DH.ReadByte(buf, ref iIndex);

            return ParseResult.Ok;
        }

        /// <summary>
        /// Parse TCP/IP CIP Connect request with CIP ID 0xFFFF, which means the control 
        /// system has one time only CIP ID assigned.
        /// </summary>
        /// <param name="buf">Data buffer</param>
        /// <param name="iIndex">Start/End index into buf; Index after the parse.</param>
        /// <param name="iCipId">Returned CIP ID</param>
        /// <param name="connectMode">Returned connect mode</param>
        /// <returns></returns>
        internal ParseResult ParseTcpCipConnectDhcp(byte[] buf, ref int iIndex, ref int iCipId, ref byte connectMode)
        {
            // In this variant the CIP ID comes first, and the 16-bit value after it is read but
            // discarded.
            iCipId = DH.ReadInt16(buf, ref iIndex);
            DH.ReadInt16(buf, ref iIndex);

            connectMode = DH.ReadByte(buf, ref iIndex);
            // A trailing byte after the connect mode is read and discarded so the index ends past
            // the whole body.
            DH.ReadByte(buf, ref iIndex);

            return ParseResult.Ok;
        }

        internal ParseResult ParseTcpCipConnectResponse(byte[] buf, ref int iIndex, ref TcpCipHeader header, ref byte connectMode, ref byte connectFlag)
        {
            connectMode = DH.ReadByte(buf, ref iIndex);

            // The flag byte exists only in the four-byte form of the response. For any other
            // PacketLen, connectFlag keeps whatever value the caller passed in, since it is a ref
            // parameter.
            if (header.PacketLen == 4)
            {
                connectFlag = DH.ReadByte(buf, ref iIndex);
            }

            return ParseResult.Ok;
        }
        #endregion

        #region CNT Packet Parsing
        internal ParseResult ParseCntData(byte[] buf, ref int iIndex, int iTotalBytes, ref TcpCipHeader header, int iCipId)
        {
            // iStartIdx lets the length check below measure how many bytes the length/type prefix
            // and any encapsulation layers took.
            int iStartIdx = iIndex;
            List< byte> slots = null;
            // The first length byte and the packet type byte must both be present.
            if (!HasBytes(iIndex, iTotalBytes, 2))
            {
                return ParseResult.BadPacket;
            }
            byte iDataLen = DH.ReadByte(buf, ref iIndex);
            CntPacketType ePktType = (CntPacketType)DH.ReadByte(buf, ref iIndex);
            // Each Encapsulate layer adds a slot byte followed by a new length/type pair, and the
            // loop ends at the first non-encapsulation type. The slots collected outermost-first
            // are passed to the decoder so events can carry the routing path. With no
            // encapsulation, slots stays null.
            while(ePktType == CntPacketType.Encapsulate)
            {
                if (!HasBytes(iIndex, iTotalBytes, 3))
                {
                    return ParseResult.BadPacket;
                }
                if(slots == null)
                {
                    slots = new List<byte>();
                }
                slots.Add(DH.ReadByte(buf, ref iIndex));
                iDataLen = DH.ReadByte(buf, ref iIndex);
                ePktType = (CntPacketType)DH.ReadByte(buf, ref iIndex);
            }

            // The innermost length must account for the rest of the TCP body. Example: PacketLen
            // 10, and the prefix reads moved the index 2 bytes past iStartIdx, so iDataLen must be
            // 10 - 2 - 1 = 7 or the packet is rejected.
            if (header.PacketLen - (iIndex - iStartIdx) - 1 != iDataLen)
            {
                return ParseResult.BadPacket;
            }

            CntParseDelegate pfunc;
            // Unknown CNT types fall through to Ok with no event and the index left after the type
            // byte.
            if (m_cntParseDelDict.TryGetValue(ePktType, out pfunc))
            {
                return pfunc(buf, ref iIndex, iCipId, iDataLen, slots, ePktType);
            }

            return ParseResult.Ok;
        }

        private ParseResult ParseDigital(byte[] buf, ref int iIndex, int iCipId, int iDataLen, List<byte> slots, CntPacketType type)
        {
            // Each entry's top bit is the inverse of the digital state: set means low (0), clear
            // means high (1).
            byte bit = 1;
            int start = iIndex;
            // Entries are decoded until iDataLen - 1 bytes past the starting index have been
            // consumed. For example, iDataLen 5 lets entries be read until 4 bytes are used.
            while (iIndex - start < iDataLen - 1)
            {
                short js = DH.ReadInt16Reverse(buf, ref iIndex);
                if ((js & 0x8000) != 0)
                    bit = 0;
                else
                    bit = 1;

                // The low 15 bits hold a zero-based join number, and the increment makes it
                // one-based. Example: 0x8004 gives bit 0 for join 5, and 0x0004 gives bit 1 for
                // join 5.
                js &= (short)(0x7fff); //remove last bit
                js++;

                //raise cip event ...
                TcpCipEventArgs cipEvtArgs = CnsPacker.PackCipEventArgsDigital(iCipId, js, bit, slots, (type == CntPacketType.Digital) ? CnsMsgType.Digital : CnsMsgType.DigitalWithNumRun);
                // One CipEvent is raised per entry, so a packet with several entries produces
                // several events in wire order.
                CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            }
            return ParseResult.Ok;
        }

        private ParseResult ParseAnalog(byte[] buf, ref int iIndex, int iCipId, int iDataLen, List<byte> slots, CntPacketType type)
        {
            int start = iIndex;
            while (iIndex - start < iDataLen - 1)
            {
                short js = 0;
                if (type == CntPacketType.Analog01)
                {
                    if (iDataLen == 5) //4 = remove data size, 1 (type) ; 5 = remove data size, 1 (type), 0 (num runs)
                    {
                        js = DH.ReadInt16(buf, ref iIndex);
                    }
                    else//overflow, underflow
                    {
                        // For Analog01 packets of any other length, the join number is a single
                        // byte. Every other payload length goes through this one-byte form.
                        js = DH.ReadByte(buf, ref iIndex);
                    }
                }
                else//Analog_w_num_run
                {
                    js = DH.ReadInt16(buf, ref iIndex);
                }
                // Both join formats are zero-based on the wire and raised as one-based numbers.
                js++;

                // The analog value follows its join in each entry and is passed on unsigned,
                // giving a range of 0 to 65535.
                ushort usValue = DH.ReadUInt16(buf, ref iIndex);

                //raise cip event ...
                TcpCipEventArgs cipEvtArgs = CnsPacker.PackCipEventArgsAnalog(iCipId, js, usValue, slots);
                CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            }
            return ParseResult.Ok;
        }

        private ParseResult ParseSerial02(byte[] buf, ref int iIndex, int iCipId, int iDataLen, List<byte> slots, CntPacketType type)
        {
            int start = iIndex;

            byte cmdOrCpu = 0;
            short js = 0;
            int iLen = 0;
            string sData = "";

            // The event type starts as plain serial data. Because it is declared outside the loop,
            // once a record's leading byte switches it to SerialDataToCpu, that type stays in
            // force for every later record in the same packet.
            byte cmdOrCpuId = (byte)TcpCipEventType.SerialData;

            while (iIndex - start < iDataLen - 1)
            {
                // Each record starts with a marker byte, followed by the decimal join number text,
                // a comma, the serial text and a carriage return.
                cmdOrCpu = DH.ReadByte(buf, ref iIndex);
                if (cmdOrCpu == 0x40)
                    cmdOrCpuId = (byte)TcpCipEventType.SerialDataToCpu;

                int index;
                // The search for the comma starts at iIndex. If no comma is found, or it is at
                // iIndex itself, js keeps the previous record's join number, which is 0 for the
                // first record.
                if ((index = DH.FindIndex(buf, (byte)',', iIndex)) != -1 && index > iIndex)
                {
                    iLen = index - iIndex;
                    string s = DH.ReadString(buf, ref iIndex, iLen);
                    // Unlike the binary formats, the join number is taken as the text gives it,
                    // with no one added.
                    js = Convert.ToInt16(s);

                }
                // Steps over the comma found above.
                iIndex++;

                // The serial text runs up to the next carriage return. If none is found, sData
                // keeps the previous record's text.
                if ((index = DH.FindIndex(buf, (byte)'\r', iIndex)) != -1 && index > iIndex)
                {
                    iLen = index - iIndex;

                    sData = DH.ReadString(buf, ref iIndex, iLen);
                }
                // Steps over the carriage return so the next record starts at its marker byte.
                // Example: the record 0x40 "12,abc\r" raises SerialDataToCpu for join 12 with text
                // "abc".
                iIndex++;

                //raise cip event ...
                TcpCipEventArgs cipEvtArgs = CnsPacker.PackCipEventArgsSerial(iCipId, js, sData, cmdOrCpuId, slots);
                CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            }

            return ParseResult.Ok;
        }

        /// <summary>
        /// Parse serial output of 15.
        /// </summary>
        private ParseResult ParseSerial15(byte[] buf, ref int iIndex, int iCipId, int iDataLen, List<byte> slots, CntPacketType type)
        {
            // Binary layout: a zero-based 16-bit join number, one marker byte that is passed
            // through unchanged as the event type id, then the text.
            short js = DH.ReadInt16(buf, ref iIndex);
            js++;
            byte cmdOrCpu = DH.ReadByte(buf, ref iIndex);
            // The text length is iDataLen - 4, counting off the join number, the marker byte and
            // one more byte, in keeping with the -1 the other decoders apply. Example: iDataLen 9
            // gives 5 characters of text.
            string sData = DH.ReadString(buf, ref iIndex, iDataLen - 4);

            //raise cip event ...
            TcpCipEventArgs cipEvtArgs = CnsPacker.PackCipEventArgsSerial(iCipId, js, sData, cmdOrCpu, slots);
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            return ParseResult.Ok;
        }

        /// <summary>
        /// Parse command
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="iIndex">[IN] start index; [Out] end index</param>
        /// <param name="iDataLen">Length of following data</param>
        private ParseResult ParseCommand(byte[] buf, ref int iIndex, int iCipId, int iDataLen, List<byte> slots, CntPacketType type)
        {
            // Only the command byte is read before dispatch. Only SelectiveClearAll reads further
            // fields from the buffer.
            CntCmdType cmdType = (CntCmdType)DH.ReadByte(buf, ref iIndex);
            switch (cmdType)
            {
                // These five commands carry no payload and differ only in the TcpCipEventType
                // raised, so they share ParseClearAll.
                case CntCmdType.ClearAll:
                    return ParseClearAll(iCipId, TcpCipEventType.ClearAll);
                case CntCmdType.UpdateRequestWithEOU:
                    return ParseClearAll(iCipId, TcpCipEventType.UpdateRequestWithEOU);
                case CntCmdType.ClearAllWithEOU:
                    return ParseClearAll(iCipId, TcpCipEventType.ClearAllWithEOU);
                case CntCmdType.EndofJoinQuery:
                    return ParseClearAll(iCipId, TcpCipEventType.EndofJoinQuery);
                case CntCmdType.EndofJoinReply:
                    return ParseClearAll(iCipId, TcpCipEventType.EndofJoinReply);
                case CntCmdType.EndofUpdate:
                    return ParseEOU(iCipId, slots);
                case CntCmdType.Sleep:
                    return ParseSleep(iCipId);
                case CntCmdType.Wake:
                    return ParseWake(iCipId);
                case CntCmdType.SelectiveClearAll:
                    return ParseSelectiveClearAll(buf, ref iIndex, iCipId);
                // Command bytes not listed here are consumed and ignored without an event.
                default:
                    break;
            }
            return ParseResult.Ok;
        }

        private ParseResult ParseClearAll(int iCipId, TcpCipEventType cipEventType)
        {
            // The args carry only the event type and the CIP ID, so a listener gets no join data
            // for these commands.
            TcpCipEventArgs cipEvtArgs = new TcpCipEventArgs(cipEventType, iCipId);
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);

            return ParseResult.Ok;
        }

        private ParseResult ParseSleep(int iCipId)
        {
            TcpCipEventArgs cipEvtArgs = new TcpCipEventArgs(TcpCipEventType.Sleep, iCipId);
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            return ParseResult.Ok;
        }

        private ParseResult ParseWake(int iCipId)
        {
            TcpCipEventArgs cipEvtArgs = new TcpCipEventArgs(TcpCipEventType.Wake, iCipId);
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            return ParseResult.Ok;
        }

        private ParseResult ParseEOU(int iCipId, List<byte> slots)
        {
            TcpCipEventArgs cipEvtArgs = new TcpCipEventArgs(TcpCipEventType.EndofUpdate, iCipId);
            // End of update is the one command that passes on the encapsulation slots, attached
            // through a new CnsMsg so a listener can tell which slot finished updating. Slots is
            // null when the packet had no encapsulation.
            cipEvtArgs.CnsMsg = new CnsMsg();
            cipEvtArgs.CnsMsg.Slots = slots;
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
        
            return ParseResult.Ok;
        }

        private ParseResult ParseSelectiveClearAll(byte[] buf, ref int iIndex, int iCipId)
        {
            // Reads three start/count pairs of zero-based 16-bit values and makes each one-based.
            short start = DH.ReadInt16(buf, ref iIndex);
            start++;
            short cnt1 = DH.ReadInt16(buf, ref iIndex);
            cnt1++;
            short start2 = DH.ReadInt16(buf, ref iIndex);
            start2++;
            short cnt2 = DH.ReadInt16(buf, ref iIndex);
            cnt2++;
            short start3 = DH.ReadInt16(buf, ref iIndex);
            start3++;
            short cnt3 = DH.ReadInt16(buf, ref iIndex);
            cnt3++;
            // Listeners receive the ranges as comma-separated text rather than numbers. Example:
            // raw pairs (0,9), (19,4), (0,0) become "1,10,20,5,1,1".
            string range = start.ToString() + "," + cnt1.ToString() + "," +
                             start2.ToString() + "," + cnt2.ToString() + "," +
                             start3.ToString() + "," + cnt3.ToString();
            TcpCipEventArgs cipEvtArgs = CnsPacker.PackCipEventArgsSelectiveClearAll(iCipId, range);
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            return ParseResult.Ok;
        }

        internal ParseResult ParseFITCNotLicensed(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            // The single reason code is placed in the args slot that normally holds the CIP ID.
            byte code = DH.ReadByte(buf, ref iIndex);

            TcpCipEventArgs cipEvtArgs = new TcpCipEventArgs(TcpCipEventType.FITCNotLic, code);
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);

            return ParseResult.Ok;
        }

        internal ParseResult ParseFITCRedirect(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            Crestron.Net.Utils.Http.Client.FITC.GroupServer groupServer = new Crestron.Net.Utils.Http.Client.FITC.GroupServer();

            // The secure byte is treated as a flag: 0 means not secure and any other value means
            // secure.
            byte secure = DH.ReadByte(buf, ref iIndex);
            groupServer.Port = DH.ReadUInt16(buf, ref iIndex);
            // The host name length is taken as iTotalBytes - 6, so it is measured against the
            // total byte count passed in rather than the current index.
            groupServer.Host = DH.ReadString(buf, ref iIndex, iTotalBytes - 6);
            if (secure == 0)
            {
                groupServer.Secure = Crestron.Net.Utils.Http.Client.FITC.CLOUD_FITC_SCEURE.NOT_SECURE;
            }
            else
            {
                groupServer.Secure = Crestron.Net.Utils.Http.Client.FITC.CLOUD_FITC_SCEURE.SECURE;
            }

            // The CIP ID is 0 here, and the decoded server details travel in CustParam for the
            // listener to cast back.
            TcpCipEventArgs cipEvtArgs = new TcpCipEventArgs(TcpCipEventType.FITCRedirect, 0);
            cipEvtArgs.CustParam = groupServer;
            CnsHelper.RaiseEvent(CipEvent, this, cipEvtArgs);
            return ParseResult.Ok;
        }
        #endregion

        private void ParseHidData(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            // All HID length checks are bounded by the payload end, not the buffer end, so bytes
            // of a following packet are never counted.
            int iEnd = iIndex + header.DataLen;
            if (!HasBytes(iIndex, iEnd, 1))
            {
                return;
            }
            // A first byte with both the keyboard and mouse bits set marks keyboard data, which
            // needs the 8 bytes the keyboard layout reads.
            if (((data[iIndex] & (byte)HidDataType.Kbd) != 0) && ((data[iIndex] & (byte)HidDataType.Mouse) != 0))
            {
                if (!HasBytes(iIndex, iEnd, 8))
                {
                    return;
                }
                ParseKeyboardData(data, ref iIndex, custObj);
                return;
            }
            // Works out how many bytes ParseMouseData will read for this flag byte, so it never
            // runs past the payload.
            byte flags0 = data[iIndex];
            int iNeeded = 1;
            // The exclusive (0x0C) form with low bits 0x02 reads the flag, a button byte and three
            // 16-bit values, which is 8 bytes.
            if ((flags0 & 0x0C) == 0x0C)
            {
                if ((flags0 & 0x03) == 0x02)
                    iNeeded = 8;
            }
            else if ((flags0 & 0x03) == 0x01)
            {
                // The relative form with low bits 0x01 reads the flag plus three signed delta
                // bytes, which is 4 bytes. Any other combination reads only the flag.
                iNeeded = 4;
            }
            if (!HasBytes(iIndex, iEnd, iNeeded))
            {
                return;
            }
            ParseMouseData(data, ref iIndex, custObj);
            
        }

        private void ParseAuthenticateRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string username = "";
            string password = "";

            // Two length-prefixed UTF-8 fields follow, username then password. A length of zero or
            // less yields an empty string, and any field running past the payload drops the packet
            // with no event.
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            // Only a positive length reads text. A non-positive length consumes just the 2-byte
            // prefix.
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                username = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            if (!HasBytes(iIndex, iEnd, 2))
                return;
            len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                password = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            CnsHelper.RaiseEvent(AuthenticationRequest, this, new AuthenticateRequestEventArgs(username, password, custObj));
        }

        private void ParseAuthenticateResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string message = "";
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                message = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            // The six bytes checked together hold a 32-bit status followed by a 16-bit protocol
            // value.
            if (!HasBytes(iIndex, iEnd, 6))
                return;
            int status = DH.ReadInt32(data, ref iIndex);

            // The 16-bit value is cast straight to NetworkProtocol, so its bits are passed on as
            // the enum without checking that they are defined.
            NetworkProtocol protocols = (NetworkProtocol)DH.ReadInt16(data, ref iIndex);

            CnsHelper.RaiseEvent(AuthenticationResponse, this, new AuthenticateResponseEventArgs(message, status, protocols, custObj));
        }

        private void ParseCapabilityRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string userName = "";
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                userName = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            CnsHelper.RaiseEvent(CapabilityRequest, this, new CapabilityRequestEventArgs(userName, custObj));
        }

        private void ParseCapabilityResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string version = "";
            string capability = "";

            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                version = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            if (!HasBytes(iIndex, iEnd, 2))
                return;
            len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                capability = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            // After the two strings, 8 bytes must remain for the video port.
            if (!HasBytes(iIndex, iEnd, 8))
                return;
            // The signed 64-bit value is reinterpreted as unsigned, so a value with the top bit
            // set comes through as a large positive number rather than a negative one.
            UInt64 videoPort = (UInt64)DH.ReadInt64(data, ref iIndex);

            CnsHelper.RaiseEvent(CapabilityResponse, this, new CapabilityResponseEventArgs(version, capability, videoPort, custObj));
        }

        private void ParseLanguagesRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string language = "";
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                language = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            CnsHelper.RaiseEvent(LanguagesRequest, this, new LanguagesRequestEventArgs(language, custObj));
        }

        private void ParseLanguagesResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string language = "";
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                language = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            // After the selected language comes a 16-bit count of available languages, each one
            // length-prefixed.
            List<string> languages = new List<string>();
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short nLanguages = DH.ReadInt16(data, ref iIndex);
            // A count of zero or less skips the loop, so the event then carries an empty list.
            for (int i = 0; i < nLanguages; i++)
            {
                string strLanguage = "";
                if (!HasBytes(iIndex, iEnd, 2))
                    return;
                short nLanguageLen = DH.ReadInt16(data, ref iIndex);
                // Entries with a zero or negative length are skipped, so the list can hold fewer
                // items than the count. A truncated entry drops the whole packet, including the
                // languages already read.
                if (nLanguageLen > 0)
                {
                    if (!HasBytes(iIndex, iEnd, nLanguageLen))
                        return;
                    strLanguage = DH.ReadStringUTF8(data, ref iIndex, nLanguageLen);
                    languages.Add(strLanguage);
                }
            }

            CnsHelper.RaiseEvent(LauguagessResponse, this, new LanguagesResponseEventArgs(language, languages, custObj));
        }

        private void ParseRemoteDisplaysRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string username = "";
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                username = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            CnsHelper.RaiseEvent(RemoteDisplaysRequest, this, new RemoteDisplaysRequestEventArgs(username, custObj));
        }

        private void ParseRemoteDisplaysResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            string display = "";
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short len = DH.ReadInt16(data, ref iIndex);
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                display = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            // Same layout as the languages response: a current display, a count, then
            // length-prefixed display names, with empty entries left out of the list.
            List<string> displays = new List<string>();
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short nDisplays = DH.ReadInt16(data, ref iIndex);
            for (int i = 0; i < nDisplays; i++)
            {
                string strDisplay = "";
                if (!HasBytes(iIndex, iEnd, 2))
                    return;
                short nDisplayLen = DH.ReadInt16(data, ref iIndex);
                if (nDisplayLen > 0)
                {
                    if (!HasBytes(iIndex, iEnd, nDisplayLen))
                        return;
                    strDisplay = DH.ReadStringUTF8(data, ref iIndex, nDisplayLen);
                    displays.Add(strDisplay);
                }
            }

            CnsHelper.RaiseEvent(RemoteDisplaysResponse, this, new RemoteDisplaysResponseEventArgs(display, displays, custObj));
        }

        private void ParseRemoteCmdsRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            // This request has no payload fields, so only custObj reaches the listener.
            CnsHelper.RaiseEvent(RemoteCmdsRequest, this, new RemoteCmdsRequestEventArgs(custObj));
        }

        private void ParseRemoteCmdsResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            // The list has no leading string, only a 16-bit count followed by length-prefixed
            // UTF-8 commands.
            int nCmds = DH.ReadInt16(data, ref iIndex);

            List<string> cmds = new List<string>();

            for (int i = 0; i < nCmds; i++)
            {
                if (!HasBytes(iIndex, iEnd, 2))
                    return;
                int nCmdLen = DH.ReadInt16(data, ref iIndex);
                // Zero-length commands are consumed but not added. A command that overruns the
                // payload drops the packet with no event.
                if (nCmdLen > 0)
                {
                    if (!HasBytes(iIndex, iEnd, nCmdLen))
                        return;
                    cmds.Add(DH.ReadStringUTF8(data, ref iIndex, nCmdLen));
                }
            }

            CnsHelper.RaiseEvent(RemoteCmdsResponse, this, new RemoteCmdsResponseEventArgs(ref cmds, custObj));
        }

        private void ParseRemoteCmdSend(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            // Four bytes are checked at once because the 16-bit endpoint and the 16-bit command
            // length are read back to back.
            if (!HasBytes(iIndex, iEnd, 4))
                return;
            short endpoint = DH.ReadInt16(data, ref iIndex);

            short len = DH.ReadInt16(data, ref iIndex);

            string cmd = "";
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                cmd = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            CnsHelper.RaiseEvent(RemoteCmdSend, this, new RemoteCmdSendEventArgs(endpoint, cmd, custObj));
        }

        private void ParseRemoteCmdFeedback(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            int iEnd = iIndex + header.DataLen;
            if (!HasBytes(iIndex, iEnd, 4))
                return;
            short endpoint = DH.ReadInt16(data, ref iIndex);

            short len = DH.ReadInt16(data, ref iIndex);

            string cmd = "";
            if (len > 0)
            {
                if (!HasBytes(iIndex, iEnd, len))
                    return;
                cmd = DH.ReadStringUTF8(data, ref iIndex, len);
            }

            // The feedback form adds a 16-bit result after the command text, so it is dropped when
            // those 2 bytes are missing.
            if (!HasBytes(iIndex, iEnd, 2))
                return;
            short result = DH.ReadInt16(data, ref iIndex);

            CnsHelper.RaiseEvent(RemoteCmdFeedback, this, new RemoteCmdFeedbackEventArgs(endpoint, cmd, result, custObj));
        }

        #region Mouse and Keyboard

        /// <summary>
        /// Left mouse button state.
        /// </summary>
        private MouseBtnState m_lbtnState = MouseBtnState.Released;
        /// <summary>
        /// Right mouse button state.
        /// </summary>
        private MouseBtnState m_rbtnState = MouseBtnState.Released;

        private void ParseMouseData(byte[] data, ref int iIndex, Object custObj)
        {
            MouseBtnState hidLeftButton = MouseBtnState.Released;
            MouseBtnState hidRightButton = MouseBtnState.Released;
            MouseBtnState hidMiddleButton = MouseBtnState.Released;
            int hidAxis1Reference = 0;
            int hidAxis2Reference = 0;
            int hidWheelReference = 0;
            bool hidExclusive = false;

            // The flag byte picks the format. Both 0x04 and 0x08 set means exclusive (absolute)
            // data, while 0x01 set with 0x02 clear means relative data with the buttons in the
            // flag byte itself.
            byte flags0 = DH.ReadByte(data, ref iIndex);

            // Every exclusive packet is marked exclusive in the event, even when its low bits do
            // not select the touch layout. In that case no coordinates are read, so the event
            // carries zeros.
            if (((flags0 & 0x04) != 0) && ((flags0 & 0x08) != 0))
            {
                hidExclusive = true;
                //Ok, if mouse data is exclusive
                if (((flags0 & 0x01) == 0) && ((flags0 & 0x02) != 0))
                {
                    // Only one button is taken per packet, in the priority left, right, middle. If
                    // the touch byte has both 0x01 and 0x02 set, only the left press is seen.
                    byte touch0 = DH.ReadByte(data, ref iIndex);
                    if ((touch0 & 0x01) != 0)
                        hidLeftButton = MouseBtnState.Pressed;
                    else if ((touch0 & 0x02) != 0)
                        hidRightButton = MouseBtnState.Pressed;
                    else if ((touch0 & 0x04) != 0)
                        hidMiddleButton = MouseBtnState.Pressed;

                    // Passing through ushort makes the absolute coordinates 0 to 65535 instead of
                    // letting values with the top bit set turn negative.
                    hidAxis1Reference = (ushort)DH.ReadInt16Reverse(data, ref iIndex);
                    hidAxis2Reference = (ushort)DH.ReadInt16Reverse(data, ref iIndex);
                    hidWheelReference = (ushort)DH.ReadInt16Reverse(data, ref iIndex);
                }
            }
            //Some mouse data is exclusive, the rest is there.  Same rules as above except we don't have to TAC the exclusive bit
            else if (((flags0 & 0x01) != 0) && ((flags0 & 0x02) == 0))
            {
                if ((flags0 & 0x40) != 0)
                    hidLeftButton = MouseBtnState.Pressed;
                else if ((flags0 & 0x20) != 0)
                    hidRightButton = MouseBtnState.Pressed;
                else if ((flags0 & 0x10) != 0)
                    hidMiddleButton = MouseBtnState.Pressed;

                // Relative deltas are signed bytes. For example, a byte of 0xFF becomes -1 and
                // 0x80 becomes -128.
                hidAxis1Reference = (sbyte)DH.ReadByte(data, ref iIndex);
                hidAxis2Reference = (sbyte)DH.ReadByte(data, ref iIndex);
                hidWheelReference = (sbyte)DH.ReadByte(data, ref iIndex);
            }

            // At most one event is raised per packet, in the order left-button change,
            // right-button change, middle press, plain move. A packet that changes a button does
            // not also report movement.
            if (IsMouseBtnStateChanged(ref m_lbtnState, hidLeftButton))
            {
                MouseEventArgs args = new MouseEventArgs(hidAxis1Reference, hidAxis2Reference, MouseMsgType.LButton, m_lbtnState, hidExclusive, custObj);
                CnsHelper.RaiseEvent(MouseEvent, this, args);
                // The stored state is taken back from the args after the event is raised, so
                // whatever ButtonState the args hold at that point becomes the state the next
                // packet is compared against.
                m_lbtnState = args.ButtonState;
            }
            else if (IsMouseBtnStateChanged(ref m_rbtnState, hidRightButton))
            {
                MouseEventArgs args = new MouseEventArgs(hidAxis1Reference, hidAxis2Reference, MouseMsgType.RButton, m_rbtnState, hidExclusive, custObj);
                CnsHelper.RaiseEvent(MouseEvent, this, args);
                m_rbtnState = args.ButtonState;
            }
            else if (hidMiddleButton == MouseBtnState.Pressed)
            {
                // A middle press is reported as a wheel move: x is 0 and y carries the wheel
                // value, whether absolute or relative.
                CnsHelper.RaiseEvent(MouseEvent, this, new MouseEventArgs(0, hidWheelReference, MouseMsgType.MButtonMove, MouseBtnState.Released, hidExclusive, custObj));
            }
            else
            {
                // This branch also runs for packets matching neither format, which report a zero
                // move with exclusive false.
                CnsHelper.RaiseEvent(MouseEvent, this, new MouseEventArgs(hidAxis1Reference, hidAxis2Reference, MouseMsgType.MouseMove, MouseBtnState.Released, hidExclusive, custObj));
            }
        }

        /// <summary>
        /// Reports only transitions and writes the new state through the ref parameter when one
        /// occurs. Example: stored Released and new Pressed returns true and stores Pressed, while
        /// Pressed followed by Pressed returns false and leaves the state as it is.
        /// </summary>
        private bool IsMouseBtnStateChanged(ref MouseBtnState btnStateCur, MouseBtnState btnStateNew)
        {
            if (btnStateNew == MouseBtnState.Pressed)
            {
                if (btnStateCur == MouseBtnState.Released)
                {
                    btnStateCur = btnStateNew;
                    return true;
                }
            }
            else
            {
                if (btnStateCur == MouseBtnState.Pressed)
                {
                    btnStateCur = btnStateNew;
                    return true;
                }
            }
            return false;
        }

        private void ParseKeyboardData(byte[] data, ref int iIndex, Object custObj)
        {
            // The keyboard layout is eight bytes: reserved, modifier, two key codes and a 32-bit
            // translation field. Only the modifier and the first key code reach the event.
            byte reserved = DH.ReadByte(data, ref iIndex);
            byte hidShift = DH.ReadByte(data, ref iIndex);
            byte hidKeycode1 = DH.ReadByte(data, ref iIndex);
            System.Console.WriteLine("vk={0}, mod={1}", hidKeycode1, hidShift);
            byte hidKeycode2 = DH.ReadByte(data, ref iIndex);
            // This field is read only so the index ends past the keyboard data. The second key
            // code above is likewise left unused.
            int hidVirtualKeyTranslations = DH.ReadInt32(data, ref iIndex);

            // A nonzero first key code is reported as a key press and zero as a release, with the
            // same modifier byte passed in both cases.
            if (hidKeycode1 != 0)
            {
                CnsHelper.RaiseEvent(KeyboardEvent, this, new KeyboardEventArgs(hidKeycode1, hidShift, true, custObj));
            }
            else
            {
                CnsHelper.RaiseEvent(KeyboardEvent, this, new KeyboardEventArgs(hidKeycode1, hidShift, false, custObj));
            }
        }

        #endregion

        #region AutoDiscovery Parsing
        private void ParseAutoDiscoveryQuery(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
        {
            // The fixed part is a 16-bit query flag and a 16-bit IP ID, and everything after it in
            // the payload is host name text.
            if (!HasBytes(iIndex, iIndex + header.DataLen, 4))
                return;
            AutoDiscoveryQueryEventArgs args = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.AutoDiscoveryQuery);
            args.CustParam = custParam;

            args.QueryFlag = (AutoDiscoveryQueryFlag)DH.ReadInt16(data, ref iIndex);
            args.IpId = DH.ReadInt16(data, ref iIndex);
            // The host name field is padded with NULs and cut at the first one. If no NUL is
            // present, HostName is not assigned and keeps the args default.
            string strBuf = DH.ReadString(data, ref iIndex, header.DataLen - 4);
            //remove padding ...            
            int idx = strBuf.IndexOf('\0');
            if (idx != -1)
            {
                args.HostName = strBuf.Remove(idx, strBuf.Length - idx);
            }

            //raise Auto Discovery event... 
            CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
        }

        private void ParseAutoDiscoveryQueryReponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
        {
            // The sender's address comes from custParam when it is an IPEndPoint. For any other
            // object, or null, the event's Address is null.
            IPEndPoint remoteIpEndP = custParam as IPEndPoint;

            int iEnd = iIndex + header.DataLen;
            if (!HasBytes(iIndex, iEnd, 4))
                return;
            AutoDiscoveryQueryResponseEventArgs args = new AutoDiscoveryQueryResponseEventArgs(UdpCipPacketType.AutoDiscoveryQueryResponse);
            args.QueryFlag = (AutoDiscoveryQueryFlag)DH.ReadInt16(data, ref iIndex);
            args.IpId = DH.ReadInt16(data, ref iIndex);

            AutoDiscoveryQueryResponseEventArgs args2 = args;
            // The host name is up to 256 bytes and the firmware name up to 128 bytes, each clamped
            // to what remains of the payload, so a short packet yields shorter or empty strings
            // instead of failing.
            string strBuf2 = DH.ReadString(data, ref iIndex, Math.Min(256, iEnd - iIndex)); //read host name
            string strBuf3 = DH.ReadString(data, ref iIndex, Math.Min(128, iEnd - iIndex));
            //remove padding ...
            args2.HostName = strBuf2.TrimEnd(new char[1]);
            // new char[1] holds a single '\0', so TrimEnd strips only the trailing NUL padding,
            // and NULs inside the text stay.
            args2.FirmwareName = strBuf3.TrimEnd(new char[1]);

            //raise Auto Discovery Event...
            args2.Address = remoteIpEndP == null ? null : remoteIpEndP.Address;



            // This is the only discovery handler that raises the response event. The host name
            // query and response handlers raise AutoDiscoveryQueryEvent, and the packet type in
            // the args tells them apart.
            CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args2);
        }


        /// <summary>
        /// Parse Host Name Response
        /// </summary>
        /// <param name="data"></param>
        /// <param name="iIndex"></param>
        /// <param name="header"></param>
        /// <param name="custParam"></param>
        private void ParseHostNameQueryResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
        {
            if (!HasBytes(iIndex, iIndex + header.DataLen, 4))
                return;
            AutoDiscoveryQueryEventArgs args = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.HostNameQueryResponse);
            args.CustParam = custParam;
            byte[] ips = new byte[4];
            Array.Copy(data, iIndex, ips, 0, 4); //we always dropout 4 bytes 0 before we send to the client
            System.Net.IPAddress ipAddr = new IPAddress(ips);
            args.IpAddr = ipAddr.ToString();
            iIndex += 4; //sync with above customied code.
            string strBuf = DH.ReadString(data, ref iIndex, header.DataLen - 4); //read host name
            //remove padding ...
            int idx = strBuf.IndexOf('\0');
            if (idx != -1)
            {
                args.HostName = strBuf.Remove(idx, strBuf.Length - idx);
            }

            //raise Host Name Response event...
            CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
        }

        private void OnHostNameQuery(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
        {
            // The whole payload is read as the name, so a DataLen of 0 leaves HostName unassigned.
            // Listeners get this through AutoDiscoveryQueryEvent with packet type HostNameQuery.
            AutoDiscoveryQueryEventArgs args = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.HostNameQuery);
            args.CustParam = custParam;

            //IP Address (DataLen == 0) or IP Name after 4-byte reserved bytes
            string strBuf = DH.ReadString(data, ref iIndex, header.DataLen);
            //remove padding ...
            int idx = strBuf.IndexOf('\0');
            if (idx != -1)
            {
                args.HostName = strBuf.Remove(idx, strBuf.Length - idx);
            }

            //raise Host Name Query event...
            CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
        }
        #endregion

        #region Heartbeat Parsing
        private void ParseHeartbeat(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
        {
            // Any payload is ignored and the index is not moved.
            CnsHelper.RaiseEvent(HeartbeatEvent);
        }
        #endregion

        #region Master Operation Parsing
        private void ParseMasterOperation(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
        {
            // Six bytes are required: a 4-byte IPv4 address and a 16-bit IP ID of the machine
            // issuing the operation.
            if (!HasBytes(iIndex, iIndex + header.DataLen, 6))
                return;
            MasterOperationEventArgs args = new MasterOperationEventArgs(header.PacketType);
            args.CustParam = custParam;
            // Listeners get the raw address bytes in ByteIpAddr and the dotted text form in
            // IpAddr.
            args.ByteIpAddr = new byte[4];
            Array.Copy(data, iIndex, args.ByteIpAddr, 0, 4);
            System.Net.IPAddress ipAddr = new IPAddress(args.ByteIpAddr);
            args.IpAddr = ipAddr.ToString();
            // Array.Copy does not move iIndex, so the four address bytes are skipped here before
            // the IP ID is read.
            iIndex += 4;
            args.IpId = DH.ReadInt16(data, ref iIndex);

            CnsHelper.RaiseEvent(MasterOperationEvent, this, args);
        }

        #endregion
    }
}
