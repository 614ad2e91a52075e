/*
 * Groups NetConnectionStatus values into two questions for discovery code: is the adapter hardware
 * present, and does its link count as up.
 */
using Obrotec.Device.Discovery.Usb.Wmi.Models;

namespace Obrotec.Device.Discovery.Usb.Wmi.Extensions
{
    public static class NetConnectionStatusExtension
    {
        /// <summary>
        /// Any status not listed counts as connected, including NetworkDisconnected,
        /// MediaDisconnected and Other.
        /// </summary>
        public static bool IsHardwareConnected(this NetConnectionStatus status) =>
            status switch
            {
                NetConnectionStatus.HardwareNotPresent => false,
                NetConnectionStatus.HardwareDisabled => false,
                NetConnectionStatus.HardwareMalfunction => false,
                NetConnectionStatus.Unknown => false,
                _ => true
            };

        /// <summary>
        /// AuthenticationFailed and CredentialsRequired also count as up. Every other value,
        /// including Other and Unknown, counts as down.
        /// </summary>
        public static bool IsLinkUp(this NetConnectionStatus status) =>
            status switch
            {
                NetConnectionStatus.NetworkConnecting => true,
                NetConnectionStatus.NetworkConnected => true,
                NetConnectionStatus.Authenticating => true,
                NetConnectionStatus.AuthenticationSucceeded => true,
                NetConnectionStatus.AuthenticationFailed => true,
                NetConnectionStatus.CredentialsRequired => true,
                _ => false
            };
    }
}
