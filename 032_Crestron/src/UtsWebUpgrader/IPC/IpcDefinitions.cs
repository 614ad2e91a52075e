namespace UtsWebUpgrader
{
    /// <summary>
    /// Message type of a pseudo-CIP IPC packet (first UInt16 of the 8-byte header). The values are
    /// the pseudo packet types the socket library packs (TcpCipPacketTypePseudo).
    /// </summary>
    enum IpcMsgType
    {
        GenericDigital = 0x21,
        GenericAnalog = 0x22,
        Cmd = 0x3B,
        GenericSerial = 0x43
    }

    /// <summary>
    /// Module a join is addressed to: the high byte of the packet's target word. This program
    /// sends with source id 0.
    /// </summary>
    enum ModuleType
    {
        Update = 0
    }

    /// <summary>
    /// Console command carried by an IpcMsgType.Cmd packet.
    /// </summary>
    enum CmpType : int
    {
        Trace = 21627,
        Shutdown = 17998
    }

    /// <summary>
    /// Join numbers of the firmware's update screen. The update joins share the 0x55 ('U') block.
    /// </summary>
    enum Digital
    {
        Update_Msg_Window_On = 0x5501,
        Update_Msg_Window_Off = 0x5502,
        Update_Msg_Update_Not_Needed = 0x5503
    }

    enum Analog
    {
        Update_Current_Num = 0x5501,
        Update_Total_Num = 0x5502
    }

    enum Serial
    {
        Update_Msg_Top = 0x5501,
        Update_Msg_Middle = 0x5502,
        Update_Msg_Bottom = 0x5503,
        Update_Msg_Alt1 = 0x5504,
        Update_Clear_Msg = 0x5505,
        Update_Start = 0x5506,
        Update_Start_Response = 0x5507,
        Update_Ver_Query = 0x5508,
        Update_Ver_Response_Msi = 0x5509
    }
}
