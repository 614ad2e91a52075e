using Obrotec.Device.Discovery.Usb.Wmi.Extensions;
using Obrotec.Device.Discovery.Usb.Wmi.Models;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;

namespace Obrotec.Device.Discovery.Usb.Wmi
{
    /// <summary>
    /// Start defaults to Obrotec devices only, without replaying the current state. Combine flags,
    /// as in ObrotecDevicesOnly | TriggerEventsOnStartup, to receive connected events for devices
    /// already present. Use None for all vendors. NetworkAdapterStatusChanged can fire several
    /// times per plug or unplug, so handlers should tolerate repeats. The shown IUsbDevice equality
    /// ignores Timestamp, so two snapshots of an unchanged device compare equal.
    /// </summary>
    public interface IWmiUsbDiscovery : IDisposable
    {
        /// <summary>
        /// Triggered when a USB PnP device is connected. Zero or more events 
        /// arrive through this event specific to the <see cref="UsbDiscoveryOptions.TriggerEventsOnStartup"/> option.
        /// </summary>
        event EventHandler<IUsbDevice> GenericUsbDeviceConnected;

        /// <summary>
        /// Triggered when a USB PnP device is disconnected.
        /// </summary>
        event EventHandler<IUsbDevice> GenericUsbDeviceDisconnected;

        /// <summary>
        /// Triggered whenever a property of the USB network adapater changes, i.e. connection status.
        /// </summary>
        /// <remarks>There can be many events arriving within several seconds after a network adapter is plugged in, or unplugged.</remarks>
        event EventHandler<IUsbNetworkAdapter> NetworkAdapterStatusChanged;

        /// <summary>
        /// Triggered when a USB network adapter is connected. Zero or more events
        /// arrive through this event specific to the <see cref="UsbDiscoveryOptions.TriggerEventsOnStartup"/> option.
        /// </summary>
        event EventHandler<IUsbNetworkAdapter> NetworkAdapterUsbConnected;

        /// <summary>
        /// Triggered when a USB network adapter link is up.
        /// </summary>
        event EventHandler<IUsbNetworkAdapter> NetworkAdapterLinkUp;

        /// <summary>
        /// Triggered when a USB network adapter link is down.
        /// </summary>
        event EventHandler<IUsbNetworkAdapter> NetworkAdapterLinkDown;

        /// <summary>
        /// Triggered when a USB network adapter is disconnected.
        /// </summary>
        event EventHandler<IUsbNetworkAdapter> NetworkAdapterUsbDisconnected;

        /// <summary>
        /// Triggered when all Obrotec USB to PoE adapters are disconnected.
        /// Only triggered when network adapter updates are received.
        /// </summary>
        event EventHandler<IUsbNetworkAdapter> ObrotecUsbToPoeAllDisconnected;

        /// <summary>
        /// Start discovery of USB devices.
        /// </summary>
        void Start(UsbDiscoveryOptions discoveryOptions = UsbDiscoveryOptions.ObrotecDevicesOnly);

        /// <summary>
        /// Stop discovery of USB devices.
        /// </summary>
        void Stop();

        /// <summary>
        /// Get the state of connected USB PnP devices at the time of the call.
        /// </summary>
        ISet<IUsbDevice> GetConnectedGenericUsbDevices();

        /// <summary>
        /// Get the state of connected USB network adapters at the time of the call.
        /// </summary>
        ISet<IUsbNetworkAdapter> GetConnectedNetworkAdapters();
    }
}
