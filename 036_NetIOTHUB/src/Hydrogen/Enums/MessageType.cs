/*
 * Kinds of device update carried in HydrogenDeviceUpdateEventArgs; only Full is numbered
 * explicitly, so inserting a member shifts the integers of every member after it.
 */
namespace Net.IOTHUB.Hydrogen.Enums
{
    public enum MessageType
    {
        Full = 0,
        FullPayloadApplied,
        Reboot,
        Refresh,
        NetworkChange,
        CloudSettings,
        ThirdPartyApplications,
        CameraAccessory,
        AutoUpdateMaster,
        IpTable,
        UCEngineSettings,
        MTRStatus,
        LogitechSync,
        UpdateLogitechFirmware,
        LogFileUpload,
        LogFile,
        MtrCurrentState
    }
}
