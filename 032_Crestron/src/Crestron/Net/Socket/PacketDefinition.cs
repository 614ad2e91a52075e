/*
 * Gathers shared definitions for packet handling: a parse callback signature, size constants, flag
 * and status enums, and a delegate that reports a packet's kind with its raw bytes.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// A parser reads buf from iIndex and moves iIndex forward through the ref parameter. Its
    /// ParseResult says whether a whole packet was read, more bytes are needed, or the bytes are
    /// malformed.
    /// </summary>
    [Serializable]
    public delegate ParseResult CntParseDelegate(byte[] buf, ref int iIndex, int iCipId, int iDataLen,
                                                 List<byte> slots, CntPacketType type);

    public static class HidSize
    {
        public const uint Data = 8;
        public const uint Packet = 14;
    }

    /// <summary>
    /// Each member is one bit, so members combine; for example, Begin | End is 3.
    /// </summary>
    [Flags]
    public enum SerialFlag : int
    {
        Begin = 1,
        End = 2,
        Append = 4
    }

    public enum SecureMode
    {
        None = 0,
        Basic = 1,
        Verify = 2,
        FIPS_140_1 = 3,
        FIPS_140_2 = 4,
        FIPS_140_3 = 5,
        FIPS_140_4 = 6
    }

    public enum HeartbeatEventType
    {
        Send,
        Receive,
        MissedResponse
    }

    public enum NetworkProtocol : ushort
    {
        Udp = 1,
        Tcp = 2
    };

    public enum ProgramReadyStatus
    {
        LoadingFirmware = 0,
        NotRunning = 1,
        Ready = 2
    };

    /// <summary>
    /// Members are single bits, with None as 0, so several requests share one int and are tested
    /// with bitwise AND.
    /// </summary>
    [Flags]
    public enum AutoDiscoveryQueryFlag:int
    {
        None = 0,
        RequireResponse = 1,
        MatchIpTableHostName = 2,
        ClearIpTable = 4,
        SetIpEntry = 8,
        StartLightNPoll = 16,
        StopLightNPoll = 32
    }

    [Flags]
    public enum AutoDiscoveryQueryResponseFlag:int
    {
        None = 0,
        FoundMatchedHostName = 1,
        ConfigurationRequested = 2,
        ConfigurationBlocked = 4,
        LightNPollStarted = 8,
        LightNPollStopped = 16,
        SetupButtonPressed = 32,
        ConfigurationSet = 64,
        IpTableCleared = 128
    }

    /// <summary>
    /// B1 to B8 stand for bits 0 to 7 of a byte, from 1 up to 128.
    /// </summary>
    public enum BitFlag : byte
    {
        None = 0, B1 = 1, B2 = 2, B3 = 4, B4 = 8, B5 = 16, B6 = 32, B7 = 64, B8 = 128
    }

    /// <summary>
    /// Numbering starts at 1, so a default value of 0 matches no named result.
    /// </summary>
    public enum ParseResult : int
    {
        Ok = 1,
        IncompletePacket = 2,
        BadPacket = 3
    }

    public enum PacketType : int
    {
        CIP,
        KM
    }

    public enum CnsMsgType : int
    {
        Digital,
        DigitalRepeat,
        Analog,
        AnalogSmall,
        Serial,
        Xml,
        Data
    };

    public delegate void PacketEventHandler(PacketType type, byte[] data);
}
