namespace UcUSBManager.IPC
{
    /// <summary>
    /// What a request asks the store to do. Ack marks the store's acknowledgement of a Set.
    /// </summary>
    public enum RRAction
    {
        None,
        Get,
        Set,
        Status,
        Ack
    }

    /// <summary>
    /// The store section a request or response refers to.
    /// </summary>
    public enum RRObjectType
    {
        None,
        Generic,
        DeviceObject,
        EthernetObject,
        ChildDevicesObject,
        USBManagerChildDevicesObject,
        UCEngineObject,
        LogitechSyncObject,
        UcPresentationBoxObject,
        MtrCurrentStateObject,
        CameraDevices
    }

    public enum RRActionLevel
    {
        NONE,
        UPDATE
    }

    public enum RRSecureMode
    {
        None
    }

    /// <summary>
    /// Request/response message exchanged as JSON between the USB manager and the store
    /// (tcp 41900). The payload is JSON text carried in a string.
    /// </summary>
    public class RRMsg
    {
        public RRAction requestAction { get; set; }
        public RRObjectType requestResponseType { get; set; }
        public RRActionLevel requestResponseActionLevel { get; set; }
        public string requestTarget { get; set; }
        public string requestSubType { get; set; }
        public string transactionID { get; set; }
        public string requestPayLoad { get; set; }
        public RRSecureMode secureMode { get; set; }
        public string MsgVersion { get; set; }
    }
}
