using Hydrogen.Model;
using System;

namespace Crestron.Utilities.Connection.ExtensionMethods
{
    /// <summary>
    /// ExtensionMethods for the DeviceStatus Type
    /// </summary>
    public static class DeviceStatusExtensions
    {
        /// <summary>
        /// Tests if the device is online with IoT hub
        /// </summary>
        /// <param name="deviceStatus">The deviceStatus on with to apply the test.</param>
        /// <returns>True if device is online with IoT Hub false otherwise</returns>
        public static bool IsOnlineWithIoTHub(this DeviceStatus deviceStatus) => deviceStatus.ReceivingData || deviceStatus.SendingData;

        /// <summary>
        /// Tests if device is offline with IoT hub. Devices may be connected to cloud but detected offline with IoT hub. Hence
        /// IsOfflineWithIoT telemetry should be used to validate lost telemetry events.
        /// </summary>
        /// <param name="deviceStatus">The deviceStatus on with to apply the test.</param>
        /// <returns>True if device is offline with IoT hub false otherwise.</returns>
        public static bool IsOfflineWithIoTHub(this DeviceStatus deviceStatus) => !IsOnlineWithIoTHub(deviceStatus);

        /// <summary>
        /// Tests if device is not communicating beyond the offline event visibility time window
        /// </summary>
        /// <param name="deviceStatus">The deviceStatus on with to apply the test.</param>
        /// <param name="deviceOfflineEventVisibilityTimeOutInMinutes">Time out value in minutes</param>
        /// <returns>True if device is not communicating beyond the offline event visibility time window false otherwise</returns>
        public static bool IsNotCommunicating(this DeviceStatus deviceStatus, int deviceOfflineEventVisibilityTimeOutInMinutes) => deviceStatus.LastDeviceReceivedTime <= DateTime.Now - TimeSpan.FromMinutes(deviceOfflineEventVisibilityTimeOutInMinutes);

        /// <summary>
        /// Converts a Hydrogen Model DeviceStatus to a ConnectionStatus Enum
        /// </summary>
        /// <param name="deviceStatus">The deviceStatus to convert.</param>
        /// <returns>ConnectionStatus representing the deviceStatus. If deviceStatus is null or no connection information is found, returns Offline</returns>
        public static ConnectionStatus ToConnectionStatus(this DeviceStatus deviceStatus)
        {
            // When the user-facing string matches an enum member, it decides the result. The
            // send/receive flags are used only when it doesn't.
            if (!string.IsNullOrEmpty(deviceStatus?.DeviceConnectedStatus))
            {
                // GetFields on an enum also returns the instance value__ field. That field has no
                // attribute, so the null-conditional below keeps it from matching.
                var fields = typeof(ConnectionStatus).GetFields();
                foreach (var fieldInfo in fields)
                {
                    ConnectionDataAttribute attribute = fieldInfo.GetAttributeFromField<ConnectionDataAttribute>();
                    // The comparison ignores case, and the first matching field wins. A string
                    // shared by two members maps to whichever field reflection returns first.
                    if (deviceStatus.DeviceConnectedStatus.Equals(attribute?.UserFacingValue, StringComparison.OrdinalIgnoreCase))
                    {
                        // The field name is the member name, so this parse succeeds.
                        Enum.TryParse(fieldInfo.Name, out ConnectionStatus status);
                        return status;
                    }
                }
            }

            // A null status, or a string that matched no member, falls back to whether data is
            // being sent or received.
            return (deviceStatus != null && IsOnlineWithIoTHub(deviceStatus)) ? ConnectionStatus.Online : ConnectionStatus.Offline;
        }
    }
}
