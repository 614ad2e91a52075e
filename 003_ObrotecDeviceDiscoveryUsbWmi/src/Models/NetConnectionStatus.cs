namespace Obrotec.Device.Discovery.Usb.Wmi.Models
{
    /// <summary>
    /// ConnectionStatus class is localized. Can not trust links for names on UI
    /// We need to map it to a proper enum
    /// </summary>
    public enum NetConnectionStatus : ushort
    {
        /// <summary>
        /// The underlying type is ushort so that the boxed WMI uint16 in GetNetConnectionStatus can
        /// unbox straight to this enum.
        /// </summary>
        NetworkDisconnected = 0,
        NetworkConnecting = 1,
        NetworkConnected = 2,
        NetworkDisconnecting = 3,
        HardwareNotPresent = 4,
        HardwareDisabled = 5,
        HardwareMalfunction = 6,
        MediaDisconnected = 7,
        Authenticating = 8,
        AuthenticationSucceeded = 9,
        AuthenticationFailed = 10,
        InvalidAddress = 11,
        CredentialsRequired = 12,
        Other = 13,
        /// <summary>
        /// This is the ushort maximum, outside 0–13. It is returned when there is no instance to
        /// read.
        /// </summary>
        Unknown = 65535,
    }
}
