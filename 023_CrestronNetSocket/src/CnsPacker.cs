/*
 * Builds the byte layout of each outgoing packet and returns it as a byte array, with the number
 * of bytes written passed back through the ref iLen argument. Most packets start with one of two
 * headers. PackUdpCipHeader writes a 6-byte header of type, a zero byte, protocol version and
 * payload size. PackCipHeader writes type, a 2-byte length and the handle. The CIP header is
 * usually written last, into bytes skipped at the start, because its length is only known once the
 * payload is packed. Join packets add nested slot wrappers whose length bytes are filled in
 * afterwards by CompleteJoinPack. A few builders wrap their bytes in a CnsMsg or event args
 * instead of returning raw arrays.
 */
namespace Crestron.Net.Socket
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Crestron.Net.Utils;
    using Crestron.Net.Utils.Helpers;
    using System.Net.Sockets;

    /// <summary>
    /// Has no fields, so calls share no state. Many buffers are allocated at a fixed size larger
    /// than the packet, so iLen, not the array length, marks where the packet ends.
    /// </summary>
    public static class CnsPacker
    {
        #region MAC PACK

        /// <summary>
        /// In relative mode the left-button value 64 is ORed with 1 by PackMousePacketRelative,
        /// giving 65. Absolute mode sends button value 1 in its own byte.
        /// </summary>
        public static byte[] PackLBtnPress(ref int iLen, UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            if (!bAbsolute)
                return  PackMousePacketRelative(ref iLen, type, iX, iY, 0, (byte)64);
            else
                return PackMousePacketAbsolute(ref iLen, type, iX, iY, 0, (byte)1);
        }
        /// <summary>
        /// A release sends button value 0 in both modes. In relative mode this still becomes 1,
        /// because the mode bit is always ORed in.
        /// </summary>
        public static byte[] PackLBtnRelease(ref int iLen, UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            if (!bAbsolute)
                return PackMousePacketRelative(ref iLen, type, iX, iY, 0, (byte)0);
            else
                return PackMousePacketAbsolute(ref iLen, type, iX, iY, 0, (byte)0);
        }
        /// <summary>
        /// Right button uses 32 in relative mode (sent as 33 after the OR) and 2 in absolute mode.
        /// </summary>
        public static byte[] PackRBtnPress(ref int iLen, UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            if (!bAbsolute)
                return PackMousePacketRelative(ref iLen, type, iX, iY, 0, (byte)32);
            else
                return PackMousePacketAbsolute(ref iLen, type, iX, iY, 0, (byte)2);
        }
        public static byte[] PackRBtnRelease(ref int iLen, UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            if (!bAbsolute)
                return PackMousePacketRelative(ref iLen, type, iX, iY, 0, (byte)0);
            else
                return PackMousePacketAbsolute(ref iLen, type, iX, iY, 0, (byte)0);
        }
        /// <summary>
        /// A move carries no button bits, so its bytes match a release at the same coordinates.
        /// </summary>
        public static byte[] PackMouseMove(ref int iLen, UdpCipPacketType type, int iX, int iY, bool bAbsolute)
        {
            if (!bAbsolute)
                return PackMousePacketRelative(ref iLen, type, iX, iY, 0, (byte)0);
            else
                return PackMousePacketAbsolute(ref iLen, type, iX, iY, 0, (byte)0);
        }
        /// <summary>
        /// Scrolling is only built in relative mode. X and Y are 0, iZ carries the wheel amount,
        /// and the button value 16 is sent as 17.
        /// </summary>
        public static byte[] PackMouseScroll(ref int iLen, UdpCipPacketType type, int iZ)
        {
            return PackMousePacketRelative(ref iLen, type, 0, 0, iZ, (byte)16);
        }
        /// <summary>
        /// The header declares 8 payload bytes, but only four single bytes follow it. Each axis is
        /// cast to byte, which keeps only the low 8 bits in the default unchecked context, so 300
        /// becomes 44 and -1 becomes 255.
        /// </summary>
        public static byte[] PackMousePacketRelative(ref int iLen, UdpCipPacketType type, int iX, int iY, int iZ, byte btMouseBtnState) //For Relative Axis
        {
            iLen = 0;

            byte[] buffer = new byte[14];
            PackUdpCipHeader(type, buffer, ref iLen, 8);

            // The OR keeps any button bits the caller passed and adds the mode bit, so 64 turns
            // into 65.
            btMouseBtnState |= (byte)1;    //Set bit 1 = 1 to specify relative axis mode

            DH.PackByte(buffer, ref iLen, btMouseBtnState);              //Byte 12: Mouse button and mouse absolute relative flag.
            DH.PackByte(buffer, ref iLen, (byte)iX);                     //Byte 13: X axis value
            DH.PackByte(buffer, ref iLen, (byte)iY);                     //Byte 14: Y axis value
            DH.PackByte(buffer, ref iLen, (byte)iZ);                     //Byte 15: Z axis value

            return buffer;
        }
        /// <summary>
        /// Fills the 14-byte buffer exactly: a 6-byte header, a flag byte of 2|12 = 14, a separate
        /// button byte, then three 16-bit axis values written with PackInt16Reverse.
        /// </summary>
        public static byte[] PackMousePacketAbsolute(ref int iLen, UdpCipPacketType type, int iX, int iY, int iZ, byte btMouseBtnState) //For Absolute Axis
        {
            iLen = 0;

            byte[] buffer = new byte[14];
            PackUdpCipHeader(type, buffer, ref iLen, 8);

            //Mouse Position uses absolute axis
            byte btMouseAxisAndButton = 0;
            btMouseAxisAndButton |= 2;                                                      //Set bit 1 to specify absolute axis mode
            btMouseAxisAndButton |= 12;
            DH.PackByte(buffer, ref iLen, btMouseAxisAndButton);

            DH.PackByte(buffer, ref iLen, btMouseBtnState);

            DH.PackInt16Reverse(buffer, ref iLen, iX);                     //Byte 13 & 14: X axis value
            DH.PackInt16Reverse(buffer, ref iLen, iY);                     //Byte 15 & 16: Y axis value
            DH.PackInt16Reverse(buffer, ref iLen, iZ);                     //Byte: 17 & 18: Z axis value

            return buffer;
        }
        public static byte[] PackKeyDown(ref int iLen, UInt16 hidKey, UInt16 hidMod)
        {
            return PackKeyPacket(ref iLen, hidKey, hidMod);
        }
        /// <summary>
        /// A key-up is sent as key code 0 while keeping the modifier state, so hidKey is not placed
        /// in the packet.
        /// </summary>
        public static byte[] PackKeyUp(ref int iLen, UInt16 hidKey, UInt16 hidMod)
        {
            return PackKeyPacket(ref iLen, 0, hidMod);
        }
        /// <summary>
        /// Unlike the other builders, this one does not reset iLen, so the caller must pass 0 or
        /// the bytes shift. Modifier and key are cast to byte, so only their low 8 bits are sent.
        /// The layout fills the buffer exactly: 6 header bytes, then 1+1+1+1+4.
        /// </summary>
        public static byte[] PackKeyPacket(ref int iLen, UInt16 hidKey, UInt16 hidMod)
        {
            byte[] buffer = new byte[14];
            PackUdpCipHeader(UdpCipPacketType.Hid, buffer, ref iLen, 8);

            byte key = 3;
            DH.PackByte(buffer, ref iLen, key);             //Byte 12: Value that indicates key event        

            DH.PackByte(buffer, ref iLen, (byte)hidMod);    //Byte 13: Value that indicates control and shift keys state
            DH.PackByte(buffer, ref iLen, (byte)hidKey);    //Byte 14: Value that indicates regular keys
            DH.PackByte(buffer, ref iLen, 0);               //Byte 15: Unused
            DH.PackInt32(buffer, ref iLen, 0);              //Byte 16-19: Value that indicates country keyboard or HID language mode

            Crestron.Net.Utils.DbgTrace.TraceLocal("PackKeyPacket, vk={0}, mod={1}", hidKey, hidMod);
            return buffer;
        }
        /// <summary>
        /// The length prefix and the buffer size both come from the encoded byte count, not the
        /// character count. An empty string writes only a zero prefix and no text bytes.
        /// </summary>
        public static byte[] PackClipboardResponse(ref int iLen, string msg)
        {
            iLen = 0;

            int length = DH.GetByteCountUTF8(msg);
            int dataLen = Packet.TCP_COMMON_LENGTH + length;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];
            PackUdpCipHeader(UdpCipPacketType.ClipboardData, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, length);
            if (length > 0)
                DH.PackStringUTF8(buffer, ref iLen, msg);

            return buffer;
        }
        /// <summary>
        /// Writes two length-prefixed strings, user then password. For example, "ab" and "xyz" give
        /// dataLen = 2 × TCP_COMMON_LENGTH + 5. A zero-length string writes its prefix only.
        /// </summary>
        public static byte[] PackAuthenticateRequest(ref int iLen, string strUser, string strPwd)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strUser);
            int len2 = DH.GetByteCountUTF8(strPwd);

            int dataLen = Packet.TCP_COMMON_LENGTH * 2 + len1 + len2;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.AuthenticateRequest, buffer, ref iLen, (uint)(dataLen));

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strUser);

            DH.PackInt16(buffer, ref iLen, len2);
            if (len2 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strPwd);

            return buffer;
        }
        /// <summary>
        /// After the length-prefixed token come a 32-bit port and the protocol cast to a 16-bit
        /// value. These fixed fields are why dataLen adds sizeof(int) + sizeof(UInt16), which is 6
        /// bytes.
        /// </summary>
        public static byte[] PackAuthenticateResponse(ref int iLen, string strToken, int iPort, NetworkProtocol protocol)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strToken);

            int dataLen = Packet.TCP_COMMON_LENGTH + len1 + sizeof(int) + sizeof(UInt16);

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.AuthenticateResponse, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strToken);

            DH.PackInt32(buffer, ref iLen, iPort);
            DH.PackInt16(buffer, ref iLen, (short)protocol);

            return buffer;
        }
        public static byte[] PackJsonRequest(ref int iLen, string strJson)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strJson);

            int dataLen = Packet.TCP_COMMON_LENGTH * 2 + len1;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.JsonRequest, buffer, ref iLen, (uint)(dataLen));

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strJson);

            return buffer;
        }
        /// <summary>
        /// Same layout as the other single-string responses: one length prefix followed by the
        /// encoded text.
        /// </summary>
        public static byte[] PackJsonResponse(ref int iLen, string strToken)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strToken);

            int dataLen = Packet.TCP_COMMON_LENGTH + len1;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.JsonResponse, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strToken);

            return buffer;
        }

        public static byte[] PackInfoRequest(ref int iLen, string strinfo)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strinfo);

            int dataLen = Packet.TCP_COMMON_LENGTH * 2 + len1;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.InfoRequest, buffer, ref iLen, (uint)(dataLen));

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strinfo);

            return buffer;
        }
        public static byte[] PackInfoResponse(ref int iLen, string strToken)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strToken);

            int dataLen = Packet.TCP_COMMON_LENGTH + len1;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.InfoResponse, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strToken);

            return buffer;
        }
        /// <summary>
        /// The only payload is the length-prefixed version string.
        /// </summary>
        public static byte[] PackCapabilityRequest(ref int iLen, string ver)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(ver);

            int dataLen = Packet.TCP_COMMON_LENGTH + len1;//for version

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.CapabilityRequest, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, ver);

            return buffer;
        }
        /// <summary>
        /// Two length-prefixed strings, product name then version, followed by the 64-bit
        /// capability value. The sizeof(Int64) term in dataLen makes room for that value.
        /// </summary>
        public static byte[] PackCapabilityResponse(ref int iLen, string strProdName, string strVer, long iCap)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strProdName);
            int len2 = DH.GetByteCountUTF8(strVer);

            int dataLen = Packet.TCP_COMMON_LENGTH * 2 + len1 + len2 + sizeof(Int64);

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.CapabilityResponse, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strProdName);

            DH.PackInt16(buffer, ref iLen, len2);
            if (len2 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strVer);
            DH.PackInt64(buffer, ref iLen, iCap);

            return buffer;
        }
        public static byte[] PackLanguagesRequest(ref int iLen, string strCurLanguage)
        {
            iLen = 0;

            int curLength = DH.GetByteCountUTF8(strCurLanguage);

            int dataLen = Packet.TCP_COMMON_LENGTH + curLength;//current language

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.LanguagesRequest, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, curLength);
            if (curLength > 0)
                DH.PackStringUTF8(buffer, ref iLen, strCurLanguage);

            return buffer;
        }
        /// <summary>
        /// Sizes the payload in a first pass and then writes it in a second. Both passes use
        /// GetByteCountUTF8, so the declared size matches the bytes written. With current "en" and
        /// list {"en","fr"}, dataLen = TCP_COMMON_LENGTH + 2, then + TCP_COMMON_LENGTH for the
        /// count, then + (TCP_COMMON_LENGTH + 2) for each entry.
        /// </summary>
        public static byte[] PackLanguagesResponse(ref int iLen, string curLang, List<string> langList)
        {
            iLen = 0;

            int curLength = DH.GetByteCountUTF8(curLang); //current language

            int dataLen = Packet.TCP_COMMON_LENGTH + curLength;//current language

            //for language list
            dataLen += Packet.TCP_COMMON_LENGTH; //language count
            // A null list adds nothing beyond the count field, which is later written as 0.
            if (langList != null)
                foreach (string lang in langList)
                {
                    dataLen += Packet.TCP_COMMON_LENGTH; //this language length
                    dataLen += DH.GetByteCountUTF8(lang);// this language content
                }

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.LanguagesResponse, buffer, ref iLen, (uint)dataLen);

            //pack current language
            DH.PackInt16(buffer, ref iLen, curLength);
            if (curLength > 0)
                DH.PackStringUTF8(buffer, ref iLen, curLang);

            //pack language list
            DH.PackInt16(buffer, ref iLen, langList == null ? 0 : langList.Count); 
            if (langList != null)
            {
                foreach (string lang in langList)
                {                    
                    // curLength is reused here for each entry's own byte count, after the current
                    // language has already been written.
                    curLength = DH.GetByteCountUTF8(lang); 
                    //length of this language
                    DH.PackInt16(buffer, ref iLen, curLength);
                    //this language
                    if (curLength > 0)
                        DH.PackStringUTF8(buffer, ref iLen, lang);
                }
            }

            return buffer;
        }

        public static byte[] PackRemoteDisplaysRequest(ref int iLen, string strRemoteDPDeviceName)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strRemoteDPDeviceName);

            int dataLen = Packet.TCP_COMMON_LENGTH + len1;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.RemoteDisplaysRequest, buffer, ref iLen, (uint)dataLen);

            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strRemoteDPDeviceName);

            return buffer;
        }

        /// <summary>
        /// Mirrors PackLanguagesResponse. The primary name is length-prefixed, followed by a count
        /// and each name with its own prefix. A null list is sent as count 0 with no entries.
        /// </summary>
        public static byte[] PackRemoteDisplaysResponse(ref int iLen, string strPrimaryDisplayName, List<string> displayNameList)
        {
            iLen = 0;

            int curLength = DH.GetByteCountUTF8(strPrimaryDisplayName); //primary display name length

            int dataLen = Packet.TCP_COMMON_LENGTH + curLength;//primary display name length

            //for display name list
            dataLen += Packet.TCP_COMMON_LENGTH; //display name count
            if (displayNameList != null)
                foreach (string displayName in displayNameList)
                {
                    dataLen += Packet.TCP_COMMON_LENGTH; 
                    dataLen += DH.GetByteCountUTF8(displayName);
                }

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.RemoteDisplaysResponse, buffer, ref iLen, (uint)dataLen);

            //pack primary display name
            DH.PackInt16(buffer, ref iLen, curLength);
            if (curLength > 0)
                DH.PackStringUTF8(buffer, ref iLen, strPrimaryDisplayName);

            //pack display name list
            DH.PackInt16(buffer, ref iLen, displayNameList == null ? 0 : displayNameList.Count); 
            if (displayNameList != null)
            {
                foreach (string displayName in displayNameList)
                {                    
                    curLength = DH.GetByteCountUTF8(displayName); 
                    //length of this display name
                    DH.PackInt16(buffer, ref iLen, curLength);
                    //this display name
                    if (curLength > 0)
                        DH.PackStringUTF8(buffer, ref iLen, displayName);
                }
            }

            return buffer;
        }

        /// <summary>
        /// Payload is a single 16-bit status value, so the declared size is 2.
        /// </summary>
        public static byte[] PackMonitorStatusResponse(ref int iLen, short s)
        {
            iLen = 0;
            int size_of_int16 = 2;
            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + size_of_int16];

            PackUdpCipHeader(UdpCipPacketType.MonitorStatusResponse, buffer, ref iLen, (uint)size_of_int16);

            DH.PackInt16(buffer, ref iLen, s);

            return buffer;
        }
        public static byte[] PackSessionStatusResponse(ref int iLen, short s)
        {
            iLen = 0;
            int size_of_int16 = 2;
            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + size_of_int16];

            // The literal 2 here is the same size that size_of_int16 gives in the sibling methods.
            PackUdpCipHeader(UdpCipPacketType.SessionStatusResponse, buffer, ref iLen, 2);

            DH.PackInt16(buffer, ref iLen, s);

            return buffer;
        }
        public static byte[] PackVolumeStatusResponse(ref int iLen, short s)
        {
            iLen = 0;
            int size_of_int16 = 2;
            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + size_of_int16];

            PackUdpCipHeader(UdpCipPacketType.VolumeStatusResponse, buffer, ref iLen, (uint)size_of_int16);

            DH.PackInt16(buffer, ref iLen, s);

            return buffer;
        }

        /// <summary>
        /// A request with no payload: the buffer holds only the header, and the declared size is 0.
        /// </summary>
        public static byte[] PackRemoteCmdsRequest(ref int iLen)
        {
            iLen = 0;
            int size_of_int16 = 0;
            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + size_of_int16];

            PackUdpCipHeader(UdpCipPacketType.RemoteCmdsRequest, buffer, ref iLen, (uint)size_of_int16);
            return buffer;
        }

        /// <summary>
        /// Despite its name, size_of_int16 is the running payload total. It starts at 2 for the
        /// count field and grows by a prefix plus the encoded bytes of each command. cmdList is
        /// passed by ref but is not reassigned here.
        /// </summary>
        public static byte[] PackRemoteCmdsResponse(ref int iLen, ref List<string> cmdList)
        {
            iLen = 0;
            int size_of_int16 = 2;//list length   

            foreach (string value in cmdList)
            {
                size_of_int16 += Packet.TCP_COMMON_LENGTH;//command length
                int nameLength = DH.GetByteCountUTF8(value);  //command content length               
                size_of_int16 += nameLength;
            }

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + size_of_int16];

            PackUdpCipHeader(UdpCipPacketType.RemoteCmdsResponse, buffer, ref iLen, (uint)size_of_int16);

            DH.PackInt16(buffer, ref iLen, cmdList == null ? 0 : cmdList.Count);

            foreach (string value in cmdList)
            {
                int nameLength = DH.GetByteCountUTF8(value);
                DH.PackInt16(buffer, ref iLen, nameLength);
                if (nameLength > 0)
                    DH.PackStringUTF8(buffer, ref iLen, value);
            }

            return buffer;
        }

        /// <summary>
        /// dataLen counts the 16-bit command type, the 16-bit length prefix and the text. For
        /// example, "go" gives 2 + 2 + 2 = 6.
        /// </summary>
        public static byte[] PackRemoteCmd(ref int iLen, Int16 cmdType, string strCmd)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strCmd);

            int dataLen = 2 + sizeof(Int16) + len1;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.RemoteCmdSend, buffer, ref iLen, (uint)(dataLen));
            DH.PackInt16(buffer, ref iLen, cmdType);
            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strCmd);

            return buffer;
        }

        /// <summary>
        /// Adds a trailing 16-bit feedback value after the command text, so "go" gives 2 + 4 + 2 =
        /// 8.
        /// </summary>
        public static byte[] PackRemoteCmdFeedback(ref int iLen, Int16 cmdType, string strCmd, Int16 cmdFeedback)
        {
            iLen = 0;

            int len1 = DH.GetByteCountUTF8(strCmd);

            int dataLen = 2 + 2 * sizeof(Int16) + len1;

            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];

            PackUdpCipHeader(UdpCipPacketType.RemoteCmdFeedback, buffer, ref iLen, (uint)(dataLen));
            DH.PackInt16(buffer, ref iLen, cmdType);
            DH.PackInt16(buffer, ref iLen, len1);
            if (len1 > 0)
                DH.PackStringUTF8(buffer, ref iLen, strCmd);
            DH.PackInt16(buffer, ref iLen, cmdFeedback);

            return buffer;
        }


        /// <summary>
        /// iLen is not reset, and the buffer is sized from size, so timePacket must hold no more
        /// than size bytes. Every byte of timePacket is copied in order after the header.
        /// </summary>
        public static byte[] PackDeviceTimeResponse(ref int iLen, byte[] timePacket, int size)
        {
            int dataLen = size;
            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + dataLen];
            PackUdpCipHeader(UdpCipPacketType.DeviceTimeResponse, buffer, ref iLen, (uint)dataLen);
            foreach (byte b in timePacket)
                DH.PackByte(buffer, ref iLen, b);
            return buffer;
        }


        /// <summary>
        /// The length written here counts everything after the 3 bytes of type and length,
        /// including the handle. That is why callers pass iLen - 3 once the whole packet is packed.
        /// </summary>
        public static void PackCipHeader(byte[] buf, ref int iIndex, TcpCipPacketType type, Int16 handle, int iDataLen)
        {
            DH.PackByte(buf, ref iIndex, (byte)type);
            DH.PackInt16(buf, ref iIndex, iDataLen);
            DH.PackInt16(buf, ref iIndex, handle);
        }
        /// <summary>
        /// A length of 0x02 covers only the 2-byte handle, because there is no payload.
        /// </summary>
        public static byte[] PackHeartbeat(Int16 handle, ref int iLen)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];
            iLen = 0;
            PackCipHeader(buf, ref iLen, TcpCipPacketType.HeartbeatRequest, handle, 0x02);
            return buf;
        }
        
        /// <summary>
        /// The tick is appended only when it is positive, and then the length grows by
        /// s_iLenOfTicks. A zero or negative tick sends the handle alone.
        /// </summary>
        public static byte[] PackCipHeartbeatResponse(Int16 handle, ref int iLen, long iTick)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];
            iLen = 0;

            int iDataLen = 0x02;
            if (iTick > 0)
                iDataLen += Constants.s_iLenOfTicks;
            PackCipHeader(buf, ref iLen, TcpCipPacketType.HeartbeatResponse, handle, iDataLen);

            if (iTick > 0)
                DH.PackInt64(buf, ref iLen, iTick);

            return buf;
        }

        /// <summary>
        /// Writes the type byte, then skips the length field. The length is filled in at the end,
        /// once the payload size is known.
        /// </summary>
        public static byte[] PackCipConnect(int iIpId, byte btMode, ref int iLen)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];
            iLen = 0;            

            // ping for legacy (pre-connect cipher)
            DH.PackByte(buf, ref iLen, (byte)TcpCipPacketType.NullMessage);

            // move length bytes forward
            iLen += Constants.s_iLenOfLength;

            // subnet mask
            DH.PackByte(buf, ref iLen, 0x7F);
            DH.PackByte(buf, ref iLen, 0x00);
            DH.PackByte(buf, ref iLen, 0x00);
            DH.PackByte(buf, ref iLen, 0x01);

            // ip id
            DH.PackInt16(buf, ref iLen, (short)iIpId);

            // mode type
            DH.PackByte(buf, ref iLen, btMode);

            // Starting at index 1 places the length right after the type byte. The value excludes
            // the type and length fields, so it covers the 4 mask bytes, the 2-byte IP ID and the
            // mode byte, which is 7.
            int iTempLen = 1;
            DH.PackInt16(buf, ref iTempLen, iLen - Constants.s_iLenOfType - Constants.s_iLenOfLength);

            return buf;
        }

        /// <summary>
        /// Length 1 covers the single command byte that follows. This packet carries no handle.
        /// </summary>
        public static byte[] PackCipProgramReady(ref int iLen)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];
            iLen = 0;

            DH.PackByte(buf, ref iLen, (byte)TcpCipPacketType.ProgramReady);
            DH.PackInt16(buf, ref iLen, 0x01);
            DH.PackByte(buf, ref iLen, (byte)TcpCipProgramRdyCmds.ProgramReady);

            return buf;
        }

        /// <summary>
        /// Skips the header space, writes the mode and response code, then writes the header at
        /// index 0. iLen is added to rather than reset, so a caller passing a nonzero value shifts
        /// the payload and enlarges the length.
        /// </summary>
        public static byte[] PackCipConnectResponse(byte btMode, Int16 handle, ref int iLen)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            // pack the data
            iLen += Constants.s_iLenOfCommon;

            // set the mode;
            DH.PackByte(buf, ref iLen, btMode);
            DH.PackByte(buf, ref iLen, (byte)TcpCipConnectRespCodes.ConnectResponse);

            // pack the header
            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.ConnectResponse, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Payload is the single reason byte. The header is written last, with length iLen - 3,
        /// which covers the handle plus that byte.
        /// </summary>
        public static byte[] PackCipDisconnect(Int16 handle, ref int iLen, TcpCipDisconnectReason reason)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            iLen += Constants.s_iLenOfCommon;

            DH.PackByte(buf, ref iLen, (byte)reason);

            int index = 0;

            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Disconnect, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Payload is a 2-byte zero value after the handle.
        /// </summary>
        public static byte[] PackCipDisconnectResponse(Int16 handle, ref int iLen)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            // pack the data
            iLen += Constants.s_iLenOfCommon;

            // set the mode;
            DH.PackInt16(buf, ref iLen, 0);

            // pack the header
            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.DisconnectResponse, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Writes a content length byte, the packet type and the command byte, then the CIP header
        /// with type Data.
        /// </summary>
        public static byte[] PackCipUpdateRequest(Int16 handle, ref int iLen, CntCmdType cmdType)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            // pack the data
            iLen += Constants.s_iLenOfCommon;

            // set the mode;
            DH.PackByte(buf, ref iLen, Constants.s_iLenOfContent);
            DH.PackByte(buf, ref iLen, (byte)CntPacketType.UpdateRequest);
            DH.PackByte(buf, ref iLen, (byte)cmdType);

            // pack the header
            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Writes the same layout as PackCipUpdateRequest, so only the cmdType passed in tells the
        /// two packets apart.
        /// </summary>
        public static byte[] PackCipClearAll(Int16 handle, ref int iLen, CntCmdType cmdType)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            // pack the data
            iLen += Constants.s_iLenOfCommon;

            // set the mode;
            DH.PackByte(buf, ref iLen, Constants.s_iLenOfContent);
            DH.PackByte(buf, ref iLen, (byte)CntPacketType.UpdateRequest);
            DH.PackByte(buf, ref iLen, (byte)cmdType);

            // pack the header
            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Reserves one byte for the content length and fills it once the joins are packed. "12,34"
        /// yields type, subtype and two 16-bit joins, so the length byte is 6. Join numbers are
        /// packed as given, without the decrement PackDigital applies.
        /// </summary>
        public static byte[] PackCipSelectiveClearAll(Int16 handle, ref int iLen, string str)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            // pack the data
            iLen += Constants.s_iLenOfCommon;

            // store the index of the packet length for later
            int cntIndexOfLength = iLen;

            // reserve 1 byte for the packet length
            iLen += 1;

            DH.PackByte(buf, ref iLen, (byte)CntPacketType.ReservedJoinQuery);
            DH.PackByte(buf, ref iLen, (byte)CntCmdType.SelectiveClear);

            // An empty string splits into one empty token, and Convert.ToInt16 throws
            // FormatException on it. The same happens for any non-numeric token, and values
            // outside the 16-bit range throw OverflowException.
            string[] parsedJoins = str.Split(',');
            foreach (string join in parsedJoins)
                DH.PackInt16(buf, ref iLen, Convert.ToInt16(join));

            // determine the len and store it for the command
            DH.PackByte(buf, ref cntIndexOfLength, (byte)(iLen - cntIndexOfLength - 1));

            // pack the header
            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// The buffer grows by 2 bytes per join. The content length byte is the join bytes plus
        /// TCP_COMMON_LENGTH. A null array gives length 0, and no join values are written.
        /// </summary>
        public static byte[] PackReservedJoinQuery(Int16 handle, ref int iLen, CntCmdType cmdSubType, Int16[] joins)
        {
            byte cJoinsLength = (byte)(joins == null ? 0 : (joins.Length * 2));
            byte[] buf = new byte[Constants.s_cBufferSize + cJoinsLength];

            // pack the data
            iLen += Constants.s_iLenOfCommon;
            DH.PackByte(buf, ref iLen, (byte)(cJoinsLength + Constants.TCP_COMMON_LENGTH));
            DH.PackByte(buf, ref iLen, (byte)CntPacketType.ReservedJoinQuery);
            DH.PackByte(buf, ref iLen, (byte)cmdSubType);

            if (cJoinsLength > 0)
                foreach (short join in joins)
                    DH.PackInt16(buf, ref iLen, join);

            // pack the header
            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Same layout as an update request, but with type ReservedJoinQuery. The subtype chosen by
        /// the caller marks the end of the query response.
        /// </summary>
        public static byte[] SendEndofJoinQueryResponse(Int16 handle, ref int iLen, CntCmdType cmdSubType)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            // pack the data
            iLen += Constants.s_iLenOfCommon;
            DH.PackByte(buf, ref iLen, Constants.s_iLenOfContent);
            DH.PackByte(buf, ref iLen, (byte)CntPacketType.ReservedJoinQuery);
            DH.PackByte(buf, ref iLen, (byte)cmdSubType);

            // pack the header
            int index = 0;
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);

            return buf;
        }

        /// <summary>
        /// Starts at index 5 to leave room for the type, length and handle of the CIP header. After
        /// nine bytes iLen is 14, so the header length is 11, and the handle is always 0.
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

        private static CnsMsg CreateCnsMsg(CnsMsgType type, int iJoin, int iValue, List<byte> slots)
        {
            return new CnsMsg(type)
            {
                MsgId = iJoin,
                IntValue = iValue,
                Slots = slots
            };
        }

        public static TcpCipEventArgs PackCipEventArgsDigital(int iIpId, int iJoin, int iValue, List<byte> slots, CnsMsgType type)
        {
            return new TcpCipEventArgs(TcpCipEventType.Data, iIpId)
            { 
                CnsMsg = CreateCnsMsg(type, iJoin, iValue, slots)
            };
        }
        public static TcpCipEventArgs PackCipEventArgsAnalog(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            return new TcpCipEventArgs(TcpCipEventType.Data, iIpId)
            { 
                CnsMsg = CreateCnsMsg(CnsMsgType.Analog, iJoin, iValue, slots)
            };
        }
        /// <summary>
        /// The serial flag travels in IntValue because CreateCnsMsg takes an int. The string is set
        /// afterwards.
        /// </summary>
        public static TcpCipEventArgs PackCipEventArgsSerial(int iIpId, int iJoin, string strValue, byte flag, List<byte> slots)
        {
            TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.Data, iIpId);
            args.CnsMsg = CreateCnsMsg(CnsMsgType.Serial, iJoin, flag, slots);
            args.CnsMsg.StringValue = strValue;
            return args;
        }

        /// <summary>
        /// Builds an event of type SelectiveClearAll. The serial message carries only the string,
        /// so MsgId and IntValue keep their defaults.
        /// </summary>
        public static TcpCipEventArgs PackCipEventArgsSelectiveClearAll(int iIpId, string strValue)
        {
            TcpCipEventArgs args = new TcpCipEventArgs(TcpCipEventType.SelectiveClearAll, iIpId);
            args.CnsMsg = new CnsMsg(CnsMsgType.Serial);
            args.CnsMsg.StringValue = strValue;
            return args;
        }

        #region HELPER PACK FUNCTIONS

        /// <summary>
        /// For each slot, records the current index as a length placeholder and skips that byte,
        /// then writes the Slot type and the slot number. Returns those placeholder positions for
        /// PackSlotLength, or null when slots is null.
        /// </summary>
        private static List<int> PackSlots(byte[] buf, ref int iIndex, List<byte> slots)
        {
            // pack the slots (1 byte for length)
            List<int> slotsOfLen = null;
            if (slots != null)
            {
                slotsOfLen = new List<int>(slots.Count);   
                for (int cur = 0; cur < slots.Count; cur++)
                {
                    //store the index of the packet length for later
                    slotsOfLen.Add(iIndex++);
                    DH.PackByte(buf, ref iIndex, (byte)CntPacketType.Slot);
                    DH.PackByte(buf, ref iIndex, (byte)slots[cur]);
                }
            }

            return slotsOfLen;
        }

        /// <summary>
        /// Fills each recorded placeholder with the number of bytes from just after it to
        /// iCipPacketLen, so outer slots count the inner ones. The list must be non-null, since
        /// foreach over null throws NullReferenceException.
        /// </summary>
        private static void PackSlotLength(byte[] buf, int iCipPacketLen, List<int> slotPacketLengths)
        {
            foreach (int slotPacketLength in slotPacketLengths)
            {
                // determine the len and store it for the slot
                int slotLen = slotPacketLength;
                DH.PackByte(buf, ref slotLen, (byte)(iCipPacketLen - slotPacketLength - 1));
            }
        }

        /// <summary>
        /// Resets iLen and skips the CIP header bytes, then lays out slots exactly as PackSlots
        /// does. The caller continues packing from the returned iLen.
        /// </summary>
        private static List<int> PackJoinWrapper(byte[] buf, ref int iLen, List<byte> slots)
        {
            iLen = 0;

            // pack the data
            iLen += Constants.s_iLenOfCommon;

            // pack the slots (1 byte for length)
            List<int> slotIndex = null;
            if (slots != null)
            {
                slotIndex = new List<int>(slots.Count);
                for (int cur = 0; cur < slots.Count; cur++)
                {
                    // store the index of the packet length for later
                    slotIndex.Add(iLen++);
                    DH.PackByte(buf, ref iLen, (byte)CntPacketType.Slot);
                    DH.PackByte(buf, ref iLen, (byte)slots[cur]);
                }
            }

            return slotIndex;
        }

        /// <summary>
        /// Must be called after the payload is complete, because every length here is derived from
        /// the final iLen. For example, with one slot whose length byte is at k, the content length
        /// byte at k+3 and a 2-byte join ending at iLen k+7, the slot length is 6 and the content
        /// length is 3.
        /// </summary>
        private static void CompleteJoinPack(byte[] buf, int iLen, short handle, List<int> slotPacketLengths, int iIndexCntPacketLen)
        {
            // determine the len and store it for the slot
            if (slotPacketLengths != null)
                foreach (int slotPacketLength in slotPacketLengths)
                {
                    int slotLen = slotPacketLength;
                    DH.PackByte(buf, ref slotLen, (byte)(iLen - slotPacketLength - 1));
                }

            // determine the len and store it for the command
            int index = iIndexCntPacketLen;
            DH.PackByte(buf, ref index, (byte)(iLen - iIndexCntPacketLen - 1));

            // pack the header
            index = 0;
            // The header goes in last, at index 0, into the space PackJoinWrapper skipped.
            PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);
        }

        #endregion

        #region JOIN PACK FUNCTIONS

        /// <summary>
        /// Converts the join to zero-based and marks the low state in the top bit. Join 5 with the
        /// value Low is sent as 4 | 0x8000 = 0x8004, while any other value sends 0x0004. This is
        /// written with PackInt16Reverse, unlike the analog and serial joins.
        /// </summary>
        public static byte[] PackDigital(Int16 handle, int iJoin, int iValue, List<byte> slots, ref int iLen, CntPacketType digitalType)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];
            
            List<int> slotsOfLen = PackJoinWrapper(buf, ref iLen, slots);
            
            // store the index of the packet length for later
            int cntIndexOfLength = iLen++;

            // pack the cnt packet data
            DH.PackByte(buf, ref iLen, (byte)digitalType);
            iJoin--;
            if (iValue == (int)CnsDigitalJoinState.Low)
                iJoin |= 0x8000;
            DH.PackInt16Reverse(buf, ref iLen, iJoin);

            CompleteJoinPack(buf, iLen, handle, slotsOfLen, cntIndexOfLength);
            
            return buf;
        }

        /// <summary>
        /// The join is made zero-based like the digital one. Join and value are written with
        /// PackInt16, so the value is sent as 16 bits.
        /// </summary>
        public static byte[] PackAnalog14(Int16 handle, int iJoin, int iValue, List<byte> slots, ref int iLen)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];
            
            List<int> slotIndex = PackJoinWrapper(buf, ref iLen, slots);
            
            // store the index of the packet length for later
            int cntIndexOfLength = iLen++;

            // pack the cnt packet data
            DH.PackByte(buf, ref iLen, (byte)CntPacketType.AnalogSigned);
            iJoin--;
            DH.PackInt16(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);

            CompleteJoinPack(buf, iLen, handle, slotIndex, cntIndexOfLength);
            
            return buf;
        }

        /// <summary>
        /// Uses a fixed 256-byte buffer. PackSerials15 keeps each piece to 239 characters, which is
        /// what keeps the packet inside it. A null string sends the flag with no text.
        /// </summary>
        public static byte[] PackSerial15(Int16 handle, int iJoin, string strValue, SerialFlag flag, List<byte> slots, ref int iLen, Encoding encoder)
        {
            byte[] buf = new byte[256];

            List<int> slotIndex = PackJoinWrapper(buf, ref iLen, slots);

            // store the index of the packet length for later
            int cntIndexOfLength = iLen++;

            // pack the cnt packet data
            DH.PackByte(buf, ref iLen, (byte)CntPacketType.Serial);
            iJoin--;
            DH.PackInt16(buf, ref iLen, iJoin);
            DH.PackByte(buf, ref iLen, (byte)flag);
            if(strValue != null)
                DH.PackString(buf, ref iLen, strValue, encoder);

            CompleteJoinPack(buf, iLen, handle, slotIndex, cntIndexOfLength);
            return buf;
        }

        #endregion

        /// <summary>
        /// Lays out the type, a length, IPID, AppID, the MAC bytes and the host name in ASCII,
        /// which is one byte per character. The length covers every field after itself. mac must
        /// have at least MAC_ADDRESS_LENGTH bytes, or indexing it throws.
        /// </summary>
        public static object PackCSI(short IPID, short AppID, byte[] mac, string host)
        {
            byte[] buf = new byte[host.Length + Constants.s_iLenOfTwoByte + 5 + Constants.MAC_ADDRESS_LENGTH];
            // CSI command type = 31
            // CSI packet length
            // IPID
            // App ID
            // Mac Address
            // Host name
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

        /// <summary>
        /// The length is written as two explicit bytes, 0x00 then 0x01, and counts only the flag
        /// byte that follows.
        /// </summary>
        public static object PackFITCNotLIC(byte flag)
        {
            // FITC command type = 33
            // FITC packet length = 1
            // Data = flag
            byte[] buf = new byte[4];
            int index = 0;
            DH.PackByte(buf, ref index, (byte)TcpCipPacketType.FITC); // Pack message type
            DH.PackByte(buf, ref index, (byte)0x00); // Pack Length High
            DH.PackByte(buf, ref index, (byte)0x01); // Pack Length Low
            DH.PackByte(buf, ref index, flag); // Pack Flag

            return CnsHelper.ConvertByteArrayToCnsMsg(buf, buf.Length);
        }

        /// <summary>
        /// For host "abc" the buffer is 9 bytes and the length is 6: the flag byte, 2 port bytes
        /// and 3 host bytes.
        /// </summary>
        public static object PackFITCRedirect(ushort Port, byte Flag, string host)
        {
            // FITC command type = 32
            // FITC packet length = 3 + Length of Host name
            byte[] buf = new byte[host.Length + 6];
            int index = 0;
            DH.PackByte(buf, ref index, (byte)TcpCipPacketType.FITCRedirect); // Pack message type
            DH.PackInt16(buf, ref index, (host.Length + 3)); // Pack Length is three more than host string
            DH.PackByte(buf, ref index, Flag); // Pack Flag byte
            DH.PackInt16(buf, ref index, Port);
            DH.PackString(buf, ref index, host, Encoding.ASCII);

            return CnsHelper.ConvertByteArrayToCnsMsg(buf, buf.Length);

        }

        /// <summary>
        /// Returns a single CnsMsg when the text fits in one packet, otherwise a
        /// List&lt;CnsMsg&gt;, so callers must check the type. The single path sets iMsgCount to 1,
        /// but the split path adds to it, so callers should pass 0.
        /// </summary>
        public static object PackSerials15(Int16 handle, int iJoin, string strValue, List<byte> slots, ref int iMsgCount, Encoding encoder)
        {
            int iLen = 0;
            // can send max of 239 characters at one time;
            if (strValue == null || strValue.Length <= 239)
            {
                iMsgCount = 1;
                return CnsHelper.ConvertByteArrayToCnsMsg(
                    PackSerial15(handle, iJoin, strValue, (SerialFlag)(SerialFlag.Begin | SerialFlag.End), 
                        slots, ref iLen, encoder), iLen);
            }
            else
            {
                List<CnsMsg> msgList = new List<CnsMsg>();
                int i = strValue.Length;
                int j = 0;
                SerialFlag sf = SerialFlag.Begin;

                // For 500 characters: the first piece takes 239 characters with Begin, the second
                // takes 239 with None, and the last takes 22 with End, so iMsgCount grows by 3.
                // Exactly 478 characters gives two pieces, Begin then End.
                while (i > 0)
                {
                    //we may send 2+ messages for this same entity
                    iMsgCount ++;

                    iLen = 0;
                    string str = null;
                    if (i > 239)
                        str = strValue.Substring(j, 239);
                    else
                        str = strValue.Substring(j);
                    // recognize the end;
                    if (i <= 239)
                        sf = SerialFlag.End;
                    byte[] bmsg = PackSerial15(handle, iJoin, str, sf, slots, ref iLen, encoder);
                    msgList.Add(CnsHelper.ConvertByteArrayToCnsMsg(bmsg, iLen));

                    i -= 239;
                    j += 239;
                    // only the start flag and the end flag are used
                    sf = SerialFlag.None;
                }
                // all messsages have to be sent using one socket event.
                return msgList;
            }
        }

        #endregion

        #region AUTO DISCOVERY PACK
        /// <summary>
        /// Six bytes in all: type, a zero byte, the general protocol version and the payload size
        /// cast to short.
        /// </summary>
        private static void PackUdpCipHeader(UdpCipPacketType type, byte[] buf, ref int iIndex, uint iPacketSize)
        {
            
            DH.PackByte(buf, ref iIndex, (byte)type);
            DH.PackByte(buf, ref iIndex, (byte)0x00);
            DH.PackInt16(buf, ref iIndex, (short)UdpCipProtocolVersion.General);
            DH.PackInt16(buf, ref iIndex, (short)iPacketSize);   
        }

        /// <summary>
        /// A header alone with size 0 makes up the whole heartbeat.
        /// </summary>
        public static byte[] PackUdpCipHeatbeat(ref int iLen)
        {
            iLen = 0;
            byte[] buf = new byte[Packet.UDP_HEADER_SIZE];
            PackUdpCipHeader(UdpCipPacketType.Heartbeat, buf, ref iLen, 0);
            return buf;
        }

        /// <summary>
        /// iLen is not reset here. The declared size of 6 is the 4 IP address bytes plus the 2-byte
        /// IP ID, and the fixed advance of 4 assumes ByteIpAddr has 4 bytes.
        /// </summary>
        public static byte[] PackMasterOperationResonse(ref int iLen, MasterOperationEventArgs args, UdpCipPacketType type)
        {
            byte[] buf = new byte[Packet.IPAddress_IpID_Size + Packet.UDP_HEADER_SIZE];
            PackUdpCipHeader(type, buf, ref iLen, 6);

            args.ByteIpAddr.CopyTo(buf, iLen);
            iLen += 4;

            DH.PackInt16(buf, ref iLen, args.IpId);
            return buf;
        }

        /// <summary>
        /// Host Name Query
        /// </summary>
        public static byte[] PackAutoDiscoveryHostnameQuery(string strHostName, ref int iLen)
        {
            // The host name occupies a fixed HOST_NAME_SIZE field. iLen jumps past the unused
            // part, which stays zero from allocation.
            byte[] buf = new byte[Packet.UDP_HEADER_SIZE + Packet.HOST_NAME_SIZE];
            PackUdpCipHeader(UdpCipPacketType.HostNameQuery, buf, ref iLen, Packet.HOST_NAME_SIZE);

            int iNameLen = DH.PackString(buf, ref iLen, strHostName, Encoding.ASCII);
            iLen += (Packet.HOST_NAME_SIZE - iNameLen);
            return buf;
        }

        /// <summary>
        /// Host Name Query Response
        /// </summary>
        public static byte[] PackAutoDiscoveryHostnameResonse(ref int iLen, string hostName, bool bBroadcast)
        {
            byte[] buf = new byte[Packet.UDP_HEADER_SIZE + Packet.IPAddressOfMaster_Size + Packet.HOST_NAME_SIZE];

            PackUdpCipHeader(UdpCipPacketType.HostNameQueryResponse, buf, ref iLen, (uint)(Packet.IPAddressOfMaster_Size + Packet.HOST_NAME_SIZE));

            // Sets the top bit of byte 2, which is the first byte of the version field, when the
            // response is broadcast.
            if (bBroadcast)
                buf[2] = (byte)((int)buf[2] | 0x80); //set the M bit

            // An empty name falls back to the local host name. If no name or address is found, the
            // method returns with iLen set to 0, meaning nothing was built.
            if (string.IsNullOrEmpty(hostName))
                hostName = EThernetHelper.GetHostName();
            if (!string.IsNullOrEmpty(hostName))
            {
                byte[] byteIpAddr = EThernetHelper.GetIpAddress(hostName);
                if (byteIpAddr != null)
                {
                    byteIpAddr.CopyTo(buf, iLen);
                    // Advances by the actual address length rather than a fixed 4.
                    iLen += byteIpAddr.Length; //length of a Ip address is 4

                    int iNameLen = DH.PackString(buf, ref iLen, hostName, Encoding.ASCII);
                    iLen += (Packet.HOST_NAME_SIZE - iNameLen);
                    return buf;
                }
            }
            iLen = 0;
            return buf;
        }

        /// <summary>
        /// Auto Discovery Query Response
        /// </summary>
        public static byte[] PackAutoDiscoveryQueryResonse(ref int iLen, AutoDiscoveryQueryResponseFlag flag, int id, string version)
        {
            // The extra 128 bytes hold a fixed-width version field after the flag, the ID and the
            // host name field.
            byte[] buf = new byte[Packet.UDP_HEADER_SIZE + Packet.IPAddressOfMaster_Size + Packet.HOST_NAME_SIZE + 128];

            PackUdpCipHeader(UdpCipPacketType.AutoDiscoveryQueryResponse, buf, ref iLen, (uint)(Packet.HOST_NAME_SIZE + Packet.IPAddressOfMaster_Size));

            DH.PackInt16(buf, ref iLen, (short)flag);
            DH.PackInt16(buf, ref iLen, id);

            //Host name
            string hostName = EThernetHelper.GetHostName();
            if (!string.IsNullOrEmpty(hostName)) //this should never fail
            {
                int iNameLen = DH.PackString(buf, ref iLen, hostName, Encoding.ASCII);
                iLen += (Packet.HOST_NAME_SIZE - iNameLen);

                //Version string
                int strLength = Math.Min(version.Length, 128);
                string strVersion = version.Substring(0, strLength);
                iNameLen = DH.PackString(buf, ref iLen, strVersion, Encoding.ASCII);
                iLen += (128 - iNameLen);

                return buf;
            }
            // When no host name is available, iLen is 0 and the partly filled buffer should not be
            // sent.
            iLen = 0;
            return buf;
        }

        /// <summary>
        /// Auto Discovery Query
        /// </summary>
        public static byte[] PackAutoDiscoveryQuery(ref int iLen)
        {
            // Writes fixed values for the flag and IP ID, then the local host name padded to
            // HOST_NAME_SIZE. An empty host name leaves iLen at 0.
            byte[] buf = new byte[Packet.UDP_HEADER_SIZE + Packet.IPAddressOfMaster_Size + Packet.HOST_NAME_SIZE];

            PackUdpCipHeader(UdpCipPacketType.AutoDiscoveryQuery, buf, ref iLen, (uint)(Packet.HOST_NAME_SIZE + Packet.IPAddressOfMaster_Size));
            DH.PackInt16(buf, ref iLen, 3); //AUF - both TCP and SSL
            DH.PackInt16(buf, ref iLen, 0); //Reporting Ip Id

            string hostName = EThernetHelper.GetHostName();
            if (!string.IsNullOrEmpty(hostName)) //this should never fail
            {
                int iNameLen = DH.PackString(buf, ref iLen, hostName, Encoding.ASCII);
                iLen += (Packet.HOST_NAME_SIZE - iNameLen);

                return buf;
            }
            iLen = 0;
            return buf;
        }

        #endregion


        #region PSEUDO PACK

        /// <summary>
        /// iLen is added to, not reset. It skips the CIP header and 8 pseudo-header bytes, then
        /// writes a 32-bit join, which is not decremented, and a 16-bit value. PackPseudoCipHeader
        /// then fills the skipped front.
        /// </summary>
        public static byte[] PackDigitalPseudo(Int16 handle, int iJoin, Int16 iValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            iLen += Constants.s_iLenOfCommon;

            // pack the data
            iLen += 8;
            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);

            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Generic_Digital, btSrcId);

            return buf;
        }

        /// <summary>
        /// Same layout as PackDigitalPseudo, but with the Generic_Analog type.
        /// </summary>
        public static byte[] PackAnalogPseudo(Int16 handle, int iJoin, Int16 iValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            iLen += Constants.s_iLenOfCommon;

            // pack the data
            iLen += 8;
            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, iValue);

            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Generic_Analog, btSrcId);

            return buf;
        }

        /// <summary>
        /// The length counts the trailing zero byte, so "abc" is sent as length 4 followed by 'a',
        /// 'b', 'c', 0. strValue must not be null, since its Length is read.
        /// </summary>
        public static byte[] PackSerialPseudo(Int16 handle, int iJoin, string strValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[4096]; // this may need to be BIG

            iLen += Constants.s_iLenOfCommon;

            // pack the data
            iLen += 8;
            DH.PackInt32(buf, ref iLen, iJoin);
            DH.PackInt16(buf, ref iLen, strValue.Length + 1);
            DH.PackString(buf, ref iLen, strValue, new ASCIIEncoding());
            DH.PackByte(buf, ref iLen, (byte)0);

            PackPseudoCipHeader(handle, buf, iLen, TcpCipPacketTypePseudo.Generic_Serial, btSrcId);

            return buf;
        }

        /// <summary>
        /// After the pseudo header comes a one-byte slot count, then each slot byte, with null sent
        /// as count 0. The join and value follow the slots.
        /// </summary>
        public static byte[] PackSlottedDigitalPseudo(Int16 handle, List<byte> slots, int iJoin, Int16 iValue, ref int iLen, byte btSrcId)
        {
            byte[] buf = new byte[Constants.s_cBufferSize];

            iLen += Constants.s_iLenOfCommon;

            // pack the data
            iLen += 8;
            if (slots != null)
            {
                // The count is written as a single byte.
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
        /// Same layout as the slotted digital packet, with the Slotted_Analog type.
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
        /// Combines the slot list with the zero-terminated serial string. Its length counts the
        /// terminator, as in PackSerialPseudo.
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
        /// Writes from index 0: the CIP header with length iLen - 3, then the 16-bit type, the
        /// source ID, a 0x03 byte and a 32-bit data length. Those 2+1+1+4 = 8 bytes fill the 8 that
        /// callers skip after the header.
        /// </summary>
        private static void PackPseudoCipHeader(Int16 handle, byte[] buf, int iLen, TcpCipPacketTypePseudo type, byte btSrcId)
        {
            int index = 0;

            // pack the header
            CnsPacker.PackCipHeader(buf, ref index, TcpCipPacketType.Data, handle, iLen - 3);
            DH.PackInt16(buf, ref index, (short)type);
            DH.PackByte(buf, ref index, (byte)btSrcId);
            DH.PackByte(buf, ref index, 0x03);
            // The data length excludes both headers, so it counts only the slot, join and value
            // bytes that follow.
            DH.PackInt32(buf, ref index, iLen - Constants.s_iLenOfCommon - Constants.s_iLenOfPseudoHeader);
        }

        #endregion
    
        /// <summary>
        /// A request with no payload: only the header is written, with size 0.
        /// </summary>
        public static byte[] PackMonitorStatusRequest(ref int iLen)
        {
            iLen = 0;
            int size_of_int16 = 0;
            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + size_of_int16];

            PackUdpCipHeader(UdpCipPacketType.MonitorStatusRequest, buffer, ref iLen, (uint)size_of_int16);
            return buffer;
        }
        /// <summary>
        /// Also a header-only request with a declared size of 0.
        /// </summary>
        public static byte[] PackSessionStatusRequest(ref int iLen)
        {
            iLen = 0;
            int size_of_int16 = 0;
            byte[] buffer = new byte[Packet.COMMON_CIP_UNITS + size_of_int16];

            PackUdpCipHeader(UdpCipPacketType.SessionStatusRequest, buffer, ref iLen, (uint)size_of_int16);
            return buffer;
        }
    }
}
