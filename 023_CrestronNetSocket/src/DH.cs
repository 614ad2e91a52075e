using System.Text;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// This class provides some data helper methods
	/// </summary>
	public static class DH
	{
		/// <summary>
		/// This method returns a byte at offset given and increase the offset by 1
		/// </summary>
		/// <param name="buf">byte[] to convert from</param>
		/// <param name="iIndex">index that will be added by 1 after byte value is converted</param>
		/// <returns></returns>
		public static byte ReadByte(byte[] buf, ref int iIndex)
		{
			// The index is advanced before the bounds check. A read past the end throws
			// IndexOutOfRangeException and still leaves iIndex one higher.
			return buf[iIndex++];
		}
		/// <summary>
		/// This method returns a unsigned 2-byte integer at offset given and increase the offset by 2
		/// </summary>
		/// <param name="buf">byte[] to convert from</param>
		/// <param name="iIndex">index that will be added by 2 after 2-byte integer value is converted</param>
		public static ushort ReadUInt16(byte[] buf, ref int iIndex)
		{
			// Big-endian read. C# evaluates operands left to right, so the first byte becomes the
			// high byte. For example, 0x12,0x34 gives 0x1234 (4660).
			return (ushort) ((buf[iIndex++] << 8) | buf[iIndex++]);
		}
		/// <summary>
		/// This method returns a 2-byte integer at offset given and increase the offset by 2
		/// </summary>
		/// <param name="buf">byte[] to convert from</param>
		/// <param name="iIndex">index that will be added by 2 after 2-byte integer value is converted</param>
		public static short ReadInt16(byte[] buf, ref int iIndex)
		{
			// Same byte order as ReadUInt16. The cast to short reinterprets the top bit as a sign,
			// so 0xFF,0xFE gives -2.
			return (short) ((buf[iIndex++] << 8) | buf[iIndex++]);
		}
		/// <summary>
		/// This method returns a 4-byte integer at offset given and increase the offset by 4
		/// </summary>
		/// <param name="buf">byte[] to convert from</param>
		/// <param name="iIndex">index that will be added by 4 after 4-byte integer value is converted</param>
		public static int ReadInt32(byte[] buf, ref int iIndex)
		{
			// Big-endian read. A first byte of 0x80 or more yields a negative int. For example,
			// 0x00,0x00,0x01,0x00 gives 256.
			return (int)(buf[iIndex++] << 24 | buf[iIndex++] << 16 | buf[iIndex++] << 8 | buf[iIndex++]);
		}
        /// <summary>
        /// This method returns a 8-byte integer at offset given and increase the offset by 8
        /// </summary>
        /// <param name="buf">byte[] to convert from</param>
        /// <param name="iIndex">index that will be added by 8 after 8-byte integer value is converted</param>
        public static long ReadInt64(byte[] buf, ref int iIndex)
        {
            // Each byte is widened to long before shifting. An int shift by 32 or more would use
            // only the low five bits of the count and put the byte in the wrong place.
            return (long)((long)buf[iIndex++] << 56 | 
                (long)buf[iIndex++] << 48 | 
                (long)buf[iIndex++] << 40 | 
                (long)buf[iIndex++] << 32 | 
                (long)buf[iIndex++] << 24 | 
                (long)buf[iIndex++] << 16 | 
                (long)buf[iIndex++] << 8 | 
                (long)buf[iIndex++]);
        }
        /// <summary>
        /// This method returns a 2-byte integer at offset given and increase the offset by 2, 
        /// This method mainly converts a upsupported least significant first number 
        /// </summary>
        /// <param name="buf">byte[] to convert from</param>
        /// <param name="iIndex">index that will be added by 2 after 2-byte integer value is converted</param>
        public static short ReadInt16Reverse(byte[] buf, ref int iIndex)
        {
            // Little-endian counterpart of ReadInt16. For example, 0x34,0x12 gives 0x1234.
            return (short)(buf[iIndex++] | buf[iIndex++] << 8);
        }
        /// <summary>
		/// This method returns a string at offset given and increase the offset by the length given
		/// </summary>
		/// <param name="buf">byte[] to convert from</param>
		/// <param name="iIndex">index that will be added by length given after the string is converted</param>
		/// <param name="iLen">the length used for string conversion</param>
		public static string ReadString(byte[] buf, ref int iIndex, int iLen)
		{
			// iLen counts bytes. ASCIIEncoding turns bytes above 0x7F into '?'. If the range runs
			// past the buffer, GetString throws and iIndex is left unchanged.
			string str = (new ASCIIEncoding()).GetString(buf, iIndex, iLen);
			iIndex += (int) iLen;
			return str;
		}

		/// <summary>
		/// This method returns an UTF8 string at offset given and increase the offset by the length given
		/// </summary>
		/// <param name="buf">byte[] to convert from</param>
		/// <param name="iIndex">index that will be added by length given after the string is converted</param>
		/// <param name="iLen">the length used for string conversion</param>
		public static string ReadStringUTF8(byte[] buf, ref int iIndex, int iLen)
		{
			// iLen is a byte count, not a character count. A multi-byte character cut off at the
			// end of the range decodes as U+FFFD.
			string str = System.Text.Encoding.UTF8.GetString(buf, iIndex, iLen);
			iIndex += (int) iLen;
			return str;
		}
		/// <summary>
		/// This method sets a byte value to byte[] by a specific index given and increase the index by 1
		/// </summary>
		/// <param name="buf">byte[] to set value to</param>
		/// <param name="value">value to set</param>
		/// <param name="iIndex">index that will be added by 1</param>
		public static void PackByte(byte[] buf, ref int iIndex, byte value)
		{
			buf[iIndex++] = value;
		}
		/// <summary>
		/// This method sets a byte value to byte[] by a specific index given and increase the index by 1
		/// </summary>
		/// <param name="buf">byte[] to set value to</param>
		/// <param name="value">value to set</param>
		/// <param name="iIndex">index that will be added by 1</param>
		public static void PackByte(byte[] buf, ref int iIndex, int value)
		{
			// Only the low 8 bits are kept, so 300 is written as 44.
			buf[iIndex++] = (byte) value;
		}

		/// <summary>
		/// This method sets a 2-byte integer value to byte[] by a specific index given and increase the index by 2
		/// </summary>
		/// <param name="buf">byte[] to set value to</param>
		/// <param name="iValue">value to set</param>
		/// <param name="iIndex">index that will be added by 2</param>
		public static void PackInt16(byte[] buf, ref int iIndex, int iValue)
		{
			// The value is truncated to 16 bits and written high byte first. For example, 0x1234
			// gives 0x12,0x34, and 70000 (0x11170) gives 0x11,0x70.
			short _value = (short) iValue;
			buf[iIndex++] = (byte) ((_value >> 8) & 0xff);
			buf[iIndex++] = (byte) ((_value) & 0xff);
		}
		/// <summary>
		/// This method sets a 4-byte iteger value to byte[] by a specific index given and increase the index by 4
		/// </summary>
		/// <param name="buf">byte[] to set value to</param>
		/// <param name="iValue">value to set</param>
		/// <param name="iIndex">index that will be added by 4</param>
		public static void PackInt32(byte[] buf, ref int iIndex, int iValue)
		{
			// Big-endian write that mirrors ReadInt32. The mask drops the sign bits of the
			// arithmetic shift, so -1 gives FF FF FF FF.
			buf[iIndex++] = (byte) ((iValue >> 24) & 0xff);
			buf[iIndex++] = (byte) ((iValue >> 16) & 0xff);
			buf[iIndex++] = (byte) ((iValue >> 8) & 0xff);
			buf[iIndex++] = (byte) ((iValue >> 0) & 0xff);
		}
        /// <summary>
        /// This method sets a 8-byte iteger value to byte[] by a specific index given and increase the index by 8
        /// </summary>
        /// <param name="buf">byte[] to set value to</param>
        /// <param name="iValue">value to set</param>
        /// <param name="iIndex">index that will be added by 8</param>
        public static void PackInt64(byte[] buf, ref int iIndex, long iValue)
        {
            buf[iIndex++] = (byte)((iValue >> 56) & 0xffL);
            buf[iIndex++] = (byte)((iValue >> 48) & 0xffL);
            buf[iIndex++] = (byte)((iValue >> 40) & 0xffL);
            buf[iIndex++] = (byte)((iValue >> 32) & 0xffL);
            buf[iIndex++] = (byte)((iValue >> 24) & 0xffL);
            buf[iIndex++] = (byte)((iValue >> 16) & 0xffL);
            buf[iIndex++] = (byte)((iValue >> 8) & 0xffL);
            buf[iIndex++] = (byte)((iValue >> 0) & 0xffL);
        }
        /// <summary>
		/// This method sets a 2-byte integer value to byte[] by a specific index given and increase the index by 2 
        /// This method can be used to set an unsupported least significnat byte first number
		/// </summary>
		/// <param name="buf">byte[] to set value to</param>
		/// <param name="iValue">value to set</param>
		/// <param name="iIndex">index that will be added by 2</param>
		public static void PackInt16Reverse(byte[] buf, ref int iIndex, int iValue)
		{
			// Low byte first, matching ReadInt16Reverse. For example, 0x1234 gives 0x34,0x12.
			short _value = (short) iValue;
			buf[iIndex++] = (byte) ((_value) & 0xff);
			buf[iIndex++] = (byte) ((_value >> 8) & 0xff);
		}
		/// <summary>
		/// This method sets a string value to byte[] by a specific index given and increase the index by the number of bytes written
		/// </summary>
		/// <param name="buf">byte[] to set value to</param>
		/// <param name="str">string to set</param>
		/// <param name="iIndex">index that will be added by the number of bytes written</param>
		public static int PackString(byte[] buf, ref int iIndex, string str, Encoding encoder)
		{
			// No length or terminator is written, so the caller must carry the returned count. The
			// buffer must hold the whole encoded string or GetBytes throws with iIndex unchanged.
			// A null str throws on str.Length.
			int bytecount = encoder.GetBytes(str, 0, str.Length, buf, iIndex);
			iIndex += bytecount;
			return bytecount;
		}
		/// <summary>
		/// This method sets an UTF8 string value to byte[] by a specific index given and increase the index by the number of bytes written
		/// </summary>
		/// <param name="buf">byte[] to set value to</param>
		/// <param name="str">string to set</param>
		/// <param name="iIndex">index that will be added by the number of bytes written</param>
		public static int PackStringUTF8(byte[] buf, ref int iIndex, string str)
		{
			// Size the buffer with GetByteCountUTF8 first. Unlike that method, a null str throws
			// here.
			int bytecount = System.Text.Encoding.UTF8.GetBytes(str, 0, str.Length, buf, iIndex);
			iIndex += (int) bytecount;
			return bytecount;
		}

		/// <summary>
		/// This method finds a byte within a given byte[] with the index given
		/// </summary>
		/// <param name="buf">byte[] to search</param>
		/// <param name="bt">byte to find</param>
		/// <param name="iStartIndex">the starting index for searching</param>
		/// <returns>
		/// index that the byte is found
		/// -1:    the byte not found
		/// </returns>
		public static int FindIndex(byte[] buf, byte bt, int iStartIndex)
		{
			// Returns an absolute index into buf. A start at or past the end returns -1, and a
			// negative start throws.
			int iMaxLen = buf.Length;
			for (int i= iStartIndex; i< iMaxLen; i++)
			{
				if (buf[i] == bt)
					return i;
			}
			return -1;
		}
        /// <summary>
        /// Returns the number of bytes require to hold the utf8 encoded string
        /// </summary>
        /// <param name="str">The string</param>
        public static int GetByteCountUTF8(string str)
        {
            // Null and empty both count as 0 bytes.
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            return System.Text.Encoding.UTF8.GetByteCount(str);
        }
	}
}
