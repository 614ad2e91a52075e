/*
 * Declares command codes and packet type codes with their byte values, a size table for a data
 * header, a set of data type codes, and contracts for a client and a listener. The client is set
 * up with an address and a port, and the listener with a port alone.
 */
using System;

namespace Crestron.Net.Socket
{
    public enum CntCmdType
    {
        ClearAll = 0x00,
        Sleep = 0x02,
        Wake = 0x03,
        EndofUpdate = 0x16,
        SelectiveUpdateRequest = 0x17,
        SelectiveClearAll = 0x18,
        MultiDigitalJoinQuery = 0x19,
        MultiAnalogJoinQuery = 0x1A,
        MultiSerialJoinQuery = 0x1B,
        EndofJoinQuery = 0x1C,
        EndofJoinReply = 0x1D,
        UpdateRequestWithEOU = 0x1E,
        ClearAllWithEOU = 0x1F
    };

    /// <summary>
    /// The enum is backed by byte, so a value casts directly to or from one packet byte.
    /// </summary>
    public enum CntPacketType : byte
    {
        Digital = 0x00,
        Analog01 = 0x01,
        IndirectText = 0x02,
        Command = 0x03,
        FileTransfersMisc = 0x04,
        Calendar = 0x08,
        Serial12 = 0x12,
        Analog14 = 0x14,
        Serial15 = 0x15,
        Rcon = 0x1F,
        Encapsulate = 0x20,
        Tsid21h = 0x21,
        Tsid22h = 0x22,
        Tsid23h = 0x23,
        Tsid24h = 0x24,
        Tsid25h = 0x25,
        Tsid26h = 0x26,
        RepeatDigital = 0x27,
        SerialUnicodeExtended = 0x2A,
        ChangeId = 0xFD
    };

    public static class PseudoTcpCipDataHeaderSize
    {
        /// <summary>
        /// Header equals the sum of the three field sizes below: 2 + 2 + 4 = 8 bytes.
        /// </summary>
        public const int Header = 8;
        public const int Type = 2;
        public const int Flag = 2;
        public const int Length = 4;
    }

    public enum PseudoTcpCipDataType
    {
        /// <summary>
        /// After 0x1, the next five members take 0x2 to 0x6 implicitly, and VideoWindowTouchEvent
        /// then jumps to 0x39.
        /// </summary>
        ScreenCaptureRequest = 0x1,
        ScreenCaptureComplete,
        ScreenCaptureData,
        VideoWindowList,
        DisplayOutputVideoSource,
        VideoSourceTransitionStatus,
        VideoWindowTouchEvent = 0x39
    }

    public interface ICnsClient : IDisposable
    {
        void Initialize(string strIPAddr, int iPort);
    }

    /// <summary>
    /// Unlike ICnsClient, the listener takes only a port, because it waits for others to connect.
    /// </summary>
    public interface ICnsListener : IDisposable
    {
        void StartListen(int iPort);
    }
}
