using Obrotec.Device.Discovery.Usb.Wmi.Extensions;
using Obrotec.Device.Discovery.Usb.Wmi.Models;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Obrotec.Device.Model;
using System.Net.NetworkInformation;


namespace Obrotec.Device.Discovery.Usb.Wmi;

/// <summary>
/// Represents the default Usb Discovery implementation based on the Windows WMI service.
///
/// Given IDs that look like this.
/// USB\VID_2BD9&PID_0011\CC15F150730P
/// USB\VID_2BD9&PID_0012\5827A390770P
/// USB\VID_045E&PID_08C6\6F5CCD1
///
/// The format is:
///   USB           - literal prefix
///   VID           - VendorId  , 4 digit hex
///   PID           - ProductId , 4 digit hex
///   Last value    - Serial number , 4-n digits ascii
///
///
/// Also contained within this class is logic for detecting disconnect / connect events of network adapters
/// via the Windows WMI API.
///
/// </summary>
#pragma warning disable CA1416
[SupportedOSPlatform("windows")]
public sealed class WmiUsbDiscovery : IWmiUsbDiscovery
{
    public const UsbDiscoveryOptions DEFAULT_DISCOVERY_OPTIONS = UsbDiscoveryOptions.ObrotecDevicesOnly;

    private readonly ILogger<WmiUsbDiscovery> _logger;

    private readonly ManagementEventWatcher _usbDeviceCreationWatcher;
    private readonly ManagementEventWatcher _usbDeviceDeletionWatcher;
    private readonly ManagementEventWatcher _networkAdapterWatcher;

    private readonly ConcurrentDictionary<string, IUsbDevice> _genericUsbDeviceStatus;
    private readonly ConcurrentDictionary<string, IUsbNetworkAdapter> _networkAdapterStatus;

    private bool isDisposed;
    private bool isRunning;

    private UsbDiscoveryOptions discoveryOptions = UsbDiscoveryOptions.ObrotecDevicesOnly;

#pragma warning disable CS0067
    /// <inheritdoc />
    public event EventHandler<IUsbDevice>? GenericUsbDeviceConnected;
    public event EventHandler<IUsbDevice>? GenericUsbDeviceDisconnected;
    /// <summary>
    /// Only these two events decide whether generic device watching starts.
    /// </summary>
    public bool ShouldStartGernericDeviceDiscovery => GenericUsbDeviceConnected != null || GenericUsbDeviceDisconnected != null;
#pragma warning restore CS0067

#pragma warning disable CS0067
    /// <inheritdoc />
    public event EventHandler<IUsbNetworkAdapter>? NetworkAdapterStatusChanged;
    public event EventHandler<IUsbNetworkAdapter>? NetworkAdapterUsbConnected;
    public event EventHandler<IUsbNetworkAdapter>? NetworkAdapterLinkUp;
    public event EventHandler<IUsbNetworkAdapter>? NetworkAdapterLinkDown;
    public event EventHandler<IUsbNetworkAdapter>? NetworkAdapterUsbDisconnected;
    public event EventHandler<IUsbNetworkAdapter>? ObrotecUsbToPoeAllDisconnected;
    /// <summary>
    /// Any one subscribed adapter event starts adapter watching for all of them.
    /// </summary>
    public bool ShouldStartNetworkAdapterDiscovery => NetworkAdapterStatusChanged != null || NetworkAdapterUsbConnected != null || NetworkAdapterLinkUp != null ||
                                                      NetworkAdapterLinkDown != null || NetworkAdapterUsbDisconnected != null || ObrotecUsbToPoeAllDisconnected != null;
#pragma warning restore CS0067

    /// <summary>
    /// Guards the running and disposed state in Start, Stop and Dispose. The WMI event handlers do
    /// not take it.
    /// </summary>
    private readonly Object padLock = new Object();

    /// <summary>
    /// Initializes a new instance of the <see cref="WmiUsbDiscovery"/> class.
    /// </summary>
    /// <param name="loggerFactory">
    /// An optional logger factory.
    /// In case no logger factory is specified
    /// the Obrotec.Logging.LogFactory will be used instead (NullLogging by default)
    /// </param>
    /// <exception cref="System.PlatformNotSupportedException">
    /// Will be thrown if the current operating system is not Windows.
    /// </exception>
    public WmiUsbDiscovery(ILoggerFactory? loggerFactory = null)
    {
        // Initialize the Log factory so the logger can be created
        if (loggerFactory != null)
        {
            // The factory is initialized before the platform check, so it is set even when the
            // constructor throws.
            LogFactory.Initialize(loggerFactory);
        }

        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException("Only available on Windows");
        }

        _logger = LogFactory.CreateLogger<WmiUsbDiscovery>();

        isDisposed = false;
        isRunning = false;

        // The watchers are created stopped. Only Start runs them, and only for event groups that
        // have subscribers.
        _usbDeviceCreationWatcher = DeviceManagement.CreateEventWatcher(DeviceManagement.UsbDeviceCreationEventQuery(), UsbDeviceCreationWatcher_EventArrived);
        _usbDeviceDeletionWatcher = DeviceManagement.CreateEventWatcher(DeviceManagement.UsbDeviceDeletionEventQuery(), UsbDeviceDeletionWatcher_EventArrived);

        _genericUsbDeviceStatus = new ConcurrentDictionary<string, IUsbDevice>();

        _networkAdapterWatcher = DeviceManagement.CreateEventWatcher(DeviceManagement.NetworkAdapterModificationQuery(), NetworkAdapterWatcher_EventArrived);
        _networkAdapterStatus = new ConcurrentDictionary<string, IUsbNetworkAdapter>();
    }

    /// <inheritdoc />
    public void Start(UsbDiscoveryOptions discoveryOptions = DEFAULT_DISCOVERY_OPTIONS)
    {
        _logger.LogDebug("WMI device discovery starting...");

        lock (padLock)
        {
            // Start after Dispose throws. Stop and Dispose after Dispose do not.
            if (isDisposed)
            {
                throw new ObjectDisposedException(typeof(WmiUsbDiscovery).FullName);
            }

            if (isRunning)
            {
                _logger.LogWarning("WMI device discovery already started.");
                return;
            }

            // The options must be set before the initial scans, because those scans read them to
            // decide on startup events and filtering.
            this.discoveryOptions = discoveryOptions;

            // USB Generic Device Discovery
            this._genericUsbDeviceStatus.Clear();
            // Subscriptions are checked only here, so handlers attached after Start do not start
            // the watchers until the next Start.
            if (ShouldStartGernericDeviceDiscovery)
            {
                _logger.LogInformation("WMI generic USB device discovery started.");

                // Detect current connected devices
                this.FindConnectedGenericUsbDevices();

                // Setup discovery
                _usbDeviceCreationWatcher.Start();
                // The dictionary is filled from the initial scan before the watchers start, so
                // early deletion events can find stored entries.
                _usbDeviceDeletionWatcher.Start();
            }

            // ObrotecWi-fi Adapter Discovery
            this._networkAdapterStatus.Clear();
            if (ShouldStartNetworkAdapterDiscovery)
            {
                _logger.LogInformation("WMI network adapter discovery started.");

                // Detect current connected devices
                this.FindConnectedNetworkAdapters();

                // Setup discovery
                _networkAdapterWatcher.Start();
            }

            isRunning = true;
        }
    }

    /// <inheritdoc />
    public void Stop()
    {
        lock (padLock)
        {
            // After Dispose the watchers are not touched. The state is still cleared and Stop does
            // not throw.
            if (!isDisposed)
            {
                // Stop watchers
                _usbDeviceCreationWatcher.Stop();
                _usbDeviceDeletionWatcher.Stop();

                _networkAdapterWatcher.Stop();
            }

            // Clear list
            this._genericUsbDeviceStatus.Clear();
            this._networkAdapterStatus.Clear();
            isRunning = false;
        }

        _logger.LogInformation("WMI device discovery stopped.");
    }

    /// <inheritdoc />
    public ISet<IUsbDevice> GetConnectedGenericUsbDevices()
    {
        // Callers get an immutable snapshot. Later arrivals and removals do not change it.
        return _genericUsbDeviceStatus.Values.ToImmutableHashSet();
    }

    /// <inheritdoc />
    public ISet<IUsbNetworkAdapter> GetConnectedNetworkAdapters()
    {
        // Disconnected adapters stay stored so that a re-plug sees their last status. They are
        // left out here by the hardware-connected filter.
        return _networkAdapterStatus.Select(a => a.Value).Where(a => a.CurrentStatus.IsHardwareConnected()).ToImmutableHashSet();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        lock (padLock)
        {
            if (!isDisposed)
            {
                // Handlers are detached under the lock before the watchers are disposed and the
                // dictionaries cleared.
                _usbDeviceCreationWatcher.EventArrived -= UsbDeviceCreationWatcher_EventArrived;
                _usbDeviceDeletionWatcher.EventArrived -= UsbDeviceDeletionWatcher_EventArrived;
                _networkAdapterWatcher.EventArrived -= NetworkAdapterWatcher_EventArrived;
            }

            isDisposed = true;
        }

        _genericUsbDeviceStatus.Clear();
        _networkAdapterStatus.Clear();
        _usbDeviceCreationWatcher.Dispose();
        _usbDeviceDeletionWatcher.Dispose();
        _networkAdapterWatcher.Dispose();

        // isRunning is read and reset outside the lock, after the watchers are disposed.
        if (isRunning)
        {
            isRunning = false;
            _logger.LogInformation("WMI device discovery stopped.");
        }
    }
#pragma warning restore CA1416 // Validate platform compatibility

    private static string GetUsbDeviceSerial(string deviceId)
    {
        return UsbDevicePathParser.UsbSerialFromDeviceId(deviceId);
    }

    private void FindConnectedGenericUsbDevices()
    {
        var usbDevices = DeviceManagement.SearchObjects(DeviceManagement.UsbGenericDeviceQuery());
        foreach (var usbDevice in usbDevices)
        {
            var deviceId = usbDevice.GetDeviceId(_logger);
            IUsbDevice d = UsbGenericDevice.FromManagementObject(usbDevice, GetUsbDeviceSerial(deviceId));
            // If two objects map to the same Id, the first one is kept.
            _ = _genericUsbDeviceStatus.TryAdd(d.Id, d);

            // In case we want to trigger on start-up, do it now.
            if (discoveryOptions.HasFlag(UsbDiscoveryOptions.TriggerEventsOnStartup))
            {
                // This runs inside Start while padLock is held, so the handlers execute under that
                // lock.
                InvokeGenericDeviceConnected(d);
            }
        }
    }

    private void InvokeGenericDeviceConnected(IUsbDevice device)
    {
        // The filter applies to events only. Non-Obrotec devices are still stored and returned by
        // GetConnectedGenericUsbDevices.
        if (discoveryOptions.HasFlag(UsbDiscoveryOptions.ObrotecDevicesOnly))
        {
            if (!device.IsObrotecDevice)
            {
                return;
            }
        }

        try
        {
            _logger.LogDebug("WMI USB device arrival: {DeviceId}.", device.Id);
            GenericUsbDeviceConnected?.Invoke(this, device);
        }
        catch (Exception ex)
        {
            _logger.LogEventInvokeError("GenericUsbDeviceConnected", ex);
        }
    }

    private void UsbDeviceCreationWatcher_EventArrived(object sender, EventArrivedEventArgs e)
    {
        try
        {
            var deviceId = ((ManagementBaseObject)e.NewEvent["TargetInstance"])["DeviceID"].ToString();
            _logger.LogTrace("WMI USB device arrival '{DeviceId}'.", deviceId);

            // Only handle changes to the root usb devices (to ignore subcomponents of devices, like the serial port of an HVC)
            if (!UsbDevicePathParser.IsRootUsbDevice(deviceId))
            {
                _logger.LogTrace("WMI USB device '{DeviceId}' is not a root device.", deviceId);
                return;
            }

            var usbHardwareId = UsbDevicePathParser.UsbHardwareIdFromDeviceId(deviceId); // Make sure one device does not have 2 root objects

            // Make sure, the device is actually in the list of usb devices
            var usbDevice = DeviceManagement.SearchObjects(DeviceManagement.UsbGenericDeviceQuery()).Where(p => p.HasUsbHardwareId(usbHardwareId, _logger)).FirstOrDefault();
            if (usbDevice == null)
            {
                _logger.LogTrace("WMI USB device '{DeviceId}' not found.", deviceId);
                return; // To be expected, for instance when it is not a USB device
            }

            // The serial comes from the event's device ID, not from the matched object.
            var device = UsbGenericDevice.FromManagementObject(usbDevice, GetUsbDeviceSerial(deviceId));

            // A re-arrival replaces the stored entry and raises the connected event again.
            _genericUsbDeviceStatus.AddOrUpdate(device.Id, device, (_, _) =>
            {
                return device;
            });

            InvokeGenericDeviceConnected(device);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"WMI {nameof(UsbDeviceCreationWatcher_EventArrived)} handler failed.");
        }
    }

    private void UsbDeviceDeletionWatcher_EventArrived(object sender, EventArrivedEventArgs e)
    {
        try
        {
            var deviceId = ((ManagementBaseObject)e.NewEvent["TargetInstance"])["DeviceID"].ToString();
            // Deletions of non-root subcomponents are ignored. The device stays until its root
            // object is deleted.
            if (UsbDevicePathParser.IsRootUsbDevice(deviceId))
            {
                // Remove all references - even though it is only the removal of a a subcomponent
                var usbHardwareId = UsbDevicePathParser.UsbHardwareIdFromDeviceId(deviceId);
                // Every stored key that begins with the hardware ID is removed, so one root
                // deletion can remove several entries. Remove succeeds only once per key, so each
                // device raises at most one disconnect event.
                foreach (var storedId in _genericUsbDeviceStatus.Keys.Where(k => k.StartsWith(usbHardwareId, StringComparison.Ordinal)))
                {
                    if (_genericUsbDeviceStatus.Remove(storedId, out IUsbDevice? d))
                    {
                        InvokeGenericDeviceDisconnected(d);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"WMI {nameof(UsbDeviceDeletionWatcher_EventArrived)} handler failed.");
        }
    }

    private void InvokeGenericDeviceDisconnected(IUsbDevice device)
    {
        if (discoveryOptions.HasFlag(UsbDiscoveryOptions.ObrotecDevicesOnly))
        {
            if (!device.IsObrotecDevice)
            {
                return;
            }
        }

        try
        {
            _logger.LogDebug("WMI USB device removal: {DeviceId}.", device.Id);
            GenericUsbDeviceDisconnected?.Invoke(this, device);
        }
        catch (Exception ex)
        {
            _logger.LogEventInvokeError("GenericUsbDeviceDisconnected", ex);
        }
    }

    private void FindConnectedNetworkAdapters()
    {
        var usbDevices = DeviceManagement.SearchObjects(DeviceManagement.UsbNetworkAdapterQuery());
#pragma warning disable CA1416 // Validate platform compatibility
        foreach (var usbDevice in usbDevices)
        {
            var deviceId = usbDevice.GetDeviceId(_logger);
            // Adapters without a device ID are skipped entirely.
            if (deviceId != null)
            {
                // The previous status is Unknown for adapters found at start, so transitions are
                // judged from that state.
                IUsbNetworkAdapter d = UsbNetworkAdapter.FromManagementObject(deviceId, usbDevice.GetMacAddress(_logger), usbDevice.GetNetConnectionStatus(_logger), NetConnectionStatus.Unknown, usbDevice);
                // If two objects report the same device ID, the first one is kept.
                _ = _networkAdapterStatus.TryAdd(deviceId, d);

                // In case we want to trigger on start-up, do it now.
                if (discoveryOptions.HasFlag(UsbDiscoveryOptions.TriggerEventsOnStartup))
                {
                    NetworkAdapterStatusUpdated(d);
                }
            }
        }
#pragma warning restore CA1416 // Validate platform compatibility
    }

    private void NetworkAdapterStatusUpdated(IUsbNetworkAdapter adapter)
    {
        // The filter only suppresses events. The adapter is still stored and still counts in
        // GetConnectedNetworkAdapters.
        if (discoveryOptions.HasFlag(UsbDiscoveryOptions.ObrotecDevicesOnly))
        {
            if (!adapter.IsObrotecDevice)
            {
                return;
            }
        }

        try
        {
            NetworkAdapterStatusChanged?.Invoke(this, adapter);
        }
        catch (Exception ex)
        {
            _logger.LogEventInvokeError("NetworkAdapterStatusChanged", ex);
        }

        // Transition events are raised in a fixed order: status changed, hardware connected, link
        // up, link down, hardware disconnected. A failing handler is logged and does not stop the
        // later events.
        if (!adapter.PreviousStatus.IsHardwareConnected() && adapter.CurrentStatus.IsHardwareConnected())
        {
            // Raise the hardware connection event (wifi & ethernet to usb adapters)
            try
            {
                _logger.LogDebug("WMI network adapter arrival: {DeviceId}.", adapter.Id);
                NetworkAdapterUsbConnected?.Invoke(this, adapter);
            }
            catch (Exception ex)
            {
                _logger.LogEventInvokeError("NetworkAdapterUsbConnected", ex);
            }
        }

        if (!adapter.PreviousStatus.IsLinkUp() && adapter.CurrentStatus.IsLinkUp())
        {
            // Raise the network connection event (wifi & ethernet to usb adapters)
            try
            {
                NetworkAdapterLinkUp?.Invoke(this, adapter);
            }
            catch (Exception ex)
            {
                _logger.LogEventInvokeError("NetworkAdapterLinkUp", ex);
            }
        }

        if (adapter.PreviousStatus.IsLinkUp() && !adapter.CurrentStatus.IsLinkUp())
        {
            // Raise the network disconnection event (wifi & ethernet to usb adapters)
            try
            {
                NetworkAdapterLinkDown?.Invoke(this, adapter);
            }
            catch (Exception ex)
            {
                _logger.LogEventInvokeError("NetworkAdapterLinkDown", ex);
            }
        }

        // Now sort out if any hardware has been disconnected
        if (adapter.PreviousStatus.IsHardwareConnected() && !adapter.CurrentStatus.IsHardwareConnected())
        {
            // Raise the hardware disconnection event (wifi & ethernet to usb adapters)
            try
            {
                _logger.LogDebug("WMI network adapter removal: {DeviceId}.", adapter.Id);
                NetworkAdapterUsbDisconnected?.Invoke(this, adapter);
            }
            catch (Exception ex)
            {
                _logger.LogEventInvokeError("NetworkAdapterUsbDisconnected", ex);
            }

            if (adapter.Model == DeviceModel.ObrotecUsbToPoe)
            {
                // Raise the event once no Obrotec USB to PoE adapter is connected anymore
                if (_networkAdapterStatus.Any(d => UsbDevicePathParser.IsObrotecUsbDevice(d.Key) && d.Value.Model == DeviceModel.ObrotecUsbToPoe && d.Value.CurrentStatus.IsHardwareConnected()) == false)
                {
                    try
                    {
                        ObrotecUsbToPoeAllDisconnected?.Invoke(this, adapter);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogEventInvokeError("ObrotecUsbToPoeAllDisconnected", ex);
                    }
                }
            }
        }
    }

    private void NetworkAdapterWatcher_EventArrived(object sender, EventArrivedEventArgs e)
    {
        try
        {
#pragma warning disable CA1416 // Validate platform compatibility

            var targetInstance = e.GetTargetInstance();
            var deviceId = GetDeviceIdForWatcher(targetInstance); // This will return a custom, fake device ID for the Obrotec USB-to-PoE adapter when using Windows 10
            var connectionStatus = targetInstance.GetNetConnectionStatus(_logger);

            if (string.IsNullOrWhiteSpace(deviceId))
            {
                // This may be useful to debug when Network connections are not found under Windows 10
                if (targetInstance.IsObrotecDevice(_logger))
                {
                    _logger.LogDebug("Obrotec xx status {Status}: (SN=, MAC={MacAddress}, ID=).",
                        connectionStatus,
                        targetInstance.GetMacAddress(_logger));
                }
            }

            // Adapters whose ID is not a USB device ID are ignored and never stored.
            if (targetInstance == null || !UsbDevicePathParser.IsUsbDevice(deviceId))
            {
                return;
            }

            var macAddress = targetInstance.GetMacAddress(_logger);
            var previousStatus = NetConnectionStatus.Unknown;

            if (_networkAdapterStatus.TryGetValue(deviceId, out IUsbNetworkAdapter? currentDevice))
            {
                // A Obrotec USB to PoE adapter plugged out may have its Mac address emptied by the OS before Network Connection is disabled.
                // To prevent this, we take the last seen non-empty Mac address, since we assume it does not change anyway.
                if (macAddress.Equals(PhysicalAddress.None))
                {
                    macAddress = currentDevice.MacAddress;
                }

                // The stored current status becomes the previous one, which drives the transition
                // events. An adapter not seen before starts from Unknown.
                previousStatus = currentDevice.CurrentStatus;
            }

            var newDevice = UsbNetworkAdapter.FromManagementObject(deviceId, macAddress, connectionStatus, previousStatus, targetInstance);

            // Only real changes are stored and raised, so repeated WMI modification events with
            // the same state raise nothing. A first sighting compares against null.
            if (!newDevice.Equals(currentDevice))
            {
                _ = _networkAdapterStatus.AddOrUpdate(deviceId, newDevice, (_, _) =>
                {
                    return newDevice;
                });

                // Events are raised only after the new state is stored, so the all-disconnected
                // check below already sees this adapter as not connected.
                NetworkAdapterStatusUpdated(newDevice);
            }
#pragma warning restore CA1416 // Validate platform compatibility
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"WMI {nameof(NetworkAdapterWatcher_EventArrived)} handler failed.");
        }
    }

    /// <summary>
    /// Gets the device ID for the given instance, for network adapter events.
    /// </summary>
    /// <remarks>
    /// If the instance has a valid device ID, this method simply returns the device ID.
    /// Otherwise, if the instance is in a disabled state and seems to be a Obrotec USB-to-PoE adapter,
    /// its fake device ID when the device is enabled - retrieved from the most recent record of Obrotec USB-to-PoE networck adapter events if present - is returned.
    /// </remarks>
    /// <param name="targetInstance">A WMI Management object.</param>
    /// <returns>The device ID for the given instance or an empty string if not found.</returns>
    private string GetDeviceIdForWatcher(ManagementBaseObject targetInstance)
    {
        var result = targetInstance.GetDeviceId(_logger);
        // The stored-key lookup is tried only when the instance has no ID, reports
        // HardwareNotPresent and looks like a Obrotec USB-to-PoE adapter.
        if (targetInstance != null && string.IsNullOrWhiteSpace(result) &&
            targetInstance.GetNetConnectionStatus(_logger) == NetConnectionStatus.HardwareNotPresent && targetInstance.IsObrotecUsbToPoeAdapter(_logger))
        {
            // The last event for the Obrotec USB-to-PoE device may have received a Mac address of all-zero's (meaning 'PhysicalAddress.None'),
            // and an empty device ID. Hence we look up its device ID from previously recorded adapter events.
            // If no record was available for the device, we consider no match as a failed lookup.
            var candidateIds = _networkAdapterStatus.Where(a => UsbDevicePathParser.IsObrotecUsbDevice(a.Key) && a.Value.Model == DeviceModel.ObrotecUsbToPoe).Select(a => a.Key);
            // The lookup takes the stored keys of Obrotec USB-to-PoE adapters and accepts one only
            // when exactly one exists. With none or several, the ID stays as returned by
            // GetDeviceId.
            if (candidateIds.Count() == 1)
            {
                result = candidateIds.FirstOrDefault();
            }
        }
        // A null ID from the lookup becomes an empty string, so callers never receive null.
        return result ?? "";
    }
}
