using System;

namespace Obrotec.Device.Discovery.Usb.Wmi.Models
{
    /// <summary>
    /// These are bit flags. ObrotecDevicesOnly | TriggerEventsOnStartup is 3. None (0) means every
    /// vendor and no startup events.
    /// </summary>
    [Flags]
    public enum UsbDiscoveryOptions
    {
        /// <summary>
        /// No discovery options, a.k.a. none.
        /// </summary>
        None = 0,

        /// <summary>
        /// Limit to Obrotec USB devices, default.
        /// </summary>
        ObrotecDevicesOnly = 1 << 0,

        /// <summary>
        /// If enabled, discovery will trigger all USB events based on the current
        /// state of connected USB PnP devices and USB network adapters.
        /// </summary>
        /// <remarks>
        /// Expect <see cref="IWmiUsbDiscovery.GenericUsbDeviceConnected"/> and
        /// <see cref="IWmiUsbDiscovery.NetworkAdapterUsbConnected"/> events to be triggered on start.
        /// This option is disabled by default.
        /// </remarks>
        TriggerEventsOnStartup = 1 << 1
    }
}
