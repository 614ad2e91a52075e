/*
 * Builds the byte buffers for TCP CIP and UDP CIP packets, and wraps join values into
 * TcpCipEventArgs. Most TCP builders first reserve the header by moving the write index to 5. They
 * then write the body and go back to index 0 through PackCipHeader, writing the type, a data
 * length of iLen - 3 and the handle, because the length is known only once the body is done. Join
 * packets nest on top of this: PackJoinWrapper records a placeholder position for each slot
 * length, the caller reserves one more for the join packet, and CompleteJoinPack fills them all
 * from the final iLen before writing the header. Callers get a fixed-size buffer back, with the
 * used length in the ref iLen parameter. UDP builders instead write PackUdpCipHeader first, with a
 * size given up front.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Crestron.Net.Utils.Helpers;
using Crestron.Net.Utils.Consts;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Every method is static and allocates its own buffer. The only field is a constant, so calls
    /// share no mutable state and need no particular order.
    /// </summary>
    public static class CnsPacker
    {
        /// <summary>
        /// Largest number of characters of a serial string per message in PackSerials15. A string
        /// of exactly 239 characters goes out as one message flagged Begin|End, while 240
        /// characters split into 239 + 1.
        /// </summary>
        private const int SerialChunkLen = 239;

        /// <summary>
        /// The flag byte is 0x41 when bAbsolute is true and 0x40 otherwise. The coordinates pass
        /// through PackMouseData, which keeps only the low byte of each.
        /// </summary>
        public static byte[] PackLBtnPress(UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            byte flag = 0x40;
            if (bAbsolute)
            {

                //bAbsolute value is nonzero; set bit0 to 1.
                flag |= 0x01;
            }

            //can press other button, as long as related bits are set correctly. Here only specify Left
            return PackMousePacket(type, iX, iY, 0, flag);
        }

        /// <summary>
        /// Release uses flag 0, with no button or absolute bit set. bAbsolute is not read, so both
        /// modes give the same bytes.
        /// </summary>
        public static byte[] PackLBtnRelease(UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            return PackMousePacket(type, iX, iY, 0, 0);
        }

        /// <summary>
        /// Uses the same flag 0 as PackLBtnRelease, so both produce identical buffers for the same
        /// type and coordinates. bAbsolute is not read.
        /// </summary>
        public static byte[] PackMouseMove(UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            return PackMousePacket(type, iX,iY, 0, 0);
        }
        
        /// <summary>
        /// Fixed 11-byte buffer: the UDP header with a declared size of 5, then the flag and three
        /// coordinate bytes. The third coordinate is packed as 0 whatever iZ holds, and unwritten
        /// bytes stay zero from allocation.
        /// </summary>
        public static byte[] PackMousePacket(UdpCipPacketType type, int iX, int iY, int iZ, byte flag)
        {
            byte[] buf = new byte[11];
            int iIndex = 0;
            PackUdpCipHeader(type, buf,ref iIndex, 5);
            DH.PackByte(buf, ref iIndex, flag);
            PackMouseData(buf, ref iIndex, iX, iY, 0);

            return buf;
        }

        /// <summary>
        /// Each coordinate is cast to byte, which keeps only its low 8 bits in the default
        /// unchecked context. For example, iX = 300 is sent as 44 and iX = -1 as 255.
        /// </summary>
        private static void PackMouseData(byte[] buf, ref int iIndex, int iX, int iY, int iZ)
        {
            DH.PackByte(buf, ref iIndex, (byte)iX);
            DH.PackByte(buf, ref iIndex, (byte)iY);
            DH.PackByte(buf, ref iIndex, (byte)iZ);
        }

        /// <summary>
        /// Only the low bytes of hidKey and hidMod survive the casts in PackKeyPacket, so a value
        /// such as 0x0104 is sent as 0x04.
        /// </summary>
        public static byte[] PackKeyDown(UInt16 hidKey, UInt16 hidMod)
        {
            byte flag = (byte)CnsHidKeyEventType.HID_EVENT_KEY_PRESS;
            return PackKeyPacket(hidKey, hidMod, flag);
        }

        /// <summary>
        /// Uses the same key-press flag as PackKeyDown but packs 0 for both key and modifier, so
        /// hidKey and hidMod are not read.
        /// </summary>
        public static byte[] PackKeyUp(UInt16 hidKey, UInt16 hidMod)
        {
            byte flag = (byte)CnsHidKeyEventType.HID_EVENT_KEY_PRESS;
            return PackKeyPacket(0, 0, flag);
        }

        /// <summary>
        /// Always typed UdpCipPacketType.Hid and laid out like PackMousePacket: declared size 5 in
        /// an 11-byte buffer, followed by the flag, the key low byte and the modifier low byte.
        /// </summary>
        public static byte[] PackKeyPacket(UInt16 hidKey, UInt16 hidMod, byte flag)
        {
            byte[] buf = new byte[11];
            int iIndex = 0;

            PackUdpCipHeader(UdpCipPacketType.Hid, buf,ref iIndex, 5);
            DH.PackByte(buf, ref iIndex, flag);
            DH.PackByte(buf, ref iIndex, (byte)hidKey);
            DH.PackByte(buf, ref iIndex, (byte)hidMod);

            return buf;
        }

        /// <summary>
        /// Writes at iIndex, normally 0, in the order type, data length, handle. Builders call it
        /// last because iDataLen comes from the final iLen. Passing iLen - 3 makes the length count
        /// every position after the first three.
        /// </summary>
        public static void PackCipHeader(byte[] buf, ref int iIndex, TcpCipPacketType type, Int16 handle, int iDataLen)
        {
            DH.PackByte(buf, ref iIndex, (byte)type);
            DH.PackInt16(buf, ref iIndex, iDataLen);
            DH.PackInt16(buf, ref iIndex, handle);
        }

      

        /// <summary>
        /// Packet holds only the header, with a declared data length of 2. The caller's iLen is
        /// overwritten with 0 and ends just past the header.
        /// </summary>
        public static byte[] PackHeartbeat(Int16 handle, ref int iLen)
        {
            byte[] buf = new byte[32];
            iLen = 0;

            PackCipHeader(buf, ref iLen, TcpCipPacketType.HeartbeatRequest, handle, 2);

            return buf;
        }

        /// <summary>
        /// Same as PackHeartbeat except for the HeartbeatResponse type. Both reset iLen to 0 before
        /// writing.
        /// </summary>
        public static byte[] PackCipHeartbeatResponse(Int16 handle, ref int iLen)
        {
            byte[] buf = new byte[32];
            iLen = 0;

            PackCipHeader(buf, ref iLen, TcpCipPacketType.HeartbeatResponse, handle, 2);

            return buf;
        }

        /// <summary>
        /// Builds the request without PackCipHeader: type byte, two skipped length positions, four
        /// fixed bytes, the IP ID cast to short, then the mode. There is no handle field in this
        /// layout.
        /// </summary>
        public static byte[] PackCipConnect(int iIpId, byte btMode, ref int iLen)
        {
            byte[] buf = new byte[32];
            iLen = 0;

            DH.PackByte(buf, ref iLen, (byte)TerminalServerEventType.CONNECT_TYPE_CONNECTION_REQUEST_IP_ID);
            // Leaves room for the length, which is known only after the body and is written back
            // at index 1.
            iLen += 2;
            DH.PackByte(buf, ref iLen, 127);
            DH.PackByte(buf, ref iLen, 0);
            DH.PackByte(buf, ref iLen, 0);
            DH.PackByte(buf, ref iLen, 1);
            DH.PackInt16(buf, ref iLen, (short)iIpId);
            DH.PackByte(buf, ref iLen, btMode); // 0-not supporting /1-Supporting

            // Starting at 1 puts the length right after the type byte. iLen - 3 excludes the type
            // byte and the length field itself.
            int i = 1;
            DH.PackInt16(buf, ref i, iLen-3);

            return buf;
        }

        /// <summary>
        /// Fixed content: type 0x0f, declared length 1 and one body byte 2. The caller's iLen is
        /// reset to 0 first.
        /// </summary>
        public static byte[] PackCipProgramReady(ref int iLen)
        {
            byte[] buf = new byte[32];
            iLen = 0;

            DH.PackByte(buf, ref iLen, 0x0f);
            DH.PackInt16(buf, ref iLen, 1);
            DH.PackByte(buf, ref iLen, 2);

            return buf;
        }

        /// <summary>
        /// iLen is not reset here. The body starts at the caller's iLen plus 5, while the header
        /// always goes to index 0, so the length iLen - 3 matches the packet only when the caller
        /// passes iLen = 0.
        /// </summary>
        public static byte[] PackCipConnectResponse(byte btMode, Int16 handle, ref int iLen)
        {
            byte[] buf = new byte[32];

            iLen += 5;

            DH.PackByte(buf, ref iLen, btMode);
            DH.PackByte(buf, ref iLen, 0x03);

            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.ConnectResponse, handle, iLen - 3);
            return buf;
        }

        /// <summary>
        /// Reserve-then-fill: skip 5 header positions, write the reason byte, then write the header
        /// at index 0 with the final length. It has the same starting-iLen precondition as
        /// PackCipConnectResponse.
        /// </summary>
        public static byte[] PackCipDisconnect(Int16 handle, ref int iLen, TcpCipDisconnectReason reason)
        {

            var buf = new byte[32];

            iLen += 5;

            DH.PackByte(buf, ref iLen, (byte)reason);

            //update packet len
            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.Disconnect, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// The body is a single zero value from the Int16 pack. The reserve-then-fill order and the
        /// starting-iLen precondition match PackCipDisconnect.
        /// </summary>
        public static byte[] PackCipDisconnectResponse(Int16 handle, ref int iLen)
        {
            byte[] buf = new byte[32];

            iLen += 5;

            DH.PackInt16(buf, ref iLen,0);
            //update packet len
            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.DisconnectResponse, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Data packet with a three-byte body: sub length 2, which covers the type and command
        /// bytes after it, then the fixed type 3, then cmdType. The caller's iLen must start at 0
        /// for the header length to match.
        /// </summary>
        public static byte[] PackCipUpdateRequest(Int16 handle, ref int iLen, CntCmdType cmdType)
        {
            byte[] buf = new byte[32];

            //fill out header
            iLen += 5;
            DH.PackByte(buf, ref iLen, 2); //sub len
            DH.PackByte(buf, ref iLen, 3); //cip packet type fix to 3 
            DH.PackByte(buf, ref iLen, (byte)cmdType); //cnt sub type SEND_UPDATE_REQUEST

            //update packet len
            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Same layout as PackCipUpdateRequest byte for byte. Only the cmdType passed in tells the
        /// two apart.
        /// </summary>
        public static byte[] PackCipClearAll(Int16 handle, ref int iLen, CntCmdType cmdType)
        {
            byte[] buf = new byte[32];

            //fill out header
            iLen += 5;
            DH.PackByte(buf, ref iLen, 2); //sub len
            DH.PackByte(buf, ref iLen, 3); //cip packet type fix to 3 
            DH.PackByte(buf, ref iLen, (byte)cmdType); //cnt sub type

            //update packet len
            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// str is split on commas and each entry goes through Convert.ToInt16. That call throws
        /// FormatException for an empty or non-numeric entry and OverflowException outside
        /// -32768..32767, but it accepts surrounding whitespace. An empty str therefore throws,
        /// because Split returns one empty entry.
        /// </summary>
        public static byte[] PackCipSelectiveClearAll(Int16 handle, ref int iLen, string str)
        {
            byte[] buf = new byte[32];

            //fill out header
            iLen += 5;
            // Skips one more position past the reserved header, and that position stays zero.
            // index marks where the sub length goes.
            iLen += 1;
            int index = iLen;
            // The 3 written here is a placeholder that the real sub length overwrites once the
            // joins are packed.
            DH.PackByte(buf, ref iLen, 3); //sub len
            DH.PackByte(buf, ref iLen, 0x18); //cip packet type SELECTIVE_CLEAR 
            string[] joinStrs = str.Split(',');

            // build digitals
            foreach (string joinStr in joinStrs)
            {
                DH.PackInt16(buf, ref iLen, Convert.ToInt16(joinStr));
            }

            // The sub length is iLen - index, which counts the length byte itself plus the type
            // byte and all joins. The slot lengths in CompleteJoinPack subtract one more.
            DH.PackByte(buf, ref index, (byte)(iLen - index));

            //update packet len
            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// payloadLen is two per join, cast to byte, and it sizes both the buffer and the sub
        /// length payloadLen + 2. For example, three joins give payloadLen 6, a 38-byte buffer and
        /// a sub length of 8. Null joins give 0, and the join loop is skipped.
        /// </summary>
        public static byte[] PackReservedJoinQuery(Int16 handle, ref int iLen, CntCmdType cmdSubType, Int16[] joins)
        {
            var payloadLen = (byte)(joins == null ? 0 : joins.Length * 2);
            byte[] buf = new byte[32 + payloadLen];

            //fill out header
            iLen += 5;
            DH.PackByte(buf, ref iLen, (byte)(payloadLen + 2)); //sub len
            DH.PackByte(buf, ref iLen, 3); //cip packet type fix to 3 
            DH.PackByte(buf, ref iLen, (byte)cmdSubType); //cnt sub type

            //fill out joins
            if (payloadLen > 0)
            {
                foreach (var join in joins)
                {
                    DH.PackInt16(buf, ref iLen, join);
                }
            }

            //update packet len
            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Builds, and does not send, a buffer laid out like PackCipUpdateRequest, with cmdSubType
        /// as the third body byte. The caller's iLen must start at 0.
        /// </summary>
        public static byte[] SendEndofJoinQueryResponse(Int16 handle, ref int iLen, CntCmdType cmdSubType)
        {
            byte[] buf = new byte[32];

            //fill out header
            iLen += 5; 
            DH.PackByte(buf, ref iLen, 2); //sub len
            DH.PackByte(buf, ref iLen, 3); //cip packet type fix to 3 
            DH.PackByte(buf, ref iLen, (byte)cmdSubType); //cnt sub type

            //update packet len
            int i = 0;
            PackCipHeader(buf, ref i, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Overwrites the caller's iLen with 5 and writes the header with handle 0, so no session
        /// handle is involved. Three fixed bytes come before the six time and date bytes, which are
        /// copied unchanged. Each field, bYear included, holds only 0..255.
        /// </summary>
        public static byte[] PackCalendarSetTimeDate(ref int iLen, byte bHour, byte bMinute, byte bSecond, byte bMonth, byte bDay, byte bYear)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];
            iLen = 5;

            DH.PackByte(buf, ref iLen, 0x08);
            DH.PackByte(buf, ref iLen, 0x08);
            DH.PackByte(buf, ref iLen, 0x0E);
            DH.PackByte(buf, ref iLen, bHour);
            DH.PackByte(buf, ref iLen, bMinute);
            DH.PackByte(buf, ref iLen, bSecond);
            DH.PackByte(buf, ref iLen, bMonth);
            DH.PackByte(buf, ref iLen, bDay);
            DH.PackByte(buf, ref iLen, bYear);

            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Data, 0, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Shared helper for the Pack*EventArgs methods: iJoin becomes MsgId, iValue becomes
        /// IntValue, and slots is assigned to Slots.
        /// </summary>
        private static CnsMsg CreateCnsMsg(CnsMsgType type, int iJoin, int iValue, List<byte> slots)
        {
            CnsMsg cnsMsg = new CnsMsg(type);
            cnsMsg.MsgId = iJoin;
            cnsMsg.IntValue = iValue;
            cnsMsg.Slots = slots;

            return cnsMsg;
        }

        /// <summary>
        /// Unlike the analog and serial variants, the caller supplies the CnsMsgType.
        /// </summary>
        public static TcpCipEventArgs PackCipEventArgsDigital(int iIpId, int iJoin, int iValue, List<byte> slots, CnsMsgType type)
        {
            var args = new TcpCipEventArgs(TcpCipEventType.Data, iIpId);
            args.CnsMsg = CreateCnsMsg(type, iJoin, iValue, slots);

            return args;
        }

        public static TcpCipEventArgs PackCipEventArgsAnalog(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            var args = new TcpCipEventArgs(TcpCipEventType.Data, iIpId);
 
            args.CnsMsg = CreateCnsMsg(CnsMsgType.Analog, iJoin, iValue, slots);

            return args;
        }

        /// <summary>
        /// The serial flag byte is stored in IntValue, because CreateCnsMsg takes no separate flag.
        /// The text is then set on StringValue.
        /// </summary>
        public static TcpCipEventArgs PackCipEventArgsSerial(int iIpId, int iJoin, string strValue, byte flag, List<byte> slots)
        {
            var args = new TcpCipEventArgs(TcpCipEventType.Data, iIpId);

            args.CnsMsg = CreateCnsMsg(CnsMsgType.Serial, iJoin, flag, slots);
            args.CnsMsg.StringValue = strValue;

            return args;
        }

        /// <summary>
        /// The event type is SelectiveClearAll, but it carries a Serial CnsMsg with only
        /// StringValue set. MsgId, IntValue and Slots keep whatever the CnsMsg constructor leaves.
        /// </summary>
        public static TcpCipEventArgs PackCipEventArgsSelectiveClearAll(int iIpId, string strValue)
        {
            TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.SelectiveClearAll, iIpId);
            CnsMsg e = new CnsMsg(CnsMsgType.Serial);
            args.CnsMsg = e;
            args.CnsMsg.StringValue = strValue;
            return args;
        }

        /// <summary>
        /// For each slot, records the index of a placeholder position, skips it, then writes 0x20
        /// and the slot number. PackSlotLength later fills the recorded positions. Null slots
        /// return null.
        /// </summary>
        private static List<int> PackSlots(byte[] buf, ref int iIndex, List<byte> slots)
        {
            List<int> slotPacketLengths = null;
            if (slots != null)
            {
                slotPacketLengths = new List<int>(slots.Count);
                for (int i = 0; i < slots.Count; i++)
                {
                    slotPacketLengths.Add(iIndex++);
                    DH.PackByte(buf, ref iIndex, 0x20);
                    DH.PackByte(buf, ref iIndex, slots[i]);
                }
            }
            return slotPacketLengths;
        }

        /// <summary>
        /// Fills each placeholder at position i with iCipPacketLen - i - 1, the number of positions
        /// after it. Outer slots therefore get larger lengths: placeholders at 5 and 8 with
        /// iCipPacketLen 14 get 8 and 5. A null list throws NullReferenceException.
        /// </summary>
        private static void PackSlotLength(byte[] buf,int iCipPacketLen, List<int> slotPacketLengths)
        {
            foreach (int i in slotPacketLengths)
            {
                int iIndex = i;
                DH.PackByte(buf, ref iIndex, (byte)(iCipPacketLen - i - 1));
            }
        }

        /// <summary>
        /// Same slot layout as PackSlots, but iLen is first reset to 5 so the header positions are
        /// reserved at the front. PackDigital, PackAnalog14 and PackSerial15 all start here.
        /// </summary>
        private static List<int> PackJoinWrapper(byte[] buf,ref int iLen, List<byte> slots)
        {
            iLen = 0;
            iLen += 5;

            List<int> slotPacketLengths = null;
            if (slots != null)
            {
                slotPacketLengths = new List<int>(slots.Count);
                for (int i = 0; i < slots.Count; i++)
                {
                    slotPacketLengths.Add(iLen++);
                    DH.PackByte(buf, ref iLen, 0x20);
                    DH.PackByte(buf, ref iLen, slots[i]);
                }
            }

            return slotPacketLengths;
        }

        /// <summary>
        /// Must run after the body is complete. It fills the slot placeholders, then the
        /// join-packet length at iIndexCntPacketLen, then the header at index 0, all from the same
        /// final iLen. Each placeholder p gets iLen - p - 1: with no slots, a join length at 5 and
        /// iLen 10 give 4, and the header length becomes 7.
        /// </summary>
        private static void CompleteJoinPack(byte[] buf,int iLen, Int16 handle, List<int> slotPacketLengths, int iIndexCntPacketLen)
        {
            if (slotPacketLengths != null)
            {
                foreach (int i in slotPacketLengths)
                {
                    int iIndex = i;
                    DH.PackByte(buf, ref iIndex, (byte)(iLen - i - 1));
                }
            }

            int index = iIndexCntPacketLen;
            DH.PackByte(buf, ref index, (byte)(iLen - iIndexCntPacketLen - 1));

            //update packet len
            index = 0;
            PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);
        }
       
        /// <summary>
        /// The join packet's length placeholder sits right after the slots, at digitalPacketLen.
        /// digitalType follows it, then the encoded join.
        /// </summary>
        public static byte[] PackDigital(Int16 handle, int iJoin, int iValue, List<byte> slots, ref int iLen, CntPacketType digitalType)
        {
            byte[] buf = new byte[32];
            
            List<int> slotsPacketLengths = PackJoinWrapper(buf, ref iLen, slots);
            int digitalPacketLen;

            digitalPacketLen = iLen++;

            DH.PackByte(buf, ref iLen, (byte)digitalType);

            //join is 1 based
            iJoin--;
            // iJoin is already 0-based here. A zero value sets bit 15: join 5 with value 0 becomes
            // 4 | 0x8000 = 0x8004, while any nonzero value leaves 4. Join 0 becomes -1 before this
            // step.
            if (iValue == 0)
            {
                iJoin |= 0x8000;
            }
            // Uses the reversed Int16 pack, while the analog and serial builders use the plain one
            // for their join.
            DH.PackInt16Reverse(buf, ref iLen, iJoin);

            CompleteJoinPack(buf, iLen, handle, slotsPacketLengths, digitalPacketLen);

            return buf;
        }

        /// <summary>
        /// Same wrapper and completion as PackDigital, but the join is packed 0-based with no state
        /// bit and is followed by iValue.
        /// </summary>
        public static byte[] PackAnalog14(Int16 handle, int iJoin, int iValue, List<byte> slots, ref int iLen)
        {
            byte[] buf = new byte[32];

            List<int> slotsPacketLengths = PackJoinWrapper(buf, ref iLen, slots);

            int analogPacketLen = iLen++;

            DH.PackByte(buf, ref iLen, (byte)CntPacketType.CP_GENERIC_Analog);

            //join is 1 based
            iJoin--;
            DH.PackInt16(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);


            CompleteJoinPack(buf, iLen, handle, slotsPacketLengths, analogPacketLen);

            return buf;
        }

        /// <summary>
        /// Uses a 256-byte buffer for one chunk, and PackSerials15 limits a call to 239 characters.
        /// The flag byte marks whether this chunk begins or ends the string. A null strValue packs
        /// the type, join and flag with no text.
        /// </summary>
        public static byte[] PackSerial15(Int16 handle, int iJoin, string strValue, SerialFlag flag, List<byte> slots, ref int iLen,Encoding encoder)
        {
            byte[] buf = new byte[0x100];

            List<int> slotsPacketLengths = PackJoinWrapper(buf, ref iLen, slots);

            int serialPacketLen = iLen++;

            DH.PackByte(buf, ref iLen, (byte)CntPacketType.CP_GENERIC_Serial);

        
            //join is 1 based
            iJoin--;
            DH.PackInt16(buf, ref iLen, iJoin);
            DH.PackByte(buf, ref iLen, (byte)flag);

            if (strValue != null)
            {
                DH.PackString(buf, ref iLen, strValue, encoder);                
            }

            CompleteJoinPack(buf, iLen, handle, slotsPacketLengths, serialPacketLen);

            return buf;
        }

        //return byte array or CnsMsg
        public static object PackSerials15(Int16 handle, int iJoin, string strValue, List<byte> slots, ref int iMsgCount, Encoding encoder)
        {
            // Returns one CnsMsg for null or short strings and a List<CnsMsg> otherwise, so
            // callers must check the runtime type. In the single case iMsgCount is set to 1. In
            // the chunked case it is incremented once per chunk on top of the caller's value.
            if (strValue == null || strValue.Length <= SerialChunkLen)
            {
                iMsgCount = 1;
                int iLen = 0;
                var buf = PackSerial15(handle, iJoin, strValue, SerialFlag.Begin | SerialFlag.End, slots, ref iLen, encoder);

                return CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen);
            }
            else
            {
                // Chunks are cut by character count. A 500-character string gives 239 (Begin), 239
                // (flag 0) and 22 (End), with iRemainingLen going 500, 261, 22, then -217, which
                // ends the loop. A 478-character string gives two chunks, Begin then End.
                List<CnsMsg> msgs = new List<CnsMsg>();

                int iRemainingLen = strValue.Length;
                int iStartIndex = 0;
                SerialFlag flag = SerialFlag.Begin;
                
                while (iRemainingLen > 0)
                {
                    iMsgCount++;
                    
                    int iLen = 0;

                    string strPayload = null;
                    if (iRemainingLen > SerialChunkLen)
                    {
                        strPayload = strValue.Substring(iStartIndex, SerialChunkLen);
                    }
                    else
                    {
                        strPayload = strValue.Substring(iStartIndex);
                    }

                    // The last chunk carries End alone. flag is reset to 0 after every chunk, so
                    // middle chunks carry neither bit.
                    if (iRemainingLen <= SerialChunkLen)
                    {
                        flag = SerialFlag.End;
                    }

                    // Every chunk repeats the same handle, join and slots, so each chunk is a full
                    // packet by itself.
                    var buf = PackSerial15(handle, iJoin, strPayload, flag, slots, ref iLen, encoder);
                    msgs.Add(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen));

                    iRemainingLen -= SerialChunkLen;
                    iStartIndex += SerialChunkLen;
                    flag = 0;                   
                }

                return msgs;
            }
        }

        // packing UDP CIP packet
        private static void PackUdpCipHeader(UdpCipPacketType type, byte[] buf,ref int iIndex, uint iPacketSize)
        {
            // Writes the type, a zero reserved byte, version 3 and iPacketSize. The size comes
            // from the caller and is not computed from what follows.
            DH.PackByte(buf, ref iIndex, (byte)type);
            DH.PackByte(buf, ref iIndex, 0);    // Reserved
            DH.PackInt16(buf, ref iIndex, 3);   // Version
            DH.PackInt16(buf, ref iIndex, (short)iPacketSize);
        }

        /// <summary>
        /// Six-byte packet made of only the UDP header, with a declared size of 0.
        /// </summary>
        public static byte[] PackUdpCipHeatbeat()
        {
            byte[] buf = new byte[6];
            int i = 0;
            PackUdpCipHeader(UdpCipPacketType.Heartbeat, buf,ref i, 0);
            return buf;
        }

        /// <summary>
        /// Starts at the caller's iLen, not 0, inside a 12-byte buffer: header with size 6, address
        /// bytes, then args.IpId. iLen always advances by 4, whatever the address length. CopyTo
        /// throws ArgumentException if the address does not fit from iLen.
        /// </summary>
        public static byte[] PackMasterOperationResonse(ref int iLen, MasterOperationEventArgs args, UdpCipPacketType type)
        {
            byte[] buf = new byte[12];
            PackUdpCipHeader(type, buf, ref iLen, 6);
            args.ByteIpAddr.CopyTo(buf, iLen);
            iLen += 4;
            DH.PackInt16(buf, ref iLen, args.IpId);
            return buf;
        }

        /// <summary>
        /// The hostname field has a fixed width. After the string pack, iLen moves on by 256 minus
        /// the returned count, so a returned count of 10 adds 246 more, leaving zeros. Like the
        /// other UDP builders, it starts at the caller's iLen.
        /// </summary>
        public static byte[] PackAutoDiscoveryHostnameQuery(string strHostName, ref int iLen)
        {
            byte[] buf = new byte[256 + 6];
            PackUdpCipHeader(UdpCipPacketType.HostNameQuery, buf, ref iLen, 256); 
            int iPackLen = DH.PackString(buf, ref iLen, strHostName, Encoding.ASCII);
            iLen += 256 - iPackLen;
            return buf;
        }

        public static byte[] PackAutoDiscoveryHostnameResonse(ref int iLen, string hostName)
        {
            byte[] buf = new byte[256 + 4 + 6];
            PackUdpCipHeader(UdpCipPacketType.HostNameQueryResponse, buf, ref iLen, 260);

            // A null or empty hostName falls back to the local host name. If no name or address is
            // found, iLen is set to 0, while the buffer still holds the header.
            if (String.IsNullOrEmpty(hostName))
            {
                hostName = EThernetHelper.GetHostName();
            }

            if (!string.IsNullOrEmpty(hostName))
            {
                // The resolved address bytes come before the 256-position name field. iLen
                // advances by addr.Length, so the field's offset depends on that length.
                byte[] addr = EThernetHelper.GetIpAddress(hostName);
                if (addr != null)
                {
                    addr.CopyTo(buf, iLen);
                    iLen += addr.Length;
                    int iPackLen = DH.PackString(buf, ref iLen, hostName, Encoding.ASCII);
                    iLen += 256 - iPackLen;
                    return buf;
                }
   
            } 
            iLen = 0;
            return buf;
        }

        /// <summary>
        /// After the header come the flag, the id, a 256-position hostname field and a 128-position
        /// version field, each padded using the count the string pack returns. iLen becomes 0 when
        /// the local host name is empty. version is read without a null check, so null throws
        /// NullReferenceException.
        /// </summary>
        public static byte[] PackAutoDiscoveryQueryResonse(ref int iLen, AutoDiscoveryQueryResponseFlag flag, int id, string version)
        {
            byte[] buf = new byte[4 + 256 + 128 + 6];
            PackUdpCipHeader(UdpCipPacketType.AutoDiscoveryQueryResponse, buf, ref iLen, 260);
            DH.PackInt16(buf, ref iLen, (short)flag);
            DH.PackInt16(buf, ref iLen, id);
            string hostName = EThernetHelper.GetHostName();
  
            if (!string.IsNullOrEmpty(hostName))
            {
                int iPackLen = DH.PackString(buf, ref iLen, hostName, Encoding.ASCII);
                iLen += 256 - iPackLen;

                // Truncation counts characters, and ASCII encoding gives one byte per character,
                // so a 200-character version keeps its first 128.
                int iTemp = Math.Min(version.Length, 128);
                //truncate version to maximum 128 bytes
                var strVersion = version.Substring(0, iTemp);
                iPackLen = DH.PackString(buf, ref iLen, strVersion, Encoding.ASCII);
                iLen += 128 - iPackLen;
                return buf;
            }

            iLen = 0;
            return buf;
        }

        /// <summary>
        /// Starts at the caller's iLen. As in the other discovery builders, an empty local host
        /// name sets iLen to 0.
        /// </summary>
        public static byte[] PackAutoDiscoveryQuery(ref int iLen)
        {
            byte[] buf = new byte[260+6];
            PackUdpCipHeader(UdpCipPacketType.AutoDiscoveryQuery, buf, ref iLen, 260);//260=requesttype(2)+restServerPort(2)+ hostname(256)
            DH.PackInt16(buf, ref iLen, 3); //Request type server is 03
            DH.PackInt16(buf, ref iLen, 0); //restServerPort is 0
            string hostName = EThernetHelper.GetHostName();
            if (!string.IsNullOrEmpty(hostName))
            {
                int iPackLen = DH.PackString(buf, ref iLen, hostName, Encoding.ASCII);
                iLen += 256 - iPackLen;
                return buf;
            }

            iLen = 0;
            return buf;
        }
        
        /// <summary>
        /// Reserves 5 positions for the CIP header and 8 for the pseudo header, writes the join and
        /// value, then PackPseudoCipHeader fills both headers from the final iLen. iLen is added
        /// to, not reset, so the layout lines up only when the caller passes 0.
        /// </summary>
        public static byte[] PackDigitalPseudo(Int16 handle, int iJoin, Int16 iValue, ref int iLen,byte btSrcId)
        {
            byte[] buf = new byte[32];
            //        ......Cip header......     
            iLen += 5;

            //           pseudo header           
            iLen += 8;

            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);


            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Generic_Digital, btSrcId);
            return buf;
        }

        /// <summary>
        /// Identical to PackDigitalPseudo except for the pseudo type Generic_Analog.
        /// </summary>
        public static byte[] PackAnalogPseudo(Int16 handle, int iJoin, Int16 iValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[32];
            //        ......Cip header......     
            iLen += 5;

            //           pseudo header           
            iLen += 8;

            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);

            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Generic_Analog, btSrcId);
            return buf;
        }

        /// <summary>
        /// The length before the text is strValue.Length + 1, counting the trailing zero byte.
        /// ASCIIEncoding writes one byte per character, so the count matches the text bytes. A null
        /// strValue throws NullReferenceException when Length is read.
        /// </summary>
        public static byte[] PackSerialPseudo(Int16 handle, int iJoin, string strValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[2048];

            //        ......Cip header......

            iLen += 5;

            //      +++  pseudo header +++

            iLen += 8;

            DH.PackInt32(buf, ref iLen, iJoin);

            DH.PackInt16(buf, ref iLen, strValue.Length + 1); //Null- terminated

            DH.PackString(buf, ref iLen, strValue, new ASCIIEncoding());

            DH.PackByte(buf, ref iLen, 0); //Null-terminate string
            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Generic_Serial, btSrcId);
            return buf;
        }

        /// <summary>
        /// After the reserved headers come a slot count, one byte per slot, then the join and
        /// value. Null slots give a count of 0 and no slot bytes. The reservation uses
        /// Constants.s_iLenOfCommon plus 8.
        /// </summary>
        public static byte[] PackSlottedDigitalPseudo(Int16 handle, List<byte> slots, int iJoin, Int16 iValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            iLen += Constants.s_iLenOfCommon;

            // pack the data
            iLen += 8;
            if (slots != null)
            {
                DH.PackByte(buf, ref iLen, slots.Count);
                foreach (byte slot in slots) 
                {
                    DH.PackByte(buf, ref iLen, slot);
                }                                
            }
            else
            {
                DH.PackByte(buf, ref iLen, (byte)0);
            }
            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);

            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Slotted_Digital, btSrcId);

            return buf;
        }

        /// <summary>
        /// Same layout as PackSlottedDigitalPseudo, with pseudo type Slotted_Analog.
        /// </summary>
        public static byte[] PackSlottedAnalogPseudo(Int16 handle, List<byte> slots, int iJoin, Int16 iValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            iLen += Constants.s_iLenOfCommon;

            // pack the data
            iLen += 8;
            if (slots != null)
            {
                DH.PackByte(buf, ref iLen, slots.Count);
                foreach (byte slot in slots)
                {
                    DH.PackByte(buf, ref iLen, slot);
                }
            }
            else
            {
                DH.PackByte(buf, ref iLen, (byte)0);
            }
            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);

            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Slotted_Analog, btSrcId);

            return buf;
        }

        /// <summary>
        /// Slotted form of PackSerialPseudo: the slot count and slot bytes sit between the reserved
        /// headers and the join. The text gets the same Length + 1 prefix and trailing zero.
        /// </summary>
        public static byte[] PackSlottedSerialPseudo(Int16 handle, List<byte> slots, int iJoin, string strValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[4096]; // this may need to be BIG

            iLen += Constants.s_iLenOfCommon;

            // pack the data
            iLen += 8;
            if (slots != null)
            {
                DH.PackByte(buf, ref iLen, slots.Count);
                foreach (byte slot in slots)
                {
                    DH.PackByte(buf, ref iLen, slot);
                }
            }
            else
            {
                DH.PackByte(buf, ref iLen, (byte)0);
            }
            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, strValue.Length + 1);
            DH.PackString(buf, ref iLen, strValue, new ASCIIEncoding());
            DH.PackByte(buf, ref iLen, (byte)0);

            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Slotted_Serial, btSrcId);

            return buf;
        }

        /// <summary>
        /// Writes both headers from index 0: the CIP header with length iLen - 3, then the pseudo
        /// type (cast to byte, packed as Int16), btSrcId, a fixed 0x03 and a body length of iLen -
        /// 13. That body length excludes the 5 + 8 reserved positions. For example, iLen = 19 gives
        /// a CIP length of 16 and a body length of 6.
        /// </summary>
        private static void PackPseudoCipHeader(Int16 handle, byte[] buf, int iLen, TcpCipPacketTypePseudo type, byte btSrcId)
        {
            int i = 0;
            //update packet len
            PackCipHeader(buf, ref i, TcpCipPacketType.Data, handle, iLen - 3);

            DH.PackInt16(buf, ref i, (byte)type);

            DH.PackByte(buf, ref i, btSrcId);

            DH.PackByte(buf, ref i, 0x03);

            DH.PackInt32(buf, ref i, iLen - 8 - 5);
        }
    
        /// <summary>
        /// Buffer size and length field both come from host.Length, counted in characters. mac
        /// needs at least MAC_ADDRESS_LENGTH entries, or the loop throws IndexOutOfRangeException.
        /// The whole buffer is passed on with buf.Length, and the result is returned as object.
        /// </summary>
        public static object PackCSI(short IPID, short AppID, byte[] mac, string host)
        {
            byte[] buf = new byte[host.Length + Constants.s_iLenOfTwoByte + 5 + Constants.MAC_ADDRESS_LENGTH];
            int index = 0;
            DH.PackByte(buf, ref index, (byte)TcpCipPacketType.CSI); // Pack message type
            DH.PackInt16(buf, ref index, host.Length + 2 + Constants.s_iLenOfTwoByte + Constants.MAC_ADDRESS_LENGTH); // Pack length
            DH.PackInt16(buf, ref index, IPID);
            DH.PackInt16(buf, ref index, AppID);
            for (int x = 0; x < Constants.MAC_ADDRESS_LENGTH; x++)
            {
                DH.PackByte(buf, ref index, mac[x]);
            }
            DH.PackString(buf, ref index, host, Encoding.ASCII);

            return CnsHelper.ConvertByteArrayToCnsMsg(buf, buf.Length);
        }

        public static object PackFITCNotLIC(byte flag)
        {
            // FITC packet length = 1, data = flag
            byte[] buf = new byte[4];
            // The buffer is exactly four positions and all four are written, so buf.Length serves
            // as the packet length.
            int index = 0;
            DH.PackByte(buf, ref index, (byte)TcpCipPacketType.FITC); // Pack message type
            DH.PackByte(buf, ref index, (byte)0x00); // Pack Length High
            DH.PackByte(buf, ref index, (byte)0x01); // Pack Length Low
            DH.PackByte(buf, ref index, flag); // Pack Flag

            return CnsHelper.ConvertByteArrayToCnsMsg(buf, buf.Length);
        }

        public static object PackFITCRedirect(ushort Port, byte Flag, string host)
        {
            // FITC packet length = 3 + Length of Host name
            byte[] buf = new byte[host.Length + 6];
            // The buffer is 3 positions longer than the declared length host.Length + 3, matching
            // the three leading positions that the length field excludes. A null host throws
            // NullReferenceException before anything is written.
            int index = 0;
            DH.PackByte(buf, ref index, (byte)TcpCipPacketType.FITCRedirect); // Pack message type
            DH.PackInt16(buf, ref index, (host.Length + 3)); // Pack Length is three more than host string
            DH.PackByte(buf, ref index, Flag); // Pack Flag byte
            DH.PackInt16(buf, ref index, Port);
            DH.PackString(buf, ref index, host, Encoding.ASCII);

            return CnsHelper.ConvertByteArrayToCnsMsg(buf, buf.Length);
        }
    }
}
