namespace Crestron.Net.Utils.Consts
{
    /// <summary>
    /// Field sizes of the CIP packets, in bytes.
    /// </summary>
    public static class Constants
    {
        public const int s_iLenOfTwoByte = 2;
        public const int MAC_ADDRESS_LENGTH = 6;
        // Fixed buffer of a short CIP packet.
        public const int s_cBufferSize = 32;
        // CIP header: type byte, Int16 length, Int16 handle.
        public const int s_iLenOfCommon = 5;
        // Pseudo header: Int16 type, source id, 0x03, Int32 body length.
        public const int s_iLenOfPseudoHeader = 8;
    }
}
