/*
 * Decodes raw byte buffers from control-system connections into typed .NET events. UDP CIP packets
 * enter ParseUdpCipPacket, which reads a header and looks up the packet type in a handler table
 * built by the constructor; each handler reads its payload fields and raises the matching event
 * with the caller's custObj attached. TCP CIP framing has its own header and connect parsers, and
 * Cn payloads go through ParseCntData, which unwraps encapsulation slots and dispatches through a
 * second table that raises CipEvent once per join. Mouse button state is kept across packets so
 * that only transitions are reported, and truncated payloads come back as BadPacket rather than as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;
using System.Net.Sockets;
using Crestron.Net.Utils.Http.Client.FITC;
using System.Net;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// Parse various types of CIP protocol & Control System Native protocol packet
	/// </summary>
	public class CnsParser : IDisposable
	{
		#region Events

		// Authenticate
		public event Action<Object, AuthenticateRequestEventArgs> AuthenticationRequest;
		public event Action<Object, AuthenticateResponseEventArgs> AuthenticationResponse;

		// Capability
		public event Action<Object, CapabilityRequestEventArgs> CapabilityRequest;
		public event Action<Object, CapabilityResponseEventArgs> CapabilityResponse;

		// Languages
		public event Action<Object, LanguagesRequestEventArgs> LanguagesRequest;
		/// <summary>
		/// ParseLanguagesResponse raises this event under this exact spelling, so subscribers must
		/// attach to LauguagessResponse.
		/// </summary>
		public event Action<Object, LanguagesResponseEventArgs> LauguagessResponse;

		// Remote Display
		public event Action<Object, RemoteDisplaysRequestEventArgs> RemoteDisplaysRequest;
		public event Action<Object, RemoteDisplaysResponseEventArgs> RemoteDisplaysResponse;

		// Remote Commands
		public event Action<Object, RemoteCmdsRequestEventArgs> RemoteCmdsRequest;
		public event Action<Object, RemoteCmdsResponseEventArgs> RemoteCmdsResponse;
		/// <summary>
		/// Send and feedback events both carry the serial number read ahead of the command text.
		/// </summary>
		public event Action<Object, RemoteCmdSendEventArgs> RemoteCmdSend;
		public event Action<Object, RemoteCmdFeedbackEventArgs> RemoteCmdFeedback;

		// Monitor Status
		public event Action<Object, MonitorStatusRequestEventArgs> MonitorStatusRequest;
		public event Action<Object, MonitorStatusResponseEventArgs> MonitorStatusResponse;

		// Session Status
		public event Action<Object, SessionStatusRequestEventArgs> SessionStatusRequest;
		public event Action<Object, SessionStatusResponseEventArgs> SessionStatusResponse;

		// Device Time
		public event Action<Object, DeviceTimeRequestEventArgs> DeviceTimeRequest;

		// Clipboard
		public event Action<Object, ClipboardResponseEventArgs> ClipboardDataResponse;

		// Mouse event
		internal event Action<Object, MouseEventArgs> MouseEvent;

		// Keyboard event
		public event Action<Object, KeyboardEventArgs> KeyboardEvent;

		// Cip
		internal event Action<Object, TcpCipEventArgs> CipEvent;

		// Heartbeat
		public event Action<Int64> HeartbeatEvent;

		// Auto discovery
		public event Action<Object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;
		/// <summary>
		/// Raised by both ParseAutoDiscoveryQueryReponse and ParseHostNameQueryResponse; the args
		/// are built with different UdpCipPacketType values, which is how a subscriber can tell the
		/// two apart.
		/// </summary>
		public event Action<Object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;

		// Info request
		public event Action<Object, InfoRequestEventArgs> InfoRequest;
		public event Action<Object, InfoResponseEventArgs> InfoResponse;

		// Network & NAT master operation
		public event Action<Object, MasterOperationEventArgs> MasterOperationEvent;

		// Json data request
		public event Action<Object, JsonRequestEventArgs> JsonDataRequest;
		/// <summary>
		/// The response event reuses JsonRequestEventArgs, so request and response subscribers
		/// receive the same argument type.
		/// </summary>
		public event Action<Object, JsonRequestEventArgs> JsonDataResponse;

		#endregion //Events


		#region Private Variables
		// Controled by DELEGATE dictionary, CreateUdpCipParseDelegateDictionary()
		private Dictionary<UdpCipPacketType, UdpCipParseDelegate> m_udpCipParseDelDict = new Dictionary<UdpCipPacketType, UdpCipParseDelegate>();
		// Controled by DELEGATE dictionary, CreateCntParseDelegateDictionary()
		private Dictionary<CntPacketType, CntParseDelegate> m_cntParseDelDict = new Dictionary<CntPacketType, CntParseDelegate>();
		// For mouse event continuity
		private MouseBtnState m_lbtnState = MouseBtnState.Up;
		/// <summary>
		/// Last reported state of each button, starting Up. ParseMouseData compares every packet's
		/// button bits against these, so a button held across many packets raises one Down event
		/// and one later Up event, not an event per packet.
		/// </summary>
		private MouseBtnState m_rbtnState = MouseBtnState.Up;
		#endregion //Private Variables

		/// <summary>
		/// Both dispatch tables are filled before any parse call can run. A packet type that is not
		/// registered is accepted silently: the lookups in ParseUdpCipPacket and
		/// ParseCntDataContent return Ok and raise no event.
		/// </summary>
		public CnsParser() 
		{
			// Init parse delegate tables
			CreateUdpCipParseDelegateDictionary();
			CreateCntParseDelegateDictionary();
		}

		// Create deletage dictionary for different types of test result packet(UdpCip)
		private void CreateUdpCipParseDelegateDictionary()
		{
			// Dictionary.Add throws ArgumentException on a duplicate key, so each packet type may
			// appear only once here. Request, ack and error master packets share one handler,
			// which stores the header's packet type in its args.
			m_udpCipParseDelDict.Add(UdpCipPacketType.MasterReq, ParseMasterOperation);
			m_udpCipParseDelDict.Add(UdpCipPacketType.MasterAck, ParseMasterOperation);
			m_udpCipParseDelDict.Add(UdpCipPacketType.MasterError, ParseMasterOperation);
			m_udpCipParseDelDict.Add(UdpCipPacketType.AutoDiscoveryQuery, ParseAutoDiscoveryQuery);
			m_udpCipParseDelDict.Add(UdpCipPacketType.AutoDiscoveryQueryResponse, ParseAutoDiscoveryQueryReponse);
			// The host-name query handler raises AutoDiscoveryQueryEvent, the same event used for
			// AutoDiscoveryQuery.
			m_udpCipParseDelDict.Add(UdpCipPacketType.HostNameQuery, OnHostNameQuery);
			m_udpCipParseDelDict.Add(UdpCipPacketType.HostNameQueryResponse, ParseHostNameQueryResponse);
			m_udpCipParseDelDict.Add(UdpCipPacketType.HidData, ParseHidData);
			// Heartbeat is also the type ParseTcpCipHeader assigns when it sees the TCP heartbeat
			// byte, so both header forms end up in ParseHeartbeat.
			m_udpCipParseDelDict.Add(UdpCipPacketType.Heartbeat, ParseHeartbeat);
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
			m_udpCipParseDelDict.Add(UdpCipPacketType.MonitorStatusRequest, ParseMonitorStatusRequest);
			m_udpCipParseDelDict.Add(UdpCipPacketType.MonitorStatusResponse, ParseMonitorStatusResponse);
			m_udpCipParseDelDict.Add(UdpCipPacketType.SessionStatusRequest, ParseSessionStatusRequest);
			m_udpCipParseDelDict.Add(UdpCipPacketType.SessionStatusResponse, ParseSessionStatusResponse);
			m_udpCipParseDelDict.Add(UdpCipPacketType.DeviceTimeRequest, ParseDeviceTimeRequest);
			m_udpCipParseDelDict.Add(UdpCipPacketType.InfoRequest, ParseInfoRequest);
			m_udpCipParseDelDict.Add(UdpCipPacketType.InfoResponse, ParseInfoResponse);
			m_udpCipParseDelDict.Add(UdpCipPacketType.JsonRequest, ParseJsonRequest);
			m_udpCipParseDelDict.Add(UdpCipPacketType.JsonResponse, ParseJsonResponse);
			// Volume status responses are consumed without raising any event.
			m_udpCipParseDelDict.Add(UdpCipPacketType.VolumeStatusResponse, ParseVolumeStatusResponse);
			m_udpCipParseDelDict.Add(UdpCipPacketType.ClipboardData, ParseClipboardData);
		}

		// Create delegate dicionary for CNT packet
		private void CreateCntParseDelegateDictionary()
		{
			// Digital00 and Digital03 share one handler; the type is passed through so
			// ParseDigital can pick the matching CnsMsgType.
			m_cntParseDelDict.Add(CntPacketType.Digital00, ParseDigital);
			m_cntParseDelDict.Add(CntPacketType.Digital03, ParseDigital);
			// Both analog types share ParseAnalog, which reads a narrower join field for Analog01
			// unless the data length is 5.
			m_cntParseDelDict.Add(CntPacketType.Analog01, ParseAnalog);
			m_cntParseDelDict.Add(CntPacketType.Analog14, ParseAnalog);
			m_cntParseDelDict.Add(CntPacketType.Serial15, ParseSerial15);
			m_cntParseDelDict.Add(CntPacketType.Serial02, ParseSerial02);
			// Serial1F packets are read with the same comma and carriage-return text layout as
			// Serial02.
			m_cntParseDelDict.Add(CntPacketType.Serial1F, ParseSerial02);
			m_cntParseDelDict.Add(CntPacketType.Command, ParseCommand);
		}

		#region IDisposable Members

		/// <summary>
		/// Dispose(bool) has an empty body, so disposing leaves the dispatch tables and button
		/// state intact and later parse calls still work.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool bDisposing)
		{
		}

		#endregion IDisposable Members


		#region UDP CIP Packet
		/// <summary>
		/// ------------------------------------------------------------------
		/// |	UDPCIP Type	|	TransID	|	unused 	|	DataLen	| dataBytes	|
		/// ------------------------------------------------------------------
		/// </summary>
		/// <param name="data"></param>
		internal void ParseUdpCipPacket(byte[] data, Object custObj)
		{
			// Wrapper for a buffer that holds one packet from its first byte. The ParseResult is
			// discarded, so an incomplete or bad packet is not reported to the caller.
			int index = 0;
			ParseUdpCipPacket(data, ref index, data.Length, custObj);
		}

		internal ParseResult ParseUdpCipPacket(byte[] data, ref int iIndex, Int32 iTotalSize, Object custObj)
		{
            // Six bytes match the header layout read by ParseUdpCipHeader. When fewer remain,
            // iIndex is untouched, so the caller can retry after more bytes arrive.
            if (iTotalSize - iIndex < 6)
            {
                // Packet is in-completed
                return ParseResult.IncompletePacket;
            }

			// Read UDP CIP header
			UdpCipPacketHeader udpCipHeader;
			// TCP heartbeat header first
			if (ParseTcpCipHeader(data, ref iIndex, out udpCipHeader) == false)
				ParseUdpCipHeader(data, ref iIndex, out udpCipHeader);

			// At this point the header has been read in TCP heartbeat form when the first byte
			// matched the heartbeat type, or otherwise in UDP form. If the declared payload is not
			// fully present, IncompletePacket is returned with iIndex already past the header, so
			// a caller that retries must restore its own start index.
			if ((iTotalSize - iIndex) < udpCipHeader.DataLen)
			{
				// Packet is in-completed
				return ParseResult.IncompletePacket;
			}

			// Parse different type of "Ctrl System Native Protocol" packet
			Int32 iPacketEnd = iIndex + udpCipHeader.DataLen;
			// The declared end lets a failed handler skip exactly the payload. Example: a header
			// read from offset 0 with DataLen 10 leaves iIndex at 6, which gives iPacketEnd 16.
			UdpCipParseDelegate del;
			// An unregistered type falls through to Ok with iIndex still at the first payload
			// byte, not moved past the payload.
			if (m_udpCipParseDelDict.TryGetValue(udpCipHeader.PacketType, out del))
			{
				try
				{
					// Handlers share the buffer and advance the same ref index. On success iIndex
					// ends wherever the handler stopped reading; it is not forced to iPacketEnd.
					del(data, ref iIndex, udpCipHeader, custObj);
				}
				catch (IndexOutOfRangeException)
				{
					// Packet content does not match its declared length
					iIndex = iPacketEnd;
					// An out-of-range read means the payload was shorter than its fields required.
					// The cursor jumps to the declared end so any following packet in the buffer
					// starts at the right place.
					return ParseResult.BadPacket;
				}
				catch (ArgumentException)
				{
					// Packet content does not match its declared length
					iIndex = iPacketEnd;
					// ArgumentException, which Array.Copy throws when fewer bytes remain than
					// requested, is handled the same way.
					return ParseResult.BadPacket;
				}
			}

			// Ok is returned both for handled types and for types with no registered handler.
			return ParseResult.Ok;
		}

		// ------------------------------------------------------------------
		// |	UDPCIP Type	|	TransID	|	unused 	|	DataLen	| dataBytes	|
		// ------------------------------------------------------------------
		private void ParseUdpCipHeader(byte[] data, ref int iIndex, out UdpCipPacketHeader header)
		{
			// Fields are read in the order drawn above. The column marked unused is kept as Flags,
			// which ParseHostNameQueryResponse later reads as a query flag.
			header.PacketType = (UdpCipPacketType)DH.ReadByte(data, ref iIndex);
			header.TransNumber = DH.ReadByte(data, ref iIndex);
			header.Flags = DH.ReadUInt16(data, ref iIndex);
			header.DataLen = DH.ReadUInt16(data, ref iIndex);
		}

		// Control System TCP packet header: Heartbeat only
		// ------------------------------------------------------------
		// |	PacketType	|###| 		DataLen		| 		Flags		|
		// ------------------------------------------------------------
		private bool ParseTcpCipHeader(byte[] data, ref int iIndex, out UdpCipPacketHeader header)
		{
			// Peeks at the current byte without consuming it. Only the TCP heartbeat value selects
			// this alternate layout, in which DataLen comes before Flags.
			if (data[iIndex] == (byte)(TcpCipPacketType.Heartbeat))
			{
				header.PacketType = UdpCipPacketType.Heartbeat;
				// Steps over the type byte that was just compared, so the length field is read
				// next.
				iIndex += 1; // Skip one byte
				header.DataLen = DH.ReadUInt16(data, ref iIndex);
				header.Flags = DH.ReadUInt16(data, ref iIndex);
				// The TCP form has no transaction number, so it is zeroed.
				header.TransNumber = 0;
				return true;
			}
			else
			{
				// Out parameters must be assigned on every path. These Dummy values are
				// overwritten by ParseUdpCipHeader whenever this method returns false, and iIndex
				// has not moved.
				header.PacketType = UdpCipPacketType.Dummy;
				header.DataLen = 0;
				header.Flags = 0;
				header.TransNumber = 0;
				return false;
			}
		}
		#endregion UDP CIP Packet


		#region TCP CIP Packet
		// In unexpanded Control System communication protocol, header format is
		// _________________________________________________
		// |		cmd		|		data length			|
		// |	1 Byte		|	Low byte	|	high byte	|
		// |_______________|_______________|_______________|
		// 
		// In expanded Control System communication protocol, header format is
		// _________________________________________________
		// |		cmd		|		data length			|
		// |	1 Byte		|	high byte	|	low byte	|
		// |_______________|_______________|_______________|
		//
		//
		internal ParseResult ParseTcpCipHeader(byte[] buf, ref int iIndex, Int32 iTotalBytes, out TcpCipHeader header)
		{
			// The size is checked before any read, so a short buffer never throws here. header is
			// still assigned because it is an out parameter.
			if ((iTotalBytes-iIndex) < CnsPacker.CipHeaderSize)
			{
				// Packet is in-completed
				header.Type = TcpCipPacketType.Dummy;
				header.PacketLen = 0;
				return ParseResult.IncompletePacket;
			}

			header.Type = (TcpCipPacketType)DH.ReadByte(buf, ref iIndex);
			// PacketLen counts the bytes after this header. Unlike the first check, the
			// IncompletePacket return below leaves iIndex past the header.
			header.PacketLen = DH.ReadUInt16(buf, ref iIndex);

			if ((iTotalBytes - iIndex) < header.PacketLen)
			{
				// Packet is in-completed
				return ParseResult.IncompletePacket;
			}

			// On Ok, iIndex is at the first payload byte and the whole payload is in buf. The
			// connect parsers below make no length check of their own before reading.
			return ParseResult.Ok;
		}

		// Lowest byte of CipId = client'(mobile) session ID
		internal ParseResult ParseTcpCipConnect(byte[] buf, ref int iIndex, ref int iCipId, ref byte connectMode)
		{
			// Advance to lowest byte of CipId (also client (mobile) session ID)
			iIndex += 4;
			// Four bytes are skipped by a plain increment before the CipId field; the connect mode
			// follows it. The result is always Ok.
			iCipId = DH.ReadInt16(buf, ref iIndex);

            // Not important in TCP protocol.
            connectMode = DH.ReadByte(buf, ref iIndex);

            return ParseResult.Ok;
		}

		/// <summary>
		/// Reads the DHCP-style record described below: CipId, then a requested CipId that is read
		/// and dropped, the connect mode, and a connect flag that is also dropped. Unlike
		/// ParseTcpCipConnect it skips no leading bytes, so iIndex must already be on the CipId
		/// field.
		/// </summary>
		internal ParseResult ParseTcpCipConnectDhcp(byte[] buf, ref int iIndex, ref int iCipId, ref byte connectMode)
		{
			// DHCP style: <FF> <length 2Byte> <connect bytes> <cipid 2Byte> <requested cipid 2Byte> <connect mode 1Byte> <connect flag 1Byte>;
			// Non-DHCP style: <FF> <length 2Byte> <connect bytes> <cipid 2Byte> <connect mode 1Byte> <connect flag 1Byte>;
			iCipId = DH.ReadInt16(buf, ref iIndex);
			DH.ReadInt16(buf, ref iIndex);

            // Not important in TCP protocol.
            connectMode = DH.ReadByte(buf, ref iIndex);
			// Consuming the unused connect flag leaves iIndex after the complete record.
			DH.ReadByte(buf, ref iIndex);
			return ParseResult.Ok;
		}

		/// <summary>
		/// The connect flag is read only for a four-byte payload. For any other length, connectFlag
		/// keeps whatever value the caller passed in, because it is a ref parameter.
		/// </summary>
		internal ParseResult ParseTcpCipConnectResponse(byte[] buf, ref int iIndex, ref TcpCipHeader header, ref byte connectMode, ref byte connectFlag)
		{
			connectMode = DH.ReadByte(buf, ref iIndex);
			if (header.PacketLen == 4)
				connectFlag = DH.ReadByte(buf, ref iIndex);

			return ParseResult.Ok;
		}
		#endregion TCP CIP Packet


		#region Cn(2/3) CIP Packet
		// Packet format
		// 0Xf0 <2 byte packet length> <2F <4 byte seed> OR 3F>
		// <00 <echo data including cntype cmd echo> 00>
		// 00 <data including prepended cmd type> <70 <Analog smp> <Analog data>...>
		internal ParseResult ParseCntData(byte[] buf, ref int iIndex, Int32 iTotalBytes, ref TcpCipHeader header, Int32 iCipId)
		{
			// Out-of-range and argument errors from a truncated payload become BadPacket. Unlike
			// ParseUdpCipPacket, iIndex is left wherever the failed read stopped.
			try
			{
				return ParseCntDataContent(buf, ref iIndex, ref header, iCipId);
			}
			catch (IndexOutOfRangeException)
			{
				// "Parse Cn data faild; packet content is invalid."
				return ParseResult.BadPacket;
			}
			catch (ArgumentException)
			{
				// "Parse Cn data faild; packet content is invalid."
				return ParseResult.BadPacket;
			}
		}

		private ParseResult ParseCntDataContent(byte[] buf, ref int iIndex, ref TcpCipHeader header, Int32 iCipId)
		{
			// iDataEnd holds the payload's starting position; the length check after the loop
			// measures the bytes consumed from here.
			Int32 iDataEnd = iIndex;
			List<Byte> slots = null;
			Byte dataLen = 0;
			CntPacketType type;
			// After the wrappers, the last length byte must equal PacketLen minus the bytes
			// consumed minus 1. Example: PacketLen 7 with no wrapper consumes 2 bytes, so dataLen
			// must be 7 - 2 - 1 = 4. One wrapper consumes 5, so its inner dataLen must be
			// PacketLen - 6.
			dataLen = DH.ReadByte(buf, ref iIndex);
			type = (CntPacketType)DH.ReadByte(buf, ref iIndex);
			// C3 code, check for encapsulate or rejoin
			while (type == CntPacketType.Encapsulate)
			{
				if (slots == null)
				{
					slots = new List<Byte>();
				}
				// Each Encapsulate wrapper adds one slot byte and is followed by another length
				// byte and type byte, so nested wrappers yield slots outermost first. With no
				// wrapper, slots stays null and every handler passes null on.
				slots.Add(DH.ReadByte(buf, ref iIndex));
				dataLen = DH.ReadByte(buf, ref iIndex);
				type = (CntPacketType)DH.ReadByte(buf, ref iIndex);
			}

			// Validate packet length
			if (header.PacketLen - (iIndex-iDataEnd) - 1 != dataLen)
			{
				// "Parse Cn data faild; data length is invalid."
				return ParseResult.BadPacket;
			}

			// Parse different type of "Ctrl System Native Protocol" packet
			CntParseDelegate del;
			if (m_cntParseDelDict.TryGetValue(type, out del))
			{
				// The handler's ParseResult is returned as is. Unmapped types return Ok with
				// iIndex right after the type byte.
				return del(buf, ref iIndex, iCipId, dataLen, slots, type);
			}

			return ParseResult.Ok;
		}

		// Parse Cn data
		private ParseResult ParseDigital(byte[] buf, ref int iIndex, Int32 iCipId, Int32 iDataLen, List<Byte> slots, CntPacketType type) 
		{
			Int16 iJoin;
			Int32 iValue = 1;
			// Entries are two bytes each, and the loop runs while fewer than iDataLen - 1 bytes
			// have been consumed. So iDataLen 3 yields one join (0 < 2, then 2 stops the loop),
			// and 5 yields two.
			Int32 iDataEnd = iIndex;
			// Each entry is a 2 byte join: the top bit is the inverted value, the rest is the join from 0

			while ((iIndex - iDataEnd) < iDataLen-1)
			{
				// A set top bit means value 0 and a clear top bit means value 1; the low 15 bits
				// are a zero-based join, made one-based below. Example: 0x8004 gives join 5 with
				// value 0, and 0x0004 gives join 5 with value 1.
				iJoin = DH.ReadInt16Reverse(buf, ref iIndex);

				// Retrieve bit
				if ((iJoin & 0x8000) != 0)
				{
					iValue = 0;
				}
				else
				{
					iValue = 1;
				}
				// Remove valid bit
				iJoin &=  0x7fff;

				// Retrieve join, from 0
				iJoin++;

				// One CipEvent is raised per join. Every event in the packet carries the same
				// slots list and the Digital00 or Digital03 message type that matches the packet
				// type.
				TcpCipEventArgs cnsArgs = CnsPacker.PackCipEventArgsDigital(iCipId, iJoin, iValue, slots, type == CntPacketType.Digital00 ? CnsMsgType.Digital00 : CnsMsgType.Digital03);
				CnsHelper.RaiseEvent(CipEvent, this, cnsArgs);
			}

			return ParseResult.Ok;
		}

		private ParseResult ParseAnalog(byte[] buf, ref int iIndex, Int32 iCipId, Int32 iDataLen, List<Byte> slots, CntPacketType type) 
		{
			Int16 iJoinData;
			UInt16 iValue;
			// Analog14 entries are a two-byte join and a two-byte value, so iDataLen 5 yields one
			// entry and 9 yields two. Analog01 uses the two-byte join only when iDataLen is
			// exactly 5; otherwise it uses a single-byte join, giving three bytes per entry, so
			// iDataLen 4 yields one.
			Int32 iDataEnd = iIndex;

			while ((iIndex - iDataEnd) < iDataLen-1)
			{
				iJoinData = 0;
				if (type == CntPacketType.Analog01)
				{
					// Small Analogs in C3 may not work correctly because they're 1 byte type
					if (iDataLen == 5)
					{
						// Fill in ok, 2 byte analog
						iJoinData = DH.ReadInt16(buf, ref iIndex);
					}
					else
					{
						iJoinData = DH.ReadByte(buf, ref iIndex);
					}
				}
				else
				{
					iJoinData = DH.ReadInt16(buf, ref iIndex);
				}
				// Retrieve join, from 0
				iJoinData++;

				// The value is kept unsigned, so the full 0 to 65535 range is passed through
				// unchanged.
				iValue = DH.ReadUInt16(buf, ref iIndex);

				// Each entry raises its own CipEvent with the one-based join and the raw value.
				TcpCipEventArgs cnsArgs = CnsPacker.PackCipEventArgsAnalog(iCipId, iJoinData, iValue, slots);
				CnsHelper.RaiseEvent(CipEvent, this, cnsArgs);
			}

			return ParseResult.Ok;
		}

		/// <summary>
		/// Each text entry is a leading byte ('@' marks an alternate serial), decimal join digits,
		/// a comma, the value text and a carriage return (0x0D). The leading byte is consumed
		/// whether or not it is '@'. The join is used as sent, with none of the +1 adjustment of
		/// the binary handlers.
		/// </summary>
		private ParseResult ParseSerial02(byte[] buf, ref int iIndex, Int32 iCipId, Int32 iDataLen, List<Byte> slots, CntPacketType type) 
		{
			Int32 iDataEnd = iIndex;
			Int16 iJoinData=0;
			Int32 iLength = 0;
			String strValue = "";
			Byte iSignalType = (Byte)CnsSignalType.Serial;

			// Parse different type of data
			while ((iIndex-iDataEnd)<iDataLen-1)
			{
				// '@' marks an alternate serial.
				if (DH.ReadByte(buf, ref iIndex) == (Byte)'@')
				{
					iSignalType = (Byte)CnsSignalType.AlternateSerial;	// Skip serial sign 
				}

				// Get join index
				Int32 index = DH.FindIndex(buf, (byte)',', iIndex);
				// A join is read only when a comma is found after the cursor. Non-numeric join
				// text makes Convert.ToInt16 throw FormatException, which is neither
				// IndexOutOfRangeException nor ArgumentException.
				if (index != -1 && index > iIndex)
				{
					iLength = index - iIndex;
					iJoinData = Convert.ToInt16(DH.ReadString(buf, ref iIndex, iLength));
				}
				// One byte is stepped over for the separator whether or not a comma was found.
				iIndex++;					// Skip ","
				// Get join value
				index = DH.FindIndex(buf, 0x0D, iIndex);
				if (index != -1 && index > iIndex)
				{
					iLength = index - iIndex;
					strValue = DH.ReadString(buf, ref iIndex, iLength);
				}
				// The carriage return is stepped over the same way, which places iIndex at the
				// next entry's leading byte.
				iIndex++;					// Skip ENDSTRING

				// Serial 02
				TcpCipEventArgs cnsArgs = CnsPacker.PackCipEventArgsSerial(iCipId, iJoinData, strValue, iSignalType, slots);
				// Each entry raises one serial CipEvent tagged Serial or AlternateSerial.
				CnsHelper.RaiseEvent(CipEvent, this, cnsArgs);
			}

			return ParseResult.Ok;
		}

		/// <summary>
		/// Holds a single binary entry: a join made one-based, a signal-type byte taken straight
		/// from the packet, then the text filling the rest. The text length is iDataLen - 4, so
		/// iDataLen 10 gives 6 bytes of text.
		/// </summary>
		private ParseResult ParseSerial15(byte[] buf, ref int iIndex, Int32 iCipId, Int32 iDataLen, List<Byte> slots, CntPacketType type) 
		{
			// Get join data
			Int16 iJoinData = DH.ReadInt16(buf, ref iIndex);
			// Retrieve join, from 0
			iJoinData++;

			// Serial sign
			Byte iSignalType = DH.ReadByte(buf, ref iIndex);

			// Get join value
			String strValue = DH.ReadString(buf, ref iIndex, iDataLen-4);

			// Serial 15
			TcpCipEventArgs cnsArgs = CnsPacker.PackCipEventArgsSerial(iCipId, iJoinData, strValue, iSignalType, slots);
			CnsHelper.RaiseEvent(CipEvent, this, cnsArgs);

			return ParseResult.Ok;
		}

		/// <summary>
		/// Reads one command byte and dispatches on it. An unrecognised command returns Ok and
		/// raises nothing. Five commands differ only in the TcpCipEventType handed to
		/// ParseClearAll.
		/// </summary>
		private ParseResult ParseCommand(byte[] buf, ref int iIndex, Int32 iCipId, Int32 iDataLen, List<Byte> slots, CntPacketType type) 
		{
			// Skip command tag
			CntCmdType CmdType = (CntCmdType)DH.ReadByte(buf, ref iIndex);
			switch (CmdType)
			{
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
				// End of update is the only command that passes the encapsulation slots on to
				// subscribers.
				return ParseEOU(iCipId, slots);

			case CntCmdType.Sleep:
				return ParseSleep(iCipId);

			case CntCmdType.Wake:
				return ParseWake(iCipId);

			case CntCmdType.SelectiveClearAll:
				// Selective clear all is the only command that reads further payload after the
				// command byte.
				return ParseSelectiveClearAll(buf, ref iIndex, iCipId);
			}

			return ParseResult.Ok;
		}

		/// <summary>
		/// Raises a CipEvent that carries only the event type and CipId; it serves every
		/// payload-free command, not just ClearAll.
		/// </summary>
		private ParseResult ParseClearAll(Int32 iCipId, TcpCipEventType cipEventType) 
		{
			TcpCipEventArgs args = new TcpCipEventArgs(cipEventType, iCipId);
			CnsHelper.RaiseEvent(CipEvent, this, args);

			return ParseResult.Ok;
		}

		/// <summary>
		/// Sleep and Wake raise bare CipEvents in the same way, each with a fixed event type.
		/// </summary>
		private ParseResult ParseSleep(Int32 iCipId) 
		{
			TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.Sleep, iCipId);
			CnsHelper.RaiseEvent(CipEvent, this, args);

			return ParseResult.Ok;
		}

		private ParseResult ParseWake(Int32 iCipId) 
		{
			TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.Wake, iCipId);
			CnsHelper.RaiseEvent(CipEvent, this, args);

			return ParseResult.Ok;
		}

		/// <summary>
		/// The slots reach subscribers through a fresh CnsMsg. They are null when the packet had no
		/// Encapsulate wrapper.
		/// </summary>
		private ParseResult ParseEOU(Int32 iCipId, List<Byte> slots) 
		{
			TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.EndofUpdate, iCipId);
			args.CnsMsg = new CnsMsg();
			args.CnsMsg.Slots = slots;
			CnsHelper.RaiseEvent(CipEvent, this, args);

			return ParseResult.Ok;
		}

		/// <summary>
		/// Reads six join fields in a fixed order (digital, analog, serial, serial signal, smp, smp
		/// signal), makes each one-based, and joins them with commas. Example: raw values
		/// 0,1,2,3,4,5 give the string "1,2,3,4,5,6".
		/// </summary>
		private ParseResult ParseSelectiveClearAll(byte[] buf, ref int iIndex, Int32 iCipId) 
		{
			Int16 iDigJoin;
			Int16 iAngJoin;
			Int16 iSerJoin;
			Int16 iSerSigJoin;
			Int16 iSmpJoin;
			Int16 iSmpSigJoin;
			String strClearalls;

			// C3 code "case 0x0b: // Selective clear all"
			iDigJoin = DH.ReadInt16(buf, ref iIndex);
			iDigJoin++;
			iAngJoin = DH.ReadInt16(buf, ref iIndex);
			iAngJoin++;
			iSerJoin = DH.ReadInt16(buf, ref iIndex);
			iSerJoin++;
			iSerSigJoin = DH.ReadInt16(buf, ref iIndex);
			iSerSigJoin++;
			iSmpJoin = DH.ReadInt16(buf, ref iIndex);
			iSmpJoin++;
			iSmpSigJoin = DH.ReadInt16(buf, ref iIndex);
			iSmpSigJoin++;
			strClearalls = iDigJoin + "," + iAngJoin + "," + iSerJoin + "," + iSerSigJoin + "," + iSmpJoin + "," + iSmpSigJoin;

			TcpCipEventArgs cnsArgs = CnsPacker.PackCipEventArgsSelectiveClearAll(iCipId, strClearalls);
			CnsHelper.RaiseEvent(CipEvent, this, cnsArgs);

			return ParseResult.Ok;
		}
		#endregion Cn(2/3) CIP Packet


		#region CIP Event
		// Not licensed. When RM tries to create more joins than license allocates, DM will send this.
		internal ParseResult ParseFITCNotLicensed(byte[] buf, ref int iIndex, int iTotalBytes)
		{
			// The single status byte is placed in the args in the position where other CipEvents
			// carry a CipId.
			byte bytStatusCode = DH.ReadByte(buf, ref iIndex);
			TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.FITCNotLic, bytStatusCode);
			CnsHelper.RaiseEvent(CipEvent, this, args);

			return ParseResult.Ok;
		}

		/// <summary>
		/// The payload is a secure byte, then a port field, then the host text. The host takes
		/// iTotalBytes - CipHeaderSize - 3 bytes, the 3 being the secure byte and the port, so
		/// iTotalBytes must count the header as well as the payload. Example: iTotalBytes 20 gives
		/// 17 - CipHeaderSize bytes of host text.
		/// </summary>
		internal ParseResult ParseFITCRedirect(byte[] buf, ref int iIndex, int iTotalBytes)
		{
			GroupServer fitcGroupServer = new GroupServer();
			byte bytSecure = DH.ReadByte(buf, ref iIndex);
			fitcGroupServer.Port = DH.ReadUInt16(buf, ref iIndex);
			fitcGroupServer.Host = DH.ReadString(buf, ref iIndex, iTotalBytes - CnsPacker.CipHeaderSize - 3);
			// Zero selects unsecure; any other value selects secure.
			if (bytSecure == 0x00)
				fitcGroupServer.Secure = CLOUD_FITC_SCEURE.CLOUD_FITC_UNSCEURE;
			else
				fitcGroupServer.Secure = CLOUD_FITC_SCEURE.CLOUD_FITC_SCEURE;

			// The CipId position holds 0, and the group server travels in CustParam.
			TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.FITCRedirect, 0);
			args.CustParam = fitcGroupServer;

			CnsHelper.RaiseEvent(CipEvent, this, args);

			return ParseResult.Ok;
		}
		#endregion CIP Event

		/// <summary>
		/// Peeks at the first payload byte without consuming it. When bits 0x01 and 0x02 are both
		/// set the packet goes to the keyboard parser; any other combination goes to the mouse
		/// parser. Both parsers then read that byte again as their own flag byte.
		/// </summary>
		private void ParseHidData (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			if ((data[iIndex] & 0x01) != 0 && (data[iIndex] & 0x02) != 0)
				ParseKeyboardData (data, ref iIndex, custObj);
			else
				ParseMouseData (data, ref iIndex, custObj);
		}

		/// <summary>
		/// Two length-prefixed UTF-8 strings, service name then account. A length of zero or less
		/// reads no text and leaves the string empty, and the next length field follows straight
		/// after. Most handlers below use the same pattern.
		/// </summary>
		private void ParseAuthenticateRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String serviceName = "";
			String strAccount = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				serviceName = DH.ReadStringUTF8(data, ref iIndex, len);
			len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(AuthenticationRequest, this, new AuthenticateRequestEventArgs(serviceName, strAccount, custObj));
		}

		/// <summary>
		/// Parse JSON data request
		/// </summary>
		/// <param name="data"></param>
		/// <param name="iIndex"></param>
		/// <param name="header"></param>
		private void ParseJsonRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// The payload is a single length-prefixed UTF-8 string. Because the length is Int16, a
			// negative value reads no text.
			String strData = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strData = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(JsonDataRequest, this, new JsonRequestEventArgs(strData, custObj));
		}

		/// <summary>
		/// Parse JSON data response
		/// </summary>
		/// <param name="data"></param>
		/// <param name="iIndex"></param>
		/// <param name="header"></param>
		private void ParseJsonResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// Same layout as the request; the result is raised on JsonDataResponse using the
			// request args type.
			String strData = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strData = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(JsonDataResponse, this, new JsonRequestEventArgs(strData, custObj));
		}

		private void ParseVolumeStatusResponse (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// The status field is read only to move past it.
			DH.ReadInt16(data, ref iIndex);
		}

		private void ParseClipboardData(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strData = "";

			// The clipboard text uses the same Int16 length prefix; a non-positive length raises
			// the event with an empty string.
			Int16 dataLen = DH.ReadInt16(data, ref iIndex);
			if (dataLen > 0)
				strData = DH.ReadStringUTF8(data, ref iIndex, dataLen);

			CnsHelper.RaiseEvent(ClipboardDataResponse, this, new ClipboardResponseEventArgs(strData, custObj));
		}

		/// <summary>
		/// The account string is followed by an Int32 result code and a 16-bit protocol field cast
		/// to NetworkProtocol. A value outside the enum still casts without error.
		/// </summary>
		private void ParseAuthenticateResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strAccount = "";
			Int32 iRet = 0;
			NetworkProtocol enumProtocol = NetworkProtocol.STANDARD;

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);
			iRet = DH.ReadInt32(data, ref iIndex);
			enumProtocol = (NetworkProtocol)(UInt16)DH.ReadInt16(data, ref iIndex);

			CnsHelper.RaiseEvent(AuthenticationResponse, this, new AuthenticateResponseEventArgs(strAccount, iRet, enumProtocol, custObj));
		}

		private void ParseInfoRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String msg = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				msg = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(InfoRequest, this, new InfoRequestEventArgs(msg, custObj));
		}

		private void ParseInfoResponse (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String msg = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				msg = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(InfoResponse, this, new InfoResponseEventArgs(msg, custObj));
		}

		private void ParseCapabilityRequest (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strAccount = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(CapabilityRequest, this, new CapabilityRequestEventArgs(strAccount, custObj));
		}

		/// <summary>
		/// The account and room capability strings are followed by a 64-bit mask reinterpreted as
		/// unsigned, so a set top bit becomes a large positive value instead of a negative number.
		/// </summary>
		private void ParseCapabilityResponse (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strAccount = "";
			String strRoomCapability = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);
			len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strRoomCapability = DH.ReadStringUTF8(data, ref iIndex, len);
			UInt64 ulCapabilities = (UInt64)(DH.ReadInt64(data, ref iIndex));

			CnsHelper.RaiseEvent(CapabilityResponse, this, new CapabilityResponseEventArgs(strAccount, strRoomCapability, ulCapabilities, custObj));
		}

		private void ParseLanguagesRequest (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strAccount = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(LanguagesRequest, this, new LanguagesRequestEventArgs(strAccount, custObj));
		}

		private void ParseLanguagesResponse (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strAccount = "";
			String strLang = "";
			List<String> listLang = new List<String>();

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);
			// A count field follows the account. Entries with a zero or negative length are read
			// but not added, so listLang can be shorter than the count, and a count of zero or
			// less gives an empty list.
			Int16 iEncodedLangCount = DH.ReadInt16(data, ref iIndex);
			for (Int16 index = 0; index < iEncodedLangCount; index++)
			{
				strLang = "";
				len = DH.ReadInt16(data, ref iIndex);
				if (len > 0)
				{
					strLang = DH.ReadStringUTF8(data, ref iIndex, len);
					listLang.Add(strLang);
				}
			}

			CnsHelper.RaiseEvent(LauguagessResponse, this, new LanguagesResponseEventArgs(strAccount, listLang, custObj));
		}

		private void ParseRemoteDisplaysRequest (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strAccount = "";

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);

			CnsHelper.RaiseEvent(RemoteDisplaysRequest, this, new RemoteDisplaysRequestEventArgs(strAccount, custObj));
		}

		private void ParseRemoteDisplaysResponse (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strAccount = "";
			String strDisplayName = "";
			List<String> listDisplayName = new List<String>();

			Int16 len = DH.ReadInt16(data, ref iIndex);
			if (len > 0)
				strAccount = DH.ReadStringUTF8(data, ref iIndex, len);
			// The display list follows the same rule: count first, and only entries with positive
			// length are kept.
			Int16 iEncodedDisplayCount = DH.ReadInt16(data, ref iIndex);
			for (Int16 index = 0; index < iEncodedDisplayCount; index++)
			{
				strDisplayName = "";
				len = DH.ReadInt16(data, ref iIndex);
				if (len > 0)
				{
					strDisplayName = DH.ReadStringUTF8(data, ref iIndex, len);
					listDisplayName.Add(strDisplayName);
				}
			}

			CnsHelper.RaiseEvent(RemoteDisplaysResponse, this, new RemoteDisplaysResponseEventArgs(strAccount, listDisplayName, custObj));
		}

		/// <summary>
		/// This request has no payload fields to read; only custObj is passed on.
		/// </summary>
		private void ParseRemoteCmdsRequest (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			CnsHelper.RaiseEvent(RemoteCmdsRequest, this, new RemoteCmdsRequestEventArgs(custObj));
		}

		private void ParseRemoteCmdsResponse (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			String strCmd = "";
			List<String> listCommands = new List<String>();
			// Unlike the languages and displays responses, this payload starts straight with the
			// count and has no account string. The list is handed to the args by ref.
			Int16 encodedCmdCount = DH.ReadInt16(data, ref iIndex);
			for (Int16 index = 0; index < encodedCmdCount; index++)
			{
				Int16 iLength = DH.ReadInt16(data, ref iIndex);
				if (iLength > 0)
				{
					strCmd = DH.ReadStringUTF8(data, ref iIndex, iLength);
					listCommands.Add(strCmd);
				}
			}

			CnsHelper.RaiseEvent(RemoteCmdsResponse, this, new RemoteCmdsResponseEventArgs(ref listCommands, custObj));
		}

		/// <summary>
		/// Payload is a serial number, then length-prefixed command text.
		/// </summary>
		private void ParseRemoteCmdSend (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			Int16 iSerialNum = DH.ReadInt16(data, ref iIndex);
			Int16 iLength = DH.ReadInt16(data, ref iIndex);
			String strCmd = "";
			if (iLength > 0)
				strCmd = DH.ReadStringUTF8(data, ref iIndex, iLength);

			CnsHelper.RaiseEvent(RemoteCmdSend, this, new RemoteCmdSendEventArgs(iSerialNum, strCmd, custObj));
		}

		private void ParseRemoteCmdFeedback(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			Int16 iSerialNum = DH.ReadInt16(data, ref iIndex);
			Int16 iLength = DH.ReadInt16(data, ref iIndex);
			String strCmd = "";
			if (iLength > 0)
				strCmd = DH.ReadStringUTF8(data, ref iIndex, iLength);

			// Parse feedback value
			Int16 iValue = DH.ReadInt16(data, ref iIndex);

			CnsHelper.RaiseEvent(RemoteCmdFeedback, this, new RemoteCmdFeedbackEventArgs(iSerialNum, strCmd, iValue, custObj));
		}

		private void ParseMonitorStatusRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// The payload is not read; the args get a fixed 0.
			CnsHelper.RaiseEvent(MonitorStatusRequest, this, new MonitorStatusRequestEventArgs(0, custObj));
		}

		private void ParseMonitorStatusResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// The single 16-bit status value is the whole payload read here.
			Int16 iValue = DH.ReadInt16(data, ref iIndex);
			CnsHelper.RaiseEvent(MonitorStatusResponse, this, new MonitorStatusResponseEventArgs(iValue, custObj));
		}

		private void ParseSessionStatusRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// As with the monitor request, no payload is read and the args get 0.
			CnsHelper.RaiseEvent(SessionStatusRequest, this, new SessionStatusRequestEventArgs(0, custObj));
		}

		private void ParseSessionStatusResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			Int16 iValue = DH.ReadInt16(data, ref iIndex);
			CnsHelper.RaiseEvent(SessionStatusResponse, this, new SessionStatusResponseEventArgs(iValue, custObj));
		}

		private void ParseDeviceTimeRequest(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// Again no payload is read and the args get 0.
			CnsHelper.RaiseEvent(DeviceTimeRequest, this, new DeviceTimeRequestEventArgs(0, custObj));
		}

		// 1Bit 0 mouse move, 1 wheel, need 2 or more bytes, [b0, xHigh, xLow, yHigh, yLow], if wheel, [b1, zHigh, xLow]
		//					Or 2 or more bytes, Lbutton and Rbutton have change[Droid base on Cn], [b0, xHigh, xLow, yHigh, yLow], 
		// 2Bit 0 mouse pad, 1 is other hid device, not handle it now
		// 3Bit 0 relative position, and 5 bytes, 1 absolute position, not support now
		// 4Bit 0 distinguish wheel or move
		// 7Bit-8Bit: reserved, ("10" L button down) ("01" r button, high on 0 near click pad, low near screen) if it have change, 2bytes are [data1, data2...datan](but Cn support only), [b0, xLow, xHigh, yLow, yHigh], the left, right button status
		private void ParseMouseData(Byte[] buf, ref Int32 iIndex, Object custObj)
		{
			// Unless a branch below fills them in, buttons stay Up and the coordinates stay 0, so
			// a flag byte matching neither branch reads nothing more and produces a move event at
			// (0, 0).
			MouseBtnState L_State = MouseBtnState.Up;
			MouseBtnState R_State = MouseBtnState.Up;
			MouseBtnState W_State = MouseBtnState.Up;
			Int32 x = 0;
			Int32 y = 0;
			Int32 z = 0;
			bool bIsAbsoluteMode = false;

			Byte bMove = DH.ReadByte(buf, ref iIndex);
			// Bits 0x04 and 0x08 both set mean absolute mode. Coordinates and a button byte follow
			// only when 0x01 is clear and 0x02 is set; in any other case absolute mode still
			// reports (0, 0).
			if (((int)bMove & 0x04) != 0 && ((int)bMove & 0x08) != 0)
			{
				bIsAbsoluteMode = true;
				if (((int)bMove & 0x01) == 0 && ((int)bMove & 0x02) != 0)
				{
					Byte bData = DH.ReadByte(buf, ref iIndex);
					if (((int)bData & 0x01) != 0)
						L_State = MouseBtnState.Down;
					else if (((int)bData & 0x02) != 0)
						R_State = MouseBtnState.Down;
					else if (((int)bData & 0x04) != 0)
						W_State = MouseBtnState.Down;

					// Each coordinate is cast through UInt16, so absolute positions range from 0
					// to 65535 and never go negative.
					x = (UInt16)DH.ReadInt16Reverse(buf, ref iIndex);
					y = (UInt16)DH.ReadInt16Reverse(buf, ref iIndex);
					z = (UInt16)DH.ReadInt16Reverse(buf, ref iIndex);
				}
			}
			else if (((int)bMove & 0x01) != 0 && ((int)bMove & 0x02) == 0)
			{
				// In relative mode the button bits sit in the flag byte itself: 0x40 left, 0x20
				// right, 0x10 wheel. Only the first match counts, so left wins over right and
				// right over wheel.
				if (((int)bMove & 0x40) != 0)
					L_State = MouseBtnState.Down;
				else if (((int)bMove & 0x20) != 0)
					R_State = MouseBtnState.Down;
				else if (((int)bMove & 0x10) != 0)
					W_State = MouseBtnState.Down;

				// Relative deltas are signed bytes: 0xFF gives -1 and 0x80 gives -128.
				x = (SByte)DH.ReadByte(buf, ref iIndex);
				y = (SByte)DH.ReadByte(buf, ref iIndex);
				z = (SByte)DH.ReadByte(buf, ref iIndex);
			}

			// At most one event is raised per packet, checked in the order left transition, right
			// transition, wheel, move. Example: left held across three packets raises LBTN Down on
			// the first and plain moves on the other two, and the first packet without 0x40 raises
			// LBTN Up.
			if (IsMouseBtnStateChanged(ref m_lbtnState, L_State))
			{
				MouseEventArgs mouseArgs = new MouseEventArgs(x, y, MouseMsgType.MSGTYPE_LBTN, m_lbtnState, bIsAbsoluteMode, custObj);

				CnsHelper.RaiseEvent(MouseEvent, this, mouseArgs);
				// The stored state is taken from the args after the event has been raised, rather
				// than from the value IsMouseBtnStateChanged already wrote.
				m_lbtnState = mouseArgs.ButtonState;
			}
			else if (IsMouseBtnStateChanged(ref m_rbtnState, R_State))
			{
				MouseEventArgs mouseArgs = new MouseEventArgs(x, y, MouseMsgType.MSGTYPE_RBTN, m_rbtnState, bIsAbsoluteMode, custObj);

				CnsHelper.RaiseEvent(MouseEvent, this, mouseArgs);
				m_rbtnState = mouseArgs.ButtonState;
			}
			else if (W_State == MouseBtnState.Down)
			{
				// A wheel event puts 0 in the x position and the z delta in the y position, with
				// the button state Up.
				CnsHelper.RaiseEvent(MouseEvent, this, new MouseEventArgs(0, z, MouseMsgType.MSGTYPE_WHEEL, MouseBtnState.Up, bIsAbsoluteMode, custObj));
			}
			else
			{
				CnsHelper.RaiseEvent(MouseEvent, this, new MouseEventArgs(x, y, MouseMsgType.MSGTYPE_MOVE, MouseBtnState.Up, bIsAbsoluteMode, custObj));
			}
		}

		/// <summary>
		/// Reports only transitions. It returns true, and writes the new state through the ref,
		/// when Down arrives while the stored state is Up, or when any non-Down state arrives while
		/// the stored state is Down. Repeated Down or repeated Up returns false and leaves the
		/// stored state unchanged.
		/// </summary>
		private bool IsMouseBtnStateChanged(ref MouseBtnState btnStateCur, MouseBtnState btnStateNew)
		{
			if (btnStateNew == MouseBtnState.Down)
			{
				if (btnStateCur == MouseBtnState.Up)
				{
					btnStateCur = btnStateNew;
					return true;
				}
			}
			else
			{
				if (btnStateCur == MouseBtnState.Down)
				{
					btnStateCur = btnStateNew;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parse HID keyboard data
		/// </summary>
		/// <param name="buf"></param>
		/// <returns></returns>
		private void ParseKeyboardData(Byte[] buf, ref Int32 iIndex, Object custObj) 
		{
			// The first read consumes the flag byte that ParseHidData peeked at. It is followed by
			// the modifier, the key code and one more ignored byte, then four bytes skipped by
			// increment, for eight bytes in all. Each key is also written to the console.
			DH.ReadByte(buf, ref iIndex);
			Byte bModifier = DH.ReadByte(buf, ref iIndex);
			Byte bKey = DH.ReadByte(buf, ref iIndex);
			Console.WriteLine("vk={0}, mod={1}", bKey, bModifier);
			DH.ReadByte(buf, ref iIndex);
			iIndex += 4; // Skip keychar

			// A nonzero key code is raised with true and a zero code with false; the modifier is
			// passed in both cases.
			if (bKey != 0)
			{
				CnsHelper.RaiseEvent(KeyboardEvent, this, new KeyboardEventArgs((UInt16)bKey, (UInt16)bModifier, true, custObj));
			}
			else
			{
				CnsHelper.RaiseEvent(KeyboardEvent, this, new KeyboardEventArgs((UInt16)bKey, (UInt16)bModifier, false, custObj));
			}
		}

		/// <summary>
		/// The query flag and IpId fields take 4 of the payload bytes, so the host name is read as
		/// DataLen - 4 bytes (DataLen 36 gives 32) and cut at the first NUL. If the text has no
		/// NUL, HostName is not assigned.
		/// </summary>
		private void ParseAutoDiscoveryQuery(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
		{
			AutoDiscoveryQueryEventArgs args = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.AutoDiscoveryQuery);
			// Store client socket inside EventArgs
			args.CustParam = custParam;

			// Get query flag and control IpId
			args.QueryFlag = (AutoDiscoveryQueryFlag)DH.ReadInt16(data, ref iIndex);
			args.IpId = DH.ReadInt16(data, ref iIndex);

			// Parse host name
			string strData = DH.ReadString(data, ref iIndex, header.DataLen - 4);
			int iIndNull = strData.IndexOf('\0');
			if (iIndNull != -1)
				args.HostName = strData.Remove(iIndNull, strData.Length - iIndNull);

			CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
		}

		private void ParseAutoDiscoveryQueryReponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
		{
			// The sender's address comes from custParam only when it is an IPEndPoint; any other
			// object, or null, leaves Address null.
			IPEndPoint server = custParam as IPEndPoint;
			AutoDiscoveryQueryResponseEventArgs args = new AutoDiscoveryQueryResponseEventArgs(UdpCipPacketType.AutoDiscoveryQueryResponse);
			// Set fixed values
			args.QueryFlag = (AutoDiscoveryQueryFlag)DH.ReadInt16(data, ref iIndex);
			args.IpId = DH.ReadInt16(data, ref iIndex);

            // Hostname on unit (legacy DM products) is a 256 byte string. It should hold another 128 byte string contain firmware version.
            // But some of products firmware, say, CP3, doesn't report firmware string. In this case, we have to parse fixed size.
            string strData1 = DH.ReadString(data, ref iIndex, 256);
            string strData2 = DH.ReadString(data, ref iIndex, 128);

            // "\0"` of C++ doesn't equal to C# string.Empty. Use `trimEnd` here.
            args.HostName = strData1.TrimEnd('\0');
            // TrimEnd removes trailing NULs only, so a NUL inside the text is kept. The query
            // parsers instead cut at the first NUL.
            args.FirmwareName = strData2.TrimEnd('\0');
            if (server == null)
                args.Address = null;
            else
                args.Address = server.Address;

			CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args);
		}

		private void ParseHostNameQueryResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
		{
			AutoDiscoveryQueryResponseEventArgs args = new AutoDiscoveryQueryResponseEventArgs(UdpCipPacketType.HostNameQueryResponse);
			args.CustParam = custParam;
			// The flag comes from the header's Flags field, not from the payload.
			args.Flag = (AutoDiscoveryQueryFlag)header.Flags;
            // Store UDP server ip address. Server responses with its subnet wireless ip address to us.
            byte[] ipV4Bytes = new byte[4];
            // If fewer than 4 bytes remain, Array.Copy throws ArgumentException, which
            // ParseUdpCipPacket turns into BadPacket.
            Array.Copy(data, iIndex, ipV4Bytes, 0, 4);
            args.Address = new IPAddress(ipV4Bytes);
            iIndex += 4;

			// Parse host name
			string strData = DH.ReadString(data, ref iIndex, header.DataLen - 4);
			int iIndNull = strData.IndexOf('\0');
			if (iIndNull != -1)
                args.HostName = strData.Remove(iIndNull, strData.Length - iIndNull);

			CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args);
		}

		private void OnHostNameQuery(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
		{
			AutoDiscoveryQueryEventArgs args = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.HostNameQuery);
			args.CustParam = custParam;

			// Parse host name
			string strData = DH.ReadString(data, ref iIndex, header.DataLen);
			int iIndNull = strData.IndexOf('\0');
			if (iIndNull != -1)
				args.HostName = strData.Remove(iIndNull, strData.Length - iIndNull);

			CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
		}

		private void ParseHeartbeat(byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custObj)
		{
			// Re-reads the two bytes just before the payload: the Flags field when the TCP
			// heartbeat header was used, or DataLen when the UDP header was used. A value of 8
			// means an 8-byte timestamp follows, which is read and raised; any other value raises
			// 0 and reads nothing more.
			Int32 iNextIndex = iIndex - 2;
			if (DH.ReadUInt16(data, ref iNextIndex) == 8)
			{
				// This is heartbeat packet
				Int64 heartbeatTimeStamp = DH.ReadInt64(data, ref iIndex);
				CnsHelper.RaiseEvent(HeartbeatEvent, heartbeatTimeStamp);
			}
			else
			{
				// Send it back
				CnsHelper.RaiseEvent(HeartbeatEvent, 0L);
			}
		}

		// MasterReq from control system contains IP address and IP ID
		private void ParseMasterOperation (byte[] data, ref int iIndex, UdpCipPacketHeader header, Object custParam)
		{
			// One handler serves MasterReq, MasterAck and MasterError, so the header's packet type
			// is stored in the args for subscribers to tell them apart.
			MasterOperationEventArgs args = new MasterOperationEventArgs(header.PacketType);

			// Store client socket inside EventArgs
			args.CustParam = custParam;

			args.ByteIpAddr = new byte[4];
			// The four raw IPv4 bytes are kept both as bytes and as IPAddress.ToString text. If
			// fewer than 4 bytes remain, Array.Copy throws ArgumentException and the packet
			// becomes BadPacket.
			Array.Copy (data, iIndex, args.ByteIpAddr, 0, 4);
			IPAddress ipAddress = new IPAddress(args.ByteIpAddr);
			args.IpAddr = ipAddress.ToString();
			iIndex += 4;
			// The IpId field follows the address and is the last field read.
			args.IpId = DH.ReadInt16(data, ref iIndex);

			CnsHelper.RaiseEvent(MasterOperationEvent, this, args);
		}
	}
}
