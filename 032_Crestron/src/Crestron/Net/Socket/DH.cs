/*
 * Static helpers that read values from a byte buffer and write values into it at a ref index,
 * advancing the index by the bytes used. Multi-byte integers are big-endian except in the Reverse
 * variants, which are little-endian. No bounds are checked, so callers must make sure enough bytes
 * remain.
 */
namespace Crestron.Net.Socket
{
	using System;
	using System.Text;

	public static class DH
	{
		public static byte ReadByte(byte[] buf, ref int iIndex)
		{
			return buf[iIndex++];
		}

		public static ushort ReadUInt16(byte[] buf, ref int iIndex)
		{
			// C# evaluates operands left to right, so the first byte becomes the high byte. For
			// example, 0x12 followed by 0x34 gives 0x1234.
			return (ushort)((buf[iIndex++] << 8) | buf[iIndex++]);
		}

		public static short ReadInt16(byte[] buf, ref int iIndex)
		{
			// The cast keeps the two's-complement sign, so 0xFF followed by 0xFE reads as -2.
			return (short)((buf[iIndex++] << 8) | buf[iIndex++]);
		}

		public static Int32 ReadInt32(byte[] buf, ref int iIndex)
		{
			return ((buf[iIndex++] << 24) | (buf[iIndex++] << 16) | (buf[iIndex++] << 8) | buf[iIndex++]);
		}

		public static Int64 ReadInt64(byte[] buf, ref int iIndex)
		{
			// The first four bytes form the upper half. Their sign extension is shifted out by <<
			// 32.
			long tlLow = 0;
			long tlHigh = 0;
			tlLow = (buf[iIndex++] << 24 | buf[iIndex++] << 16 | buf[iIndex++] << 8 | buf[iIndex++]);
			// The cast to uint keeps the lower half from sign-extending. Without it, a word
			// starting with 0x80 would set all 32 upper bits in the OR.
			tlHigh = (uint)(buf[iIndex++] << 24 | buf[iIndex++] << 16 | buf[iIndex++] << 8 | buf[iIndex++]);

			return ((tlLow << 32) | tlHigh);
		}

		public static short ReadInt16Reverse(byte[] buf, ref int iIndex)
		{
			// Little-endian: 0x34 followed by 0x12 gives 0x1234.
			return (short)(buf[iIndex++] | (buf[iIndex++] << 8));
		}

		/// <summary>
		/// iLen counts bytes, not characters. The index advances by exactly iLen.
		/// </summary>
		public static string ReadString(byte[] buf, ref int iIndex, int iLen)
		{
			ASCIIEncoding ascEncoder = new ASCIIEncoding();
			string strRet = ascEncoder.GetString(buf, iIndex, iLen);
			iIndex += iLen;
			return strRet;
		}

		public static string ReadStringUTF8(byte[] buf, ref int iIndex, int iLen)
		{
			Encoding unicode = Encoding.UTF8;
			string strRet = unicode.GetString(buf, iIndex, iLen);
			iIndex += iLen;
			return strRet;
		}

		public static void PackByte(byte[] buf, ref int iIndex, byte value)
		{
			buf[iIndex++] = value;
		}

		public static void PackByte(byte[] buf, ref int iIndex, int value)
		{
			buf[iIndex++] = (byte)value;
		}

		/// <summary>
		/// Only the low 16 bits are written. For example, 0x12345 is truncated to 0x2345 and packs
		/// as 0x23, 0x45.
		/// </summary>
		public static void PackInt16(byte[] buf, ref int iIndex, int iValue)
		{
			short sValue = (short)iValue;
			buf[iIndex++] = (byte)((sValue >> 8) & 0xFF);
			buf[iIndex++] = (byte)(sValue & 0xFF);
		}

		public static void PackInt32(byte[] buf, ref int iIndex, Int32 iValue)
		{
			buf[iIndex++] = (byte)((iValue >> 24) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 16) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 8) & 0xFF);
			buf[iIndex++] = (byte)(iValue & 0xFF);
		}

		public static void PackInt64(byte[] buf, ref int iIndex, Int64 iValue)
		{
			buf[iIndex++] = (byte)((iValue >> 56) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 48) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 40) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 32) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 24) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 16) & 0xFF);
			buf[iIndex++] = (byte)((iValue >> 8) & 0xFF);
			buf[iIndex++] = (byte)(iValue & 0xFF);
		}

		public static void PackInt16Reverse(byte[] buf, ref int iIndex, int iValue)
		{
			short sValue = (short)iValue;
			buf[iIndex++] = (byte)(sValue & 0xFF);
			buf[iIndex++] = (byte)((sValue >> 8) & 0xFF);
		}

		/// <summary>
		/// Returns the number of bytes the encoder wrote and advances iIndex by that count. The
		/// buffer must have room for the encoded bytes from iIndex on.
		/// </summary>
		public static int PackString(byte[] buf, ref int iIndex, string str, Encoding encoder)
		{
			int iAdded = encoder.GetBytes(str, 0, str.Length, buf, iIndex);
			iIndex += iAdded;
			return iAdded;
		}

		public static int PackStringUTF8(byte[] buf, ref int iIndex, string str)
		{
			Encoding unicode = Encoding.UTF8;
			int iAdded = unicode.GetBytes(str, 0, str.Length, buf, iIndex);
			iIndex += iAdded;
			return iAdded;
		}

		/// <summary>
		/// Searches from iStartIndex to the end of the whole array, not to a received-byte count.
		/// Returns -1 if the byte is not found or the start is past the end.
		/// </summary>
		public static int FindIndex(byte[] buf, byte bt, int iStartIndex)
		{
			int iLen = buf.Length;
			for (int i = iStartIndex; i < iLen; i++)
			{
				if (buf[i] == bt)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Null or empty strings count as 0 bytes instead of being passed to the encoder.
		/// </summary>
		public static int GetByteCountUTF8(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return 0;
			}

			return Encoding.UTF8.GetByteCount(str);
		}
	}
}
