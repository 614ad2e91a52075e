/*
 * Decodes UDP CIP datagrams and TCP CIP packet bodies from byte buffers, and reports each
 * recognised message by raising an event rather than returning it. Two dictionaries, filled once
 * in the constructor, map a packet-type value to a handler. The UDP map covers discovery,
 * host-name, master-operation, HID input and heartbeat packets. The CNT map covers digital,
 * analog, serial and command payloads. Parsers share a ref index that moves forward as fields are
 * read, and the TCP-side methods return ParseResult so a stream reader can wait for more bytes.
 * The last left and right mouse button states persist between calls, so button events fire only on
 * transitions.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Utils.SystemInput;

namespace Crestron.Net.Socket
{
     public class CnsParser : IDisposable
    {
	internal event Action<object, MouseEventArgs> MouseEvent;
	public event Action<ushort, ushort, bool> KeyStateChanged;
	internal event Action<object, TcpCipEventArgs> CipEvent;
	public event Action HeartbeatEvent;
	public event Action<object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;
	public event Action<object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;
	public event Action<object, MasterOperationEventArgs> MasterOperationEvent;

	/// <summary>
	/// Keyed by the header's packet type. Several types may share one handler: the three
	/// master-operation types all go to ParseMasterOperation, which copies the type into its event
	/// args.
	/// </summary>
	private Dictionary<UdpCipPacketType, UdpCipParseDelegate> m_udpCipParseDelDict = new Dictionary<UdpCipPacketType, UdpCipParseDelegate>();
	/// <summary>
	/// Keyed by the CNT type byte found after any encapsulation. The paired types (Digital and
	/// Digital39, Analog01 and Analog20) share a handler, which branches on the type it is given.
	/// </summary>
	private Dictionary<CntPacketType, CntParseDelegate> m_cntParseDelDict = new Dictionary<CntPacketType, CntParseDelegate>();

	/// <summary>
	/// Last reported left and right button states. ParseMouseData compares each new report against
	/// these, so a held button produces one press event and one release event, not one per report.
	/// </summary>
	private MouseBtnState   m_lbtnState;
	private MouseBtnState   m_rbtnState;

	/// <summary>
	/// Both maps are built here and never changed afterwards. Dictionary.Add throws on a repeated
	/// key, so each packet type may appear only once in each builder.
	/// </summary>
	public CnsParser()
	{
	    CreateUdpCipParseDelegateDictionary();
	    CreateCntParseDelegateDictionary();
	}

	private void CreateUdpCipParseDelegateDictionary()
	{
	    m_udpCipParseDelDict.Add(UdpCipPacketType.MultiPurpose, ParseMasterOperation);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.ClientHello, ParseMasterOperation);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.ServerHello , ParseMasterOperation);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.AutoDiscoveryQuery, ParseAutoDiscoveryQuery);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.AutoDiscoveryQueryResponse, ParseAutoDiscoveryQueryReponse);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.HostNameQuery, OnHostNameQuery);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.HostNameQueryResponse, ParseHostNameQueryResponse);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.HidData, ParseHidData);
	    m_udpCipParseDelDict.Add(UdpCipPacketType.Heartbeat, ParseHeartbeat);
	}

	private void CreateCntParseDelegateDictionary()
	{
	    m_cntParseDelDict.Add(CntPacketType.Digital, ParseDigital);
	    m_cntParseDelDict.Add(CntPacketType.Digital39, ParseDigital);
	    m_cntParseDelDict.Add(CntPacketType.Analog01, ParseAnalog);
	    m_cntParseDelDict.Add(CntPacketType.Analog20, ParseAnalog);
	    m_cntParseDelDict.Add(CntPacketType.Serial21, ParseSerial15);
	    m_cntParseDelDict.Add(CntPacketType.Serial02, ParseSerial02);
	    m_cntParseDelDict.Add(CntPacketType.Cmd, ParseCommand);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool bDisposing)
	{
	}

	/// <summary>
	/// Convenience entry for a single datagram: parsing starts at offset zero and the whole array
	/// counts as available. The result is discarded, so a short datagram is silently ignored.
	/// </summary>
	internal void ParseUdpCipPacket(byte[] data, object custObj)
	{
	    int iIndex = 0;
	    ParseUdpCipPacket(data, ref iIndex, data.Length, custObj);
	}

	/// <summary>
	/// Parses one packet starting at iIndex. When too few bytes remain for the declared body, it
	/// returns IncompletePacket after the header has already been read, so iIndex is no longer at
	/// the packet start. Types with no handler are skipped over. Example: with DataLen 10 and the
	/// body starting at 6, the next packet starts at 16.
	/// </summary>
	internal ParseResult ParseUdpCipPacket(byte[] data, ref int iIndex, int iTotalSize, object custObj)
	{
	    // The header is read only when at least six bytes remain after iIndex.
	    if ((iTotalSize - iIndex) < 6)
	    {
		return ParseResult.IncompletePacket;
	    }

	    UdpCipPacketHeader header;
	    ParseUdpCipHeader(data, ref iIndex, out header);

	    if ((iTotalSize - iIndex) < header.DataLen)
	    {
		return ParseResult.IncompletePacket;
	    }

	    int iEnd = iIndex + header.DataLen;
	    UdpCipParseDelegate parseCallback;
	    if (m_udpCipParseDelDict.TryGetValue(header.PacketType, out parseCallback))
	    {
		parseCallback(data, ref iIndex, header, custObj);
	    }
	    // the next packet on a stream starts after the declared body, whatever the callback read
	    iIndex = iEnd;

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Reads the header fields in wire order: type, transaction number, flags, then body length.
	/// The header struct is assigned field by field, so every field must be set here before the out
	/// parameter is considered assigned.
	/// </summary>
	private void ParseUdpCipHeader(byte[] data, ref int iIndex, out UdpCipPacketHeader header)
	{
	    header.PacketType = (UdpCipPacketType) DH.ReadByte(data, ref iIndex);
	    header.TransNumber = DH.ReadByte(data, ref iIndex);
	    header.Flags = DH.ReadUInt16(data, ref iIndex);
	    header.DataLen = DH.ReadUInt16(data, ref iIndex);
	}

	/// <summary>
	/// On a short buffer the header is set to Dummy with length zero, so callers still get a
	/// defined value. A length shortfall after the header is read returns IncompletePacket with
	/// iIndex already moved past the three header bytes.
	/// </summary>
	internal ParseResult ParseTcpCipHeader(byte[] buf, ref int iIndex, int iTotalBytes, out TcpCipHeader header)
	{
	    if ((iTotalBytes - iIndex) < 3)
	    {
		header.Type = TcpCipPacketType.Dummy;
		header.PacketLen = 0;
		return ParseResult.IncompletePacket;
	    }

	    header.Type = (TcpCipPacketType) DH.ReadByte(buf, ref iIndex);
	    header.PacketLen = DH.ReadUInt16(buf, ref iIndex);

	    if ((iTotalBytes - iIndex) < header.PacketLen)
	    {
		return ParseResult.IncompletePacket;
	    }

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Skips four bytes before the CIP id and does not consult the total size, so the caller must
	/// already have confirmed that the packet length covers these fields.
	/// </summary>
	internal ParseResult ParseTcpCipConnect(byte[] buf, ref int iIndex,
		ref int iCipId, ref byte connectMode)
	{
	    iIndex += 4;
	    iCipId = DH.ReadInt16(buf, ref iIndex);
	    connectMode = DH.ReadByte(buf, ref iIndex);

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Field order differs from ParseTcpCipConnect: the id comes first, followed by a reserved
	/// word, the mode and a trailing filler byte.
	/// </summary>
	internal ParseResult ParseTcpCipConnectDhcp(byte[] buf, ref int iIndex,
		ref int iCipId, ref byte connectMode)
	{
	    iCipId = DH.ReadInt16(buf, ref iIndex);
	    // reserved
	    DH.ReadInt16(buf, ref iIndex);
	    connectMode = DH.ReadByte(buf, ref iIndex);
	    // skip 1 filler
	    DH.ReadByte(buf, ref iIndex);

	    return ParseResult.Ok;
	}

	/// <summary>
	/// connectFlag is read only when the declared packet length is exactly 4. For any other length
	/// the caller's ref value is left untouched, so it should be initialised beforehand.
	/// </summary>
	internal ParseResult ParseTcpCipConnectResponse(byte[] buf, ref int iIndex,
		ref TcpCipHeader header, ref byte connectMode, ref byte connectFlag)
	{
	    connectMode = DH.ReadByte(buf, ref iIndex);
	    if (header.PacketLen == 4)
	    {
		connectFlag = DH.ReadByte(buf, ref iIndex);
	    }
	    return ParseResult.Ok;
	}

	// Not licensed. When RM tries to create more joins than license allocates, DM will send this.
	internal ParseResult ParseFITCNotLicensed(byte[] buf, ref int iIndex, int iTotalBytes)
	{
		// The status byte is passed as the event's numeric argument, where other events carry the
		// CIP id.
		byte bytStatusCode = DH.ReadByte(buf, ref iIndex);
		TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.FITCNotLic, bytStatusCode);
		CnsHelper.RaiseEvent(CipEvent, this, args);

		return ParseResult.Ok;
	}

	internal ParseResult ParseFITCRedirect(byte[] buf, ref int iIndex, int iTotalBytes)
	{
		// Reads a secure flag, a port and a host name into a group-server object, and delivers it
		// through the event's CustParam.
		Crestron.Net.Utils.Http.Client.FITC.GroupServer fitcGroupServer = new Crestron.Net.Utils.Http.Client.FITC.GroupServer();
		byte bytSecure = DH.ReadByte(buf, ref iIndex);
		fitcGroupServer.Port = DH.ReadUInt16(buf, ref iIndex);
		// The host takes the rest of the packet after the 3-byte header, the secure byte and the
		// 2-byte port.
		fitcGroupServer.Host = DH.ReadString(buf, ref iIndex, iTotalBytes - 6);
		// Only the value zero means unsecured; any other byte value selects the secured setting.
		if (bytSecure == 0x00)
			fitcGroupServer.Secure = Crestron.Net.Utils.Http.Client.FITC.CLOUD_FITC_SCEURE.CLOUD_FITC_UNSCEURE;
		else
			fitcGroupServer.Secure = Crestron.Net.Utils.Http.Client.FITC.CLOUD_FITC_SCEURE.CLOUD_FITC_SCEURE;

		TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.FITCRedirect, 0);
		args.CustParam = fitcGroupServer;

		CnsHelper.RaiseEvent(CipEvent, this, args);

		return ParseResult.Ok;
	}

	/// <summary>
	/// Walks through zero or more Encapsulate layers, collecting one slot byte from each, before
	/// reaching the real CNT type. The length byte read before each type is kept only from the
	/// innermost layer. That value must equal the bytes left in the packet minus one, or the packet
	/// is rejected as BadPacket. Example: PacketLen 5 with no encapsulation consumes 2 bytes, so
	/// 5-2-1 = 2, and the length byte must be 2.
	/// </summary>
	internal ParseResult ParseCntData(byte[] buf, ref int iIndex, int iTotalBytes,
		ref TcpCipHeader header, int iCipId)
	{
	    int iOrigIndex = iIndex;
	    List<byte> slots = null;
	    byte byIndex = DH.ReadByte(buf, ref iIndex);

	    CntPacketType type = (CntPacketType) DH.ReadByte(buf, ref iIndex);
	    
	    while (type == CntPacketType.Encapsulate)
	    {
		// slots stays null when the payload is not encapsulated, and handlers pass this null on
		// unchanged.
		if (slots == null)
		{slots = new List<byte>();}
		slots.Add(DH.ReadByte(buf, ref iIndex));
		byIndex = DH.ReadByte(buf, ref iIndex);
		type = (CntPacketType) DH.ReadByte(buf, ref iIndex);
	    }

	    int slotsLen = header.PacketLen - (iIndex - iOrigIndex) - 1;
	    if(slotsLen != byIndex)
	    {
		return ParseResult.BadPacket;
	    }

	    CntParseDelegate parseCallback;
	    if(m_cntParseDelDict.TryGetValue(type, out parseCallback))
	    {
		// The validated length byte is passed on as iDataLen. Each handler treats iDataLen - 1 as
		// the number of payload bytes that follow the type byte.
		return parseCallback(buf, ref iIndex, iCipId, byIndex, slots, type);
	    }

	    // An unknown CNT type still returns Ok, with iIndex left just after the type byte.
	    return ParseResult.Ok;
	}

	/// <summary>
	/// Each 16-bit entry carries one join: the top bit set means state 0 and clear means state 1,
	/// and the low 15 bits plus one give the join number. Example: an entry value of 0x8004 gives
	/// join 5 with state 0. Entries are decoded until iDataLen - 1 bytes are consumed.
	/// </summary>
	private ParseResult ParseDigital(byte[] buf, ref int iIndex, int iCipId,
		int iDataLen, List<byte> slots, CntPacketType type)
	{
	    int state=1;
	    int origIndex = iIndex;

	    while ((iIndex - origIndex) < (iDataLen - 1))
	    {
		short index = DH.ReadInt16Reverse(buf, ref iIndex);

		if ((index & 0x8000) != 0)
		{state = 0;}
		else
		{state = 1;}

		index &= 0x7FFF;

		index ++;

		TcpCipEventArgs e = 
		   CnsPacker.PackCipEventArgsDigital(iCipId, index, state, slots, 
					 (type == CntPacketType.Digital)?CnsMsgType.Digital:CnsMsgType.DigitalExt);

		CnsHelper.RaiseEvent(CipEvent, this, e);
	    }

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Decodes index/value pairs until iDataLen - 1 bytes are consumed, raising one analog event
	/// per pair. The index is shifted to one-based before reporting.
	/// </summary>
	private ParseResult ParseAnalog(byte[] buf, ref int iIndex, int iCipId,
		int iDataLen, List<byte> slots, CntPacketType type)
	{
	    int origIndex = iIndex;

	    while ((iIndex - origIndex) < (iDataLen - 1))
	    {
		short index=0;
		// Analog01 uses a 16-bit index only when iDataLen is 5 and a single-byte index otherwise;
		// Analog20 always uses a 16-bit index. Example: iDataLen 4 with Analog01 gives a one-byte
		// index plus a two-byte value, which is exactly 3 payload bytes.
		if (type == CntPacketType.Analog01)
		{
		    if (iDataLen == 5)
		    {
			index = DH.ReadInt16(buf, ref iIndex);
		    }
		    else
		    {
			index = DH.ReadByte(buf, ref iIndex);
		    }
		}
		else
		{
		    index = DH.ReadInt16(buf, ref iIndex);
		}

		index ++;

		ushort value = DH.ReadUInt16(buf, ref iIndex);

		TcpCipEventArgs e = CnsPacker.PackCipEventArgsAnalog(iCipId,
					index, value, slots);

		CnsHelper.RaiseEvent(CipEvent, this, e);

	    }

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Each entry is text: a pad byte, a decimal join number, a comma, the string, then a carriage
	/// return. index, str and serialType are declared outside the loop, so if a delimiter is
	/// missing, the previous entry's value is reported again. Once any entry's pad byte is 0x40,
	/// serialType stays 4 for the rest of the packet.
	/// </summary>
	private ParseResult ParseSerial02(byte[] buf, ref int iIndex, int iCipId,
		int iDataLen, List<byte> slots, CntPacketType type)
	{
	    int origIndex = iIndex;

	    byte endPad = 0;
	    short index = 0;
	    int strLen = 0;
	    string str = "";
	    byte serialType = 3;

	    while ((iIndex - origIndex) < (iDataLen - 1))
	    {
		endPad = DH.ReadByte(buf, ref iIndex);

		if (endPad == 0x40)
		{serialType = 4;}

		int iComma = DH.FindIndex(buf, (byte)',', iIndex);
		if (iComma != -1 && iComma > iIndex)
		{
		    strLen = iComma - iIndex;
		    string strIndex = DH.ReadString(buf, ref iIndex, strLen);
		    // Convert.ToInt16 throws on text that is not a decimal number, or on a value outside
		    // the short range.
		    index = Convert.ToInt16(strIndex);
		}
		// Steps over the comma, or over one byte if no comma was found after iIndex.
		iIndex++;

		int iNewLine = DH.FindIndex(buf, 0x0D, iIndex);
		if (iNewLine != -1 && iNewLine > iIndex)
		{
		    str = DH.ReadString(buf, ref iIndex, (iNewLine - iIndex));
		}
		// Steps over the carriage return that ends the entry.
		iIndex++;

		TcpCipEventArgs e = CnsPacker.PackCipEventArgsSerial(iCipId,
					index, str, serialType, slots);

		CnsHelper.RaiseEvent(CipEvent, this, e);
	    }

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Handles a single entry, not a loop: a 16-bit join index, a type byte, then iDataLen - 4
	/// bytes of text. Lengths below 4, or a buffer too short for the payload, give BadPacket.
	/// Example: iDataLen 10 gives 2 + 1 + 6 = 9 payload bytes.
	/// </summary>
	private ParseResult ParseSerial15(byte[] buf, ref int iIndex, int iCipId,
		int iDataLen, List<byte> slots, CntPacketType type)
	{
	    if (iDataLen < 4 || (buf.Length - iIndex) < (iDataLen - 1))
	    {
		return ParseResult.BadPacket;
	    }

	    short index = DH.ReadInt16(buf, ref iIndex);
	    index ++;
	    byte serialType = DH.ReadByte(buf, ref iIndex);
	    string str = DH.ReadString(buf, ref iIndex, (iDataLen - 4));

	    TcpCipEventArgs e = CnsPacker.PackCipEventArgsSerial(iCipId, index,
					str, serialType, slots);

	    CnsHelper.RaiseEvent(CipEvent, this, e);

	    return ParseResult.Ok;
	}

	/// <summary>
	/// The first payload byte selects the command. Most commands raise an event carrying only the
	/// CIP id. Unrecognised commands return Ok without raising anything.
	/// </summary>
	private ParseResult ParseCommand(byte[] buf, ref int iIndex, int iCipId,
					int iDataLen, List<byte> slots, CntPacketType type)
	{
	    CntCmdType cmdType = (CntCmdType) DH.ReadByte(buf, ref iIndex);

	    switch (cmdType)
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
		    return ParseEOU(iCipId, slots);

		case CntCmdType.Sleep:
		    return ParseSleep(iCipId);

		case CntCmdType.Wake:
		    return ParseWake(iCipId);
		    
		case CntCmdType.SelectiveClearAll:
		    return ParseSelectiveClearAll(buf, ref iIndex, iCipId);

		default:
		    break;
	    }

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Shared by five command kinds, which differ only in the event type passed in.
	/// </summary>
	private ParseResult ParseClearAll(int iCipId, TcpCipEventType cipEventType)
	{
	    TcpCipEventArgs e = new TcpCipEventArgs(cipEventType, iCipId);

	    CnsHelper.RaiseEvent(CipEvent, this, e);

	    return ParseResult.Ok;
	}

	private ParseResult ParseSleep(int iCipId)
	{
	    TcpCipEventArgs e = new TcpCipEventArgs(TcpCipEventType.Sleep, iCipId);

	    CnsHelper.RaiseEvent(CipEvent, this, e);

	    return ParseResult.Ok;
	}

	private ParseResult ParseWake(int iCipId)
	{
	    TcpCipEventArgs e = new TcpCipEventArgs(TcpCipEventType.Wake, iCipId);

	    CnsHelper.RaiseEvent(CipEvent, this, e);

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Unlike the other commands, end-of-update passes the encapsulation slots on, through a CnsMsg
	/// attached to the event.
	/// </summary>
	private ParseResult ParseEOU(int iCipId, List<byte> slots)
	{
	    TcpCipEventArgs e = new TcpCipEventArgs(TcpCipEventType.EndofUpdate, iCipId);
	    e.CnsMsg = new CnsMsg();
	    e.CnsMsg.Slots = slots;

	    CnsHelper.RaiseEvent(CipEvent, this, e);

	    return ParseResult.Ok;
	}
	/// <summary>
	/// Reads six 16-bit limits, in the order digital, analog, serial with a signal and join value
	/// for each. Each limit is incremented and joined into a comma-separated string. Example: raw
	/// values 9,19,4,4,0,0 become "10,20,5,5,1,1".
	/// </summary>
	private ParseResult ParseSelectiveClearAll(byte[] buf, ref int iIndex, int iCipId)
	{
	    short digSigMax = DH.ReadInt16(buf, ref iIndex);
	    digSigMax ++;
	    short digJoinMax = DH.ReadInt16(buf, ref iIndex);
	    digJoinMax ++;
	    short anaSigMax = DH.ReadInt16(buf, ref iIndex);
	    anaSigMax ++;
	    short anaJoinMax = DH.ReadInt16(buf, ref iIndex);
	    anaJoinMax ++;
	    short serSigMax = DH.ReadInt16(buf, ref iIndex);
	    serSigMax ++;
	    short serJoinMax = DH.ReadInt16(buf, ref iIndex);
	    serJoinMax ++;

	    string str = (digSigMax).ToString() + "," 
		    + (digJoinMax).ToString() + ","
		    + (anaSigMax).ToString() + ","
		    + (anaJoinMax).ToString() + ","
		    + (serSigMax).ToString() + ","
		    + (serJoinMax).ToString();

	    TcpCipEventArgs e = CnsPacker.PackCipEventArgsSelectiveClearAll(iCipId, str);
	    
	    CnsHelper.RaiseEvent(CipEvent, this, e);

	    return ParseResult.Ok;
	}

	/// <summary>
	/// Needs at least four bytes from iIndex. Bit 0x02 of the first byte chooses keyboard over
	/// mouse. That byte is not consumed here: the mouse parser reads it as the button byte, and the
	/// keyboard parser reads it as the modifier.
	/// </summary>
	private void ParseHidData(byte[] data, ref int iIndex, UdpCipPacketHeader header, object custObj)
	{
	    if ((data.Length - iIndex) < 4)
	    {
		return;
	    }

	    if ((data[iIndex] & 0x02) == 0x00)
	    {
		ParseMouseData(data, ref iIndex);
	    }
	    else
	    {
		ParseKeyboardData(data, ref iIndex);

	    }
	}

	/// <summary>
	/// Each report raises exactly one event, checked in order of priority: a left-button
	/// transition, a right-button transition, a middle-button wheel report, and otherwise a plain
	/// move.
	/// </summary>
	private void ParseMouseData(byte[] data, ref int iIndex)
	{
	    MouseBtnState leftBtnState = MouseBtnState.Released ;
	    MouseBtnState rightBtnState = MouseBtnState.Released ;
	    MouseBtnState middleBtnState = MouseBtnState.Released ;

	    byte btnState = DH.ReadByte(data, ref iIndex);
	    // The flags are tested as an else-if chain, so only the highest-priority pressed button is
	    // seen. Example: 0x60 has both the 64 and 32 bits set but counts only as a left press.
	    if ((btnState & 64) != 0)
	    {
		leftBtnState = MouseBtnState.Pressed ;
	    }
	    else if ((btnState & 32) != 0)
	    {
		rightBtnState = MouseBtnState.Pressed ;
	    }
	    else if ((btnState & 16) != 0)
	    {
		middleBtnState = MouseBtnState.Pressed ;
	    }
	    
	    sbyte xPos = (sbyte)DH.ReadByte(data, ref iIndex);
	    sbyte yPos = (sbyte)DH.ReadByte(data, ref iIndex);
	    sbyte wheelPos = (sbyte)DH.ReadByte(data, ref iIndex);

	    // The helper updates the stored state through ref before the args are built, so the event
	    // carries the new state.
	    if (IsMouseBtnStateChanged(ref m_lbtnState, leftBtnState))
	    {
		MouseEventArgs e = new MouseEventArgs(xPos, yPos, MouseMsgType.LButton, 
		    m_lbtnState, false, null);
		CnsHelper.RaiseEvent(MouseEvent, this, e);
		// Afterwards the stored state takes whatever ButtonState the args hold once the handlers
		// have run.
		m_lbtnState = e.ButtonState;
	    }
	    else if (IsMouseBtnStateChanged(ref m_rbtnState, rightBtnState))
	    {
		MouseEventArgs e = new MouseEventArgs(xPos, yPos, MouseMsgType.RButton, 
		    m_rbtnState, false, null);

		CnsHelper.RaiseEvent(MouseEvent, this, e);
		m_rbtnState = e.ButtonState;
	    }
	    else if (middleBtnState == MouseBtnState.Pressed)
	    {
		// A wheel report sends zero for x and puts the wheel delta in the y position.
		CnsHelper.RaiseEvent(MouseEvent, this, 
		    new MouseEventArgs(0, wheelPos,
			MouseMsgType.MButtonMove, MouseBtnState.Released , false, null));
	    }
	    else
	    {
		CnsHelper.RaiseEvent(MouseEvent, this, 
		    new MouseEventArgs(xPos, yPos,
			MouseMsgType.MouseMove, MouseBtnState.Released , false, null));
	    }
	}

	/// <summary>
	/// Returns true only on a Released-to-Pressed or Pressed-to-Released change, writing the new
	/// state through the ref. A repeated state leaves it unchanged.
	/// </summary>
	private bool IsMouseBtnStateChanged(ref MouseBtnState btnStateCur, MouseBtnState btnStateNew)
	{
	    if (btnStateNew == MouseBtnState.Pressed )
	    {
		if (btnStateCur == MouseBtnState.Released )
		{
		    btnStateCur = btnStateNew;
		    return true;
		}
	    }
	    else if (btnStateCur == MouseBtnState.Pressed )
	    {
		btnStateCur = btnStateNew;
		return true;
	    }

	    return false;
	}

	/// <summary>
	/// Three bytes are read. The key code and the following byte are reported as the event's two
	/// values, and a nonzero key code means pressed while zero means released.
	/// </summary>
	private void ParseKeyboardData(byte[] data, ref int iIndex)
	{
	    byte modifierKey = DH.ReadByte(data, ref iIndex);

	    byte lowByte = DH.ReadByte(data, ref iIndex);
	    byte highByte = DH.ReadByte(data, ref iIndex);
	    CnsDbg.TraceLocal("vk={0}, mod={1}", lowByte, highByte);

	    if (lowByte != 0)
	    {
		CnsHelper.RaiseEvent(KeyStateChanged, lowByte, highByte, true);
	    }
	    else
	    {
		CnsHelper.RaiseEvent(KeyStateChanged, lowByte, highByte, false);
	    }
	}

	/// <summary>
	/// Needs a body of at least 4 bytes: a query flag, an IP id, then DataLen - 4 bytes of text.
	/// The host name is the text before the first NUL. If there is no NUL, HostName is left unset.
	/// </summary>
	private void ParseAutoDiscoveryQuery(byte[] data, ref int iIndex, UdpCipPacketHeader header, object custParam)
	{
	    if (header.DataLen < 4)
	    {
		return;
	    }

	    AutoDiscoveryQueryEventArgs e = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.AutoDiscoveryQuery);
	    
	    e.CustParam = custParam;

	    e.QueryFlag = (AutoDiscoveryQueryFlag) DH.ReadInt16(data, ref iIndex);
	    e.IpId = DH.ReadInt16(data, ref iIndex);

	    string str = DH.ReadString(data, ref iIndex, (header.DataLen - 4));
	    int index = str.IndexOf('\0');
	    if (index != -1)
	    {
		e.HostName = str.Remove(index, (str.Length - index));
	    }

	    CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, e);
	}

	private void ParseAutoDiscoveryQueryReponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, object custParam)
	{
	    // Requires the full fixed layout to remain in the buffer: 4 bytes of flag and id, a
	    // 256-byte host field and a 128-byte firmware field. Padding NULs are trimmed from the end
	    // of each field.
	    if ((data.Length - iIndex) < (4 + 256 + 128))
	    {
		return;
	    }

	    // The sender address is taken from custObj only when the caller passed an IPEndPoint; for
	    // any other object, Address is null.
	    System.Net.IPEndPoint epSender = custParam as System.Net.IPEndPoint;

	    AutoDiscoveryQueryResponseEventArgs eventArgs = new AutoDiscoveryQueryResponseEventArgs(UdpCipPacketType.AutoDiscoveryQueryResponse);
	    eventArgs.QueryFlag = (AutoDiscoveryQueryFlag) DH.ReadInt16(data, ref iIndex);
	    eventArgs.IpId = DH.ReadInt16(data, ref iIndex);
	    eventArgs.HostName = DH.ReadString(data, ref iIndex, 256).TrimEnd(new char[] { '\0'});
	    eventArgs.FirmwareName = DH.ReadString(data, ref iIndex, 128).TrimEnd(new char[] { '\0'});
	    eventArgs.Address = (epSender == null) ? null : epSender.Address;

	    CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, eventArgs);
	}

	/// <summary>
	/// Four address bytes come first, followed by the name text. The event is raised through
	/// AutoDiscoveryQueryEvent, so handlers tell it apart from a query by the packet type in the
	/// args.
	/// </summary>
	private void ParseHostNameQueryResponse(byte[] data, ref int iIndex, UdpCipPacketHeader header, object custParam)
	{
	    if (header.DataLen < 4)
	    {
		return;
	    }

	    AutoDiscoveryQueryEventArgs e = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.HostNameQueryResponse);
	    
	    e.CustParam = custParam;

	    byte[] ip = new byte[4];
	    System.Array.Copy(data, iIndex, ip, 0, 4);
	    System.Net.IPAddress ipAddr = new System.Net.IPAddress(ip);
	    e.IpAddr = ipAddr.ToString();
	    iIndex += 4;

	    string str = DH.ReadString(data, ref iIndex, (header.DataLen - 4));
	    int index = str.IndexOf('\0');
	    if (index != -1)
	    {
		e.HostName = str.Remove(index, (str.Length - index));
	    }

	    CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, e);
	}

	/// <summary>
	/// The entire body is name text, with no length check. As with the other name fields, text
	/// after the first NUL is dropped, and HostName stays unset if there is no NUL.
	/// </summary>
	private void OnHostNameQuery(byte[] data, ref int iIndex, UdpCipPacketHeader header, object custParam)
	{
	    AutoDiscoveryQueryEventArgs e = new AutoDiscoveryQueryEventArgs(UdpCipPacketType.HostNameQuery);
	    e.CustParam = custParam;

	    string str = DH.ReadString(data, ref iIndex, header.DataLen);
	    int index = str.IndexOf('\0');
	    if (index != -1)
	    {
		e.HostName = str.Remove(index, (str.Length - index));
	    }

	    CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, e);
	}

	/// <summary>
	/// The body is ignored; a heartbeat only signals that the packet arrived.
	/// </summary>
	private void ParseHeartbeat(byte[] data, ref int iIndex, UdpCipPacketHeader header, object custObj)
	{
	    CnsHelper.RaiseEvent(HeartbeatEvent);
	}

	/// <summary>
	/// Requires six bytes from iIndex: four address bytes, kept both raw and as dotted text,
	/// followed by the IP id. The header's packet type is passed on, so one event serves all three
	/// mapped types.
	/// </summary>
	private void ParseMasterOperation(byte[] data, ref int iIndex, UdpCipPacketHeader header, object custParam)
	{
	    if ((data.Length - iIndex) < 6)
	    {
		return;
	    }

	    MasterOperationEventArgs e = new MasterOperationEventArgs(header.PacketType);
	    e.CustParam = custParam;

	    e.ByteIpAddr = new byte[4];
	    System.Array.Copy(data, iIndex, e.ByteIpAddr, 0, 4);
	    System.Net.IPAddress ipAddr = new System.Net.IPAddress(e.ByteIpAddr);
	    e.IpAddr = ipAddr.ToString();
	    iIndex += 4;
	    e.IpId = DH.ReadInt16(data, ref iIndex);

	    CnsHelper.RaiseEvent(MasterOperationEvent, this, e);
	}
    }
}
