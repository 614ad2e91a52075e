namespace Crestron.Utilities.Connection.ExtensionMethods
{
    /// <summary>
    /// Extension methods for the Device type
    /// </summary>
    public static class DeviceExtensions
    {
        /// <summary>
        /// Checks if a device is an ancillary device.  An Ancillary device is any device with a non-null ParentInfo.ParentCid.  Any Ancillary
        /// device should have a deviceStatus.Cid associated with a mpaasDevice with a properly configured ParentInfo.ParentCid.
        /// </summary>
        /// <param name="device">this device to see if it is an ancillary device.  If device is null, this will throw.</param>
        /// <returns>true if the device is an Ancillary device, false otherwise.</returns>
        public static bool IsAncillaryDevice(this Device.Models.Device device)
        {
            // Only a null ParentCid makes a device non-ancillary; an empty string still counts as
            // a parent. IsDeviceAnEnterpriseGateway treats empty as no parent, so a device with an
            // empty ParentCid can satisfy both checks.
            return device.ParentInfo?.ParentCid != null;
        }

        /// <summary>
        /// Checks if the device is claimed, which means it is a PC2 device which has an accountId associated with it.
        /// </summary>
        /// <param name="device">the device to check.  If device is null, this will throw.</param>
        /// <returns>True if the device is claimed, otherwise false.</returns>
        public static bool IsClaimed(this Device.Models.Device device)
        {
            // AccountId is compared through its text, so any value whose ToString is non-empty
            // counts as claimed.
            return !string.IsNullOrEmpty(device.AccountId?.ToString());
        }

        /// <summary>
        /// Checks if the device has a gateway and that gateway is online.
        /// </summary>
        /// <param name="device">The device to check.  If device is null, this will throw.</param>
        /// <param name="cacheService">The cacheService to use to find the gateway (if present)</param>
        /// <returns>True if the device has a gateway and the gateway is online, false otherwise.</returns>
        public static bool IsParentGatewayOnline(this Device.Models.Device device, ICacheService cacheService)
        {
            if (device.ParentInfo?.ParentCid == null)
                return false;

            // The cache key is the parent cid followed by "_Status"; for example, parent "abc" is
            // read from "abc_Status". If the cache yields null, ToConnectionStatus reports
            // Offline.
            var parentDeviceStatus = cacheService.GetValue<Hydrogen.Model.DeviceStatus>($"{device.ParentInfo.ParentCid}_Status");
            return parentDeviceStatus.ToConnectionStatus() == ConnectionStatus.Online;
        }

        /// <summary>
        /// Checks if the device is an Enterprise Gateway.  Enterprise Gateways are defined as devices which:
        ///     a) have no ParentCid set
        ///     b) support device monitoring or the ancillary device feature in their DeviceCapabilities.
        /// </summary>
        /// <param name="device">The device to check.  If device or its DeviceCapabilities is null, returns false.</param>
        /// <returns>True if the device is an Enterprise Gateway.</returns>
        public static bool IsDeviceAnEnterpriseGateway(this Device.Models.Device device)
        {
            if (device?.DeviceCapabilities == null)
                return false;

            if (!string.IsNullOrEmpty(device.ParentInfo?.ParentCid))
                return false;

            // A capability flag that is missing counts as unsupported.
            if (device.DeviceCapabilities.IsDeviceMonitoringSupported.GetValueOrDefault(false) ||
                device.DeviceCapabilities.IsAncillaryDeviceFeatureSupported.GetValueOrDefault(false))
                return true;

            return false;
        }
    }
}
