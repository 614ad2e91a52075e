/*
 * Static helpers that read and write integers and strings in byte arrays at a caller-held index,
 * moving the index past each field. Multi-byte integers are big-endian, except the Reverse
 * variants, which are 16-bit little-endian. No method checks bounds, so the caller must make sure
 * the buffer holds enough bytes or the array access throws.
 */
using System.Text;

using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    #region data handling

    public static class DH
    {
        #region read

        public static byte ReadByte(byte[] buf, ref int iIndex)
        {
            return buf[iIndex++];
        }

        public static ushort ReadUInt16(byte[] buf, ref int iIndex)
        {
            // C# evaluates operands left to right, so the first byte read is the high byte. For
            // example, 0x12 then 0x34 gives 0x1234, and the index moves by 2.
            return (ushort)(buf[iIndex++] << 8 | buf[iIndex++]);
        }

        public static short ReadInt16(byte[] buf, ref int iIndex)
        {
            // The cast to short makes 0xFF, 0xFE read as -2.
            return (short)(buf[iIndex++] << 8 | buf[iIndex++]);
        }

        public static int ReadInt32(byte[] buf, ref int iIndex)
        {
            // The result is an int, so a first byte of 0x80 or more gives a negative value.
            return buf[iIndex++] << 24 | buf[iIndex++] << 16 | buf[iIndex++] << 8 | buf[iIndex++];
        }

        public static long ReadInt64(byte[] buf, ref int iIndex)
        {
            // Each byte is widened to long before shifting. An int shift of 32 or more would wrap,
            // because only the low five bits of an int shift count are used.
            return
                (long)buf[iIndex++] << 56 | (long)buf[iIndex++] << 48 | (long)buf[iIndex++] << 40 | (long)buf[iIndex++] << 32 |
                (long)buf[iIndex++] << 24 | (long)buf[iIndex++] << 16 | (long)buf[iIndex++] << 8 | buf[iIndex++];
        }

        /// <summary>
        /// Reads two bytes in buffer but returns as 2-char-reverse case
        /// </summary>
        public static short ReadInt16Reverse(byte[] buf, ref int iIndex)
        {
            // Low byte first, so 0x34 then 0x12 gives 0x1234.
            return (short)(buf[iIndex++] | buf[iIndex++] << 8);
        }

        public static string ReadString(byte[] buf, ref int iIndex, int iLen)
        {
            ASCIIEncoding coding = new ASCIIEncoding();
            string str = coding.GetString(buf, iIndex, iLen);
            iIndex += iLen;
            return str;
        }
        #endregion


        #region write

        public static void PackByte(byte[] buf, ref int iIndex, byte value)
        {
            buf[iIndex++] = value;
        }

        public static void PackByte(byte[] buf, ref int iIndex, int value)
        {
            // Only the low 8 bits are kept, so 0x1FF packs as 0xFF.
            buf[iIndex++] = (byte)value;
        }

        public static void PackInt16(byte[] buf, ref int iIndex, int iValue)
        {
            // Values outside 16 bits are truncated. For example, 70000 becomes 0x1170 and is
            // written as 0x11 then 0x70.
            short value = (short)iValue;
            buf[iIndex++] = (byte)((value >> 8) & 0xFF);
            buf[iIndex++] = (byte)(value & 0xFF);
        }

        public static void PackInt32(byte[] buf, ref int iIndex, int iValue)
        {
            buf[iIndex++] = (byte)((iValue >> 24) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 16) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 8) & 0xFF);
            buf[iIndex++] = (byte)((iValue) & 0xFF);
        }

        public static void PackInt64(byte[] buf, ref int iIndex, long iValue)
        {
            buf[iIndex++] = (byte)((iValue >> 56) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 48) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 40) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 32) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 24) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 16) & 0xFF);
            buf[iIndex++] = (byte)((iValue >> 8) & 0xFF);
            buf[iIndex++] = (byte)((iValue) & 0xFF);
        }

        public static void PackInt16Reverse(byte[] buf, ref int iIndex, int iValue)
        {
            short value = (short)iValue;
            // Low byte first, mirroring ReadInt16Reverse.
            buf[iIndex++] = (byte)(value & 0xFF);
            buf[iIndex++] = (byte)((value >> 8) & 0xFF);
        }

        public static int PackString(byte[] buf, ref int iIndex, string str, Encoding encoder)
        {
            // Encodes straight into buf at iIndex. The byte count depends on the encoding, and the
            // same count is added to iIndex and returned.
            int bytes = encoder.GetBytes(str, 0, str.Length, buf, iIndex);
            iIndex += bytes;
            return bytes;
        }
        #endregion

        /// <summary>
        /// Find byte index in byte stream buf, given as bt.
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="bt"></param>
        /// <param name="iStartIndex"></param>
        /// <returns>
        /// return found byte index in buf if success; otherwise, return -1;
        /// </returns>
        public static int FindIndex(byte[] buf, byte bt, int iStartIndex)
        {
            // Scans up to buf.Length rather than any filled length. A start index at or past the
            // end returns -1.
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
    }

    #endregion
}
