namespace Crestron.UtsSlaveMgr
{
    enum IpcMsgType
    {
        GenericDigital = 0x21,
        GenericAnalog = 0x22,
        GenericSerial = 0x43,
        Cmd = 0x3B,
        CreateSlaveServer = 0x42,
        SlaveUpdateRequest = 0x54,
        TxDStart = SlaveUpdateRequest,
        /// <summary>
        /// Decimal here: 68 is 0x44, and 87 to 89 are 0x57 to 0x59.
        /// </summary>
        RequestSlaveCalibrate = 68,
        Slotted_Digital = 87,
        Slotted_Analog = 88,
        Slotted_Serial = 89,
    }

    /// <summary>
    /// Signal type carried in the low byte of the IPC flags word.
    /// </summary>
    enum sigTypes : byte
    {
        Undefined = 0,
    }
}
