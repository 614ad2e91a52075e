using System;
using System.Collections.Generic;


namespace Crestron.Net.Socket
{
    #region CIP Definitions

    public static class CipDef
    {
        /// <summary>
        /// Equals the default DeviceId (-1) of CnTcpCipClientSocket.
        /// </summary>
        public const int BroadcastDeviceId = -1;

        /// <summary>
        /// Heartbeat default interval - 1000 ms
        /// </summary>
        public const int HeartbeatIntervalDef = 1000;
    }

    public enum UdpPort : int
    {
        /// <summary>
        /// UDP uses the same number as the TCP CIP port, 41794.
        /// </summary>
        Default = TcpPort.Cip
    }

    public static class UdpDef
    {
        public const int SendRetrial = 3;
    }

    #region Udp Cip

    internal struct UdpCipPacketHeader
    {
        public UdpCipPacketType PacketType;
        public Byte TransNumber;
        public ushort Flags;
        public ushort DataLen;
    }

    /// <summary>
    /// UDP size in byte
    /// </summary>
    public static class UdpCipSize
    {
        /// <summary>
        /// 1 type + 1 transaction + 2 flags + 2 length = 6 bytes, matching UdpCipPacketHeader.
        /// </summary>
        public const uint Header = sizeof(byte) * 1 + sizeof(byte) * 1 + sizeof(ushort) * 2;

        public const uint HostName = 256;
        
        // AutoDiscoveryQuery.cs
        public const uint Flag = sizeof(ushort);
        public const uint IpId = sizeof(ushort);
        public const uint Version = 128;
        /// <summary>
        /// 6 + 2 + 2 + 256 = 266 bytes. The Data form drops the 6-byte header: 260.
        /// </summary>
        public const uint AutoDiscoveryQuery = UdpCipSize.Header + UdpCipSize.Flag + UdpCipSize.IpId + UdpCipSize.HostName;
        public const uint AutoDiscoveryQueryData = UdpCipSize.Flag + UdpCipSize.IpId + UdpCipSize.HostName;

        // AutoDiscoveryQueryResponse.cs
        public const uint AutoDiscoveryQueryResponse = UdpCipSize.Header + UdpCipSize.Flag + UdpCipSize.IpId + UdpCipSize.Version + UdpCipSize.HostName;
        public const uint AutoDiscoveryQueryResponseData = UdpCipSize.Flag + UdpCipSize.IpId + UdpCipSize.Version + UdpCipSize.HostName;

        // HostNameQuery.cs
        public const uint IpAddress = 4;
        public const uint HostNameQuery = UdpCipSize.Header + UdpCipSize.HostName;
        public const uint HostNameQueryData = UdpCipSize.HostName;
        /// <summary>
        /// 6 + 4 + 256 = 266 bytes. The query itself is 6 + 256 = 262.
        /// </summary>
        public const uint HostNameQueryResponse = UdpCipSize.Header + UdpCipSize.IpAddress + UdpCipSize.HostName;
        public const uint HostNameQueryResponseData = UdpCipSize.IpAddress + UdpCipSize.HostName;

        // MasterOperation.cs
        public const uint MasterOperation = UdpCipSize.Header + sizeof(ushort) + UdpCipSize.IpAddress;
        public const uint MasterOperationData = sizeof(ushort) + UdpCipSize.IpAddress;
    }

    /// <summary>
    /// Flags combine by OR, e.g. RequireResponse | SetIpEntry = 0x09.
    /// </summary>
    [Flags]
    public enum AutoDiscoveryQueryFlag : int
    {
        None = 0x0,
        RequireResponse = 0x01,
        MatchIpTableHostName = 0x02,
        ClearIpTable = 0x04,
        SetIpEntry = 0x08,
        StartLightNPoll = 0x10,
        StopLightNPoll = 0x20
    }
    [Flags]
    public enum AutoDiscoveryQueryResponseFlag : int
    {
        None = 0x0,
        FoundMatchedHostName = 0x01,
        ConfigurationRequested = 0x02,
        ConfigurationBlocked = 0x04,
        LightNPollStarted = 0x08,
        LightNPollStopped = 0x010,
        SetupButtonPressed = 0x20,
        ConfigurationSet = 0x40,
        IpTableCleared = 0x80
    }

    public enum UdpCipPacketType : byte
    {
        Dummy = 0,
        AddMaster = 0x03,
        AddMasterAccepted = 0x04,
        AddMasterRejected = 0x05,
        AutoDiscoveryQuery = 0x14,
        AutoDiscoveryQueryResponse = 0x15,
        HostNameQuery = 0x16,
        HostNameQueryResponse = 0x17,
        HostNameSet = 0x18,
        HostNameSetAcknowledge = 0x19,
        Hid = 0x50,
        DirectTouch = 0x51,
        Heartbeat = 0x52,

        // Names the parser keys on: the hello and multi-purpose packets carry a master operation
        // (IP address and IP ID) like AddMaster; HidData is the packet the Hid packers send.
        ClientHello = 0x01,
        ServerHello = 0x02,
        MultiPurpose = AddMaster,
        HidData = Hid
    }

    [Serializable]
    internal delegate void UdpCipParseDelegate
        (Byte[] data, ref int iIndex, UdpCipPacketHeader header, object custObj);

    #endregion

    #region Peer

    /// <summary>
    /// TCP/IP size in byte
    /// </summary>
    public static class TcpCipSize
    {
        public const int Type = sizeof(byte);
        public const int PacketLen = sizeof(ushort);

        public const int ProgramReady = sizeof(byte);
        /// <summary>
        /// 1 type + 2 length + 2 handle = 5 bytes. PacketLen counts everything after the first 3
        /// bytes, the handle included.
        /// </summary>
        public const int Header = TcpCipSize.Type + TcpCipSize.PacketLen + sizeof(ushort);

        /// <summary>
        /// 2-byte handle + 1 mode = 3 bytes. With the flag byte it is 4.
        /// </summary>
        public const int ConnectResponseNoFlag = sizeof(ushort) + sizeof(byte);
        public const int ConnectResponseWithFlag = TcpCipSize.ConnectResponseNoFlag + sizeof(byte);
        public const int DisconnectRequestNoReason = sizeof(ushort);
        /// <summary>
        /// 2-byte handle + 1 reason = 3 bytes. ParseCipDisconnect compares PacketLen to this before
        /// reading a reason.
        /// </summary>
        public const int DisconnectRequestWidthReason = TcpCipSize.DisconnectRequestNoReason + sizeof(byte);

        public const int SmallAnalog = sizeof(ushort) + sizeof(short);
        public const int UpdateRequest = sizeof(byte) + sizeof(byte);
        public const int ClearAll = sizeof(byte) + sizeof(byte);

        public const int MaxSerialStringLen = 239;
        public const int MaxSerialPacketLen = 256;
    }


    /// <summary>
    /// The client socket accepts only Ok and OkWithMasterListEntryAdded. Any other value resends
    /// the connect request.
    /// </summary>
    public enum TcpCipConnectionResponseMode : int
    {
        Ok = 0,
        OkWithMasterListEntryAdded = 1,
        FailedWithMasterListEntryRejected = 2,
        Timeout = 3,

        OutOfLicense = 4,
        OkReadonly = 5,

        UserDefinedTypeNotLicensed = 6,
        AckWithHandler = 7,
        Reserved = 8,
        LicenseActivationkeyDetected = 9,
        NoLicenseKeyDetected = 10,
        ExclusiveConnectionRefused = 11
    }

    /// <summary>
    /// TCP/IP Cip reason for diconnection
    /// </summary>
    public enum TcpCipDisconnectReason : byte
    {
        /// <summary>
        /// Only SymbolReloaded, ControlSystemReboot and ControlSystemNewIP start the reboot
        /// back-off.
        /// </summary>
        NormalTermination = 0x00,
        SymbolReloaded = 0x01,
        ControlSystemReboot = 0x02,
        ActivationExpired = 0x03,
        ControlSystemNewIP = 0x04
    }

    /// <summary>
    /// TCP/IP Cip packet type
    /// 
    /// packet is the standard 3-byte encapsulation where the first byte is the Cip 
    /// packet type and the next 2 bytes specify the length of the data in bytes is contained 
    /// in the \Datal1 byte string Unique packet types, shown in bold font below ,are defined
    /// on a per sub-protocol basis ( SenLogix AIP, ODVA EIP, Crestron CIP, KM7 Virtual Control, etc) 
    /// 
    /// This is Cip packet type
    /// 
    /// </summary>
    public enum TcpCipPacketType : byte
    {
        /// <summary>
        /// Ignored packets - Reserved
        /// </summary>
        Dummy = 0x00,

        ///<summary>
        /// packet is a connection request consisting of a 1 byte mode. In the mode specifies Cip client. 
        /// The mode indicates the data byte stream format to follow Cip Data packets (see below) . When 
        /// receiving multi-byte data types, they are expected in MSB-first (big endian) format.
        /// </summary>
        Connect = 0x01,

        ///<summary>
        /// packet is a response from the Cip server device Consisting of 1 status byte and 1, but
        /// optional, handle byte. The status byte can indicate a successful connect or a failure
        /// reason of Timeout, Out of Resources, or Unknown Error. The handle contains a unique
        /// token that identifies the appropriate client for this connection. Any future data
        /// packets for this connection also include the handle value which can be used to send
        /// data directly to the connection. Cip client must drop all packets that do not have the
        /// correct handle. The handle must also be reported in the disconnect request (see
        /// below).
        /// </summary>
        ConnectResponse = 0x02,

        ///<summary>
        /// packet is a disconnection request consisting of a 1-byte handle value, plus optional 1-byte reason
        /// </summary>
        Disconnect = 0x03,

        /// <summary>
        /// packet is a response to indicate the receiver intends to disconnect the connection Consisting of a 1-byte or
        /// optional 2 byte handle value. No response is required. TCP/IP ACK/FIN/RST packets can also be used to
        /// terminate a connection.
        /// </summary>
        DisconnectResponse = 0x04,

        /// <summary>
        /// packet is a Cip data packet, consisting of a 2- byte (big endian) handle value followed by
        /// the payload data (byte[]).
        /// </summary>
        Data = 0x05,

        /// <summary>
        /// packet to give server a persistence period, consisting of a 2-byte (big endian) seconds
        /// value.
        /// </summary>
        ServerPersistence = 0x06,

        /// <summary>
        /// packet is sent independently of any data or requests to check the status of a data buffer,
        /// consisting of a 2- byte client ID and one or more 1-byte status flags.
        /// </summary>
        DataStatus = 0x07,

        /// <summary>
        /// packet is sent frequently, independently of any data or requests and specifies the remaining free buffer size, consisting of a 2-byte client ID and two bytes describing the amount of free upstream (into server) and downstream (into client) buffer space that is available. This packet helps the client and server to regulate each other associately.
        /// </summary>
        BufferThreshold = 0x08,

        /// <summary>
        /// packet is sent independently of any data or requests, consisting of a 2-byte client ID and 1 byte with bit 2 set to request current receive buffer size,
        /// </summary>
        BufferSizeRequest = 0x09,

        DataWithCresnetId = 0x10,
        ConnectDhcp = 0x0A,

        /// <summary>
        /// packets used for heartbeating and need no handle
        /// </summary>
        HeartbeatRequest = 0x0D,
        HeartbeatResponse = 0x0E, 

        ProgramReady = 0x0F,

        CSI = 31,

        FITCRedirect = 32,

        /// <summary>
        /// More joins asked for than the licence allows.
        /// </summary>
        SocketNotLicensed = 33,

        FITC = SocketNotLicensed
    }

    /// <summary>
    /// TCP/IP Cip mode
    /// </summary>
    public enum TcpCipPacketMode : int
    {
        /// <summary>
        /// expects a static port number (41796 for CipPeer, 41794 for KmVirtualControl) and disables long sync procedures required for KM Virtual Touch Panels
        /// </summary>
        Static = 0x00,

        /// <summary>
        /// expects the connection to go to the next dynamic port available 
        /// </summary>
        Dynamic = 0x01,

        /// <summary>
        /// expects a "master" listener connection 
        /// </summary>
        Peer = 0x10,

        /// <summary>
        /// Activation
        /// </summary>
        Activation = 0x20
    }

    /// <summary>
    /// TCP/IP Cip mode flag
    /// </summary>
    [Flags]
    public enum TcpCipPacketModeFlag : int
    {
        /// <summary>
        /// requests the server device to use heartbeat to drop stalled links
        /// </summary>
        HbDrptResponse = 0x01,

        /// <summary>
        /// supports Crestron-specific ProgramReady packet (see further below)
        /// </summary>
        HwReadyCapable = 0x02,

        /// <summary>
        /// Tied to TcpCipPacketMode.Peer (0x10), so changing Peer changes this flag.
        /// </summary>
        PeerToPeer = TcpCipPacketMode.Peer,

        /// <summary>
        /// ConnectCip sends this value as the connect mode.
        /// </summary>
        HbDrptRequest = 0x40
    }

    /// <summary>
    /// The packet byte is just a normal Cip packet type, but with a Crestron-specific toggle:
    /// </summary>
    public enum TcpCipPacketTypePseudo : byte
    {
        Generic_Digital = 0x21,
        Generic_Analog = 0x22,
        Cmd = 0x3B,
        CreateSlaveServer = 0x42,
        Generic_Serial = 0x43,
        // Slotted joins: a slot count and slot bytes come before the join (the IPC peer reads 87 to 89).
        Slotted_Digital = 0x57,
        Slotted_Analog = 0x58,
        Slotted_Serial = 0x59
    }


    /// <summary>
    /// Holds only type and length. ParsePacket reads the handle separately, after the header.
    /// </summary>
    public struct TcpCipHeader
    {
        public TcpCipPacketType Type;
        /// <summary>
        /// Packet length (host byte order)
        /// </summary>
        public ushort PacketLen;
    }


    /// <summary>
    /// CnTcpCipHeader struct: ProgramReady handle values
    /// </summary>
    public enum ProgramReadyStatus : int
    {
        LoadingFirmware = 0x00,
        NotRunning = 0x01,
        Ready = 0x02
    }

    /// <summary>
    /// Result of parsing a packet
    /// </summary>
    public enum ParseResult : int
    {
        /// <summary>
        /// Ok is 1, not 0, so default(ParseResult) matches no member.
        /// </summary>
        Ok = 1,
        IncompletePacket = 2,
        BadPacket = 3,
        InsufficientLength = IncompletePacket
    }

    /// <summary>
    /// Events fired on a Cip connection
    /// </summary>
    public enum TcpCipEventType : int
    {
        /// <summary>
        /// From ClearAll onward the names follow CntCmdType, but the numbers differ (ClearAll is 3
        /// here and 0 there). A cast between the two enums does not keep the name.
        /// </summary>
        Connect = 0,
        Disconnect = 1,
        Data = 2,
        ClearAll = 3,
        Sleep = 4,
        Wake = 5,
        EndofUpdate = 6,
        SelectiveUpdateRequest = 7,
        SelectiveClearAll = 8,
        MultiDigitalJoinQuery = 9,
        MultiAnalogJoinQuery = 10,
        MultiSerialJoinQuery = 11,
        EndofJoinQuery = 12,
        EndofJoinReply = 13,
        UpdateRequestWithEOU = 14,
        ClearAllWithEOU = 15,
        DnsHostNameResolutionFailed = 16,

        // A client's connect request registers it with the server.
        Registration = Connect,
        Join = Data,
        EndofJoinQueryReply = EndofJoinReply,
        ProgramReady = 17,
        Heartbeat = 18,
        RequestSerialNumber = 19,
        RequestCalibration = 20,
        FITCRedirect = 21,
        FITCNotLic = 22
    }

    #endregion

    /// <summary>
    /// Size of Human Interface Device (usb keyboard and mouse) packet
    /// </summary>
    public static class HidSize
    {
        /// <summary>
        /// The packet is the 6-byte UDP header + 5 data bytes = 11.
        /// </summary>
        public const uint Data = 0x05;
        public const uint Packet = UdpCipSize.Header + HidSize.Data;
    }

    #endregion

    #region Pseudo Tcp/Cip packet
    /// <summary>
    /// CnTcpCipType class - add CRESTRON-DEFINED pseudo packet definition
    /// </summary>
    public enum TcpPort : int
    {
        Cip = 41794,
        Console = 41795,
        MK = 42872,
        IPC_StreamingVideo = 49300,
        IPC_SlaveMgr = 49302,
        TSV = 49350,
        AVBoard = 49351,
        DmTx = 49352,
        IPC_Update = 49353,

        FusionRV = 49400,
    }

    public static class PseudoTcpCipDataHeaderSize
    {
        /// <summary>
        /// 4 + 2 + 2 = 8 bytes.
        /// </summary>
        public const int Header = sizeof(uint) + sizeof(ushort) + sizeof(ushort); 
        public const int Type = sizeof(ushort);
        public const int Flag = sizeof(ushort);
        public const int Length = sizeof(uint);
    }

    public enum PseudoTcpCipDataType : int
    {
        ScreenCaptureRequest = 1,
        ScreenCaptureComplete = 2,
        ScreenCaptureData = 3,
        VideoWindowList = 4,
        DisplayOutputVideoSource = 5,
        VideoSourceTransitionStatus = 6,

        VideoWindowTouchEvent = 57
    }
    #endregion

    #region Crestron Protocol packet

    #region CNT

    public enum CntCmdType : int
    {
        ClearAll = 0,
        Sleep = 2,
        Wake = 3,
        EndofUpdate = 22,
        SelectiveUpdateRequest = 23,
        SelectiveClearAll = 24,
        MultiDigitalJoinQuery = 25,
        MultiAnalogJoinQuery = 26,
        MultiSerialJoinQuery = 27,
        EndofJoinQuery = 28,
        EndofJoinReply = 29,
        UpdateRequestWithEOU = 30,
        ClearAllWithEOU = 31,
        // Reserved join queries a slave sends to its server after a clear-all.
        ANALOG_TO_SERVER = 32,
        SERIAL_TO_SERVER = 33,
        DIGITAL_TO_SERVER = 34,
        ARRAY_START_TO_SERVER = 35,
        // A slave passing on the end of the reserved join replies sends the same end marker.
        END_OF_RESERVED_JOIN_QUERY_REPLY = EndofJoinReply
    }

    public enum CntPacketType : byte
    {
        Digital = 0x00,
        Analog01 = 0x01,                //Analog (1-wire)   
        IndirectText = 0x02,
        Command = 0x03,
        FileTransfersMisc = 0x04,
        Calendar = 0x08,
        Serial12 = 0x12,
        Analog14 = 0x14,
        Serial15 = 0x15,

        /// <summary>
        /// From here on the values are decimal. RepeatDigital = 39 = 0x27 is the type
        /// SendDigitalRepeat packs.
        /// </summary>
        Rcon = 31,
        Encapsulate = 32,
        Tsid21h = 33,
        Tsid22h = 34,
        Tsid23h = 35,
        Tsid24h = 36,
        Tsid25h = 37,
        Tsid26h = 38,
        RepeatDigital = 39,

        // Reserved piece of data transfer serial packet
        SerialUnicodeExtended = 42,

        // Decimal-numbered names the parser and packers use for the same packet types.
        Serial02 = IndirectText,
        Cmd = Command,
        Analog20 = Analog14,
        Serial21 = Serial15,
        Digital39 = RepeatDigital,
        CP_GENERIC_Analog = Analog14,
        CP_GENERIC_Serial = Serial15,

        ChangeId = 253
    }

    [Serializable]
    public delegate ParseResult CntParseDelegate(
        Byte[] buf, ref int iIndex, int iCipId, int iDataLen,
        List<Byte> slots, CntPacketType type);

    /// <summary>
    /// Serial packet segment flags
    /// </summary>
    [Flags]
    public enum SerialFlag : int
    {
        Begin = 1,
        End = 2,
        Append = 4
    }

    #endregion

    /// <summary>
    /// Protocol of a raw packet
    /// </summary>
    public enum PacketType : int
    {
        CIP = 0,
        KM = 1
    }

    [Serializable]
    public delegate void PacketEventHandler(PacketType type, Byte[] data);

    #endregion

    #region UI definitions
    
    /// <summary>
    /// Data types defined in CPU3 Server
    /// </summary>
    public enum CnsMsgType
    {
        Digital,
        DigitalRepeat,
        Analog,
        AnalogSmall,
        Serial,
        Xml,
        Data,
        // Repeat digital packets (CntPacketType.Digital39) are parsed under this name.
        DigitalExt = DigitalRepeat,
        StringData = Serial,
        Pulse
    }

    #endregion

    #region Cn-Socket helper definitions

    public enum SocketSrvType : int
    {
        /// <summary>
        /// TCP/IP client
        /// </summary>
        TcpClient = 0,

        /// <summary>
        /// TCP/IP Server
        /// </summary>
        TcpServer = 1,

        /// <summary>
        /// UDP client
        /// </summary>
        UdpClient = 2,

        /// <summary>
        /// UDP server
        /// </summary>
        UdpServer = 3
    }

    public enum SocketStatus : int
    {
        Connecting = 1,
        Connected = 2,
        Disconnected = 3,
        Closed = 4
    }

    public enum SecureMode
    {
        None = 0,
        Basic = 1,
        Verify = 2,
        FIPS_140_1 = 3,
        FIPS_140_2 = 4,
        FIPS_140_3 = 5,
        FIPS_140_4 = 6,
        /// <summary>
        /// TLS towards a server whose certificate is taken as it comes.
        /// </summary>
        SECURE_MODE_AUTO = 7
    }

    public enum SocketEventType : int
    {
        DnsHostNameResolutionFailed = 0,
        Connected = 1,
        Disconnected = 2,
        Closed = 3,
        Data = 4,
        ConnectionFailed = 5,
        Connect_Failed_SecureModeMisMatch = 6,
        DataReceived = Data
    }

    /// <summary>
    /// Retrial timer intervals in milli-seconds
    /// </summary>
    public enum RetrialTimerInterval : int
    {
        /// <summary>
        /// Default (2000) is both the floor of the reboot back-off and the interval restored on
        /// connect. AfterCipServerReboot (20000) is where that back-off starts.
        /// </summary>
        Default = 2000,
        AfterCipServerReboot = 20000,
        CipConnectFailed = 10000,
        WaitForCipConnectResponse = 15000 + 1,
        WaitForUpdateRequestResp = 11000,
        ServerReboot = 20000,
        WaitForProgramReady = 15000
    }

    public enum RetrialCount : int
    {
        Stage1 = 10,
        Stage2 = 20,
        /// <summary>
        /// Passed by ParseCipDisconnect together with AfterCipServerReboot.
        /// </summary>
        AfterCipServerRebootStage1 = 1
    }
    #endregion

    /// <summary>
    /// Each member is one bit, B1 lowest through B8 highest, so they combine by OR.
    /// </summary>
    public enum BitFlag : byte
    {
        None = 0x00,
        B1 = 0x01,
        B2 = 0x02,
        B3 = 0x04,
        B4 = 0x08,
        B5 = 0x10,
        B6 = 0x20,
        B7 = 0x40,
        B8 = 0x80
    }

    public enum HeartbeatEventType : int
    {
        Send, Receive, MissedResponse
    }

    public enum NetworkProtocol : ushort
    {
        Udp = 1,
        Tcp = 2
    }
}
