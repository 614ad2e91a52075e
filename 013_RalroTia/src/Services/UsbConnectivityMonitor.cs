/*
 * Watches for Obrotec hardware through WMI USB discovery and the SDK, raising events when any
 * device, or any network-capable device, appears or disappears. StartAsync starts discovery and
 * then polls every three seconds; each poll compares the fresh state with two remembered flags, so
 * events fire only on a change. When a USB-to-PoE adapter connects, its serial and time are kept,
 * and a supported IP camera that the SDK reports soon after is saved in Config under that
 * adapter's serial. When that adapter connects again, the saved camera is passed along with
 * ObrotecUsbToPoeConnected.
 */
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using Obrotec.Device.Discovery.Usb.Wmi;
using Obrotec.Device.Discovery.Usb.Wmi.Models;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Linq;

namespace RalroTia.Services;

public class UsbConnectivityMonitor : IUsbConnectivityMonitor
{
    private static readonly TimeSpan MONITOR_LOOP_INTERVAL = TimeSpan.FromSeconds(3); //Interval for monitoring

    private readonly ILogger<UsbConnectivityMonitor> _logger;
    private readonly ISdk _sdk;
    private readonly IWmiUsbDiscovery _wmiUSBDiscovery;
    /// <summary>
    /// Latest USB-to-PoE adapter seen; it starts as None, whose age is long.MaxValue, so the
    /// association window is closed until a real adapter connects.
    /// </summary>
    private ConnectedUsbToPoe _connectedUsbToPoe;

    /// <summary>
    /// These are the last reported states; MonitorConnectivity raises an event only when a freshly
    /// computed value differs from them.
    /// </summary>
    private bool _obrotecAnyConnected;
    private bool _obrotecNetworkConnected;

    public UsbConnectivityMonitor(ISdk sdk, IWmiUsbDiscovery wmiUSBDiscovery, ILogger<UsbConnectivityMonitor> logger = null)
    {
        _logger = logger ?? LogFactory.CreateLogger<UsbConnectivityMonitor>();
        _sdk = sdk;

        _wmiUSBDiscovery = wmiUSBDiscovery;

        _sdk.DeviceConnected += Sdk_DeviceConnected;

        _wmiUSBDiscovery.GenericUsbDeviceConnected += UsbDiscovery_GenericUsbDeviceConnected;
        _wmiUSBDiscovery.GenericUsbDeviceDisconnected += UsbDiscovery_GenericUsbDeviceDisconnected;

        _wmiUSBDiscovery.NetworkAdapterUsbConnected += UsbDiscovery_NetworkAdapterUsbConnected;
        _wmiUSBDiscovery.NetworkAdapterStatusChanged += UsbDiscovery_NetworkAdapterStatusChanged;
        _wmiUSBDiscovery.ObrotecUsbToPoeAllDisconnected += UsbDiscovery_ObrotecUsbToPoeAllDisconnected;

        _connectedUsbToPoe = ConnectedUsbToPoe.None;
    }

    public event EventHandler ObrotecAnyConnected;
    public event EventHandler ObrotecAllDisconnected;
    public event EventHandler ObrotecNetworkConnected;
    public event EventHandler ObrotecNetworkDisconnected;
    public event EventHandler<(IUsbNetworkAdapter adapter, AssociatedCameraInfo associatedCamera)> ObrotecUsbToPoeConnected;

    public async Task StartAsync(CancellationToken ct)
    {
        AsyncId.Set("WmiMonitor");

        // Resetting both flags means that, after a restart, the first poll raises the connected
        // events again if devices are present.
        _obrotecAnyConnected = false;
        _obrotecNetworkConnected = false;

        _wmiUSBDiscovery.Start(UsbDiscoveryOptions.ObrotecDevicesOnly);

        _logger.LogDebug("{ServiceName} started.", nameof(UsbConnectivityMonitor));
        while (!ct.IsCancellationRequested)
        {
            MonitorConnectivity();
            // Task.Delay observes ct, so cancelling during the wait ends it with a
            // TaskCanceledException that propagates out of StartAsync.
            await Task.Delay(MONITOR_LOOP_INTERVAL, ct);
        }
        _logger.LogDebug("{ServiceName} stopped.", nameof(UsbConnectivityMonitor));
    }

    private void MonitorConnectivity()
    {
        _logger.LogTrace("MonitorConnectivity");

        bool obrotecAnyUsb = _wmiUSBDiscovery.GetConnectedGenericUsbDevices().Any(a => a.Manufacturer == Manufacturer.Obrotec);
        bool obrotecAnyPoe = _wmiUSBDiscovery.GetConnectedNetworkAdapters().Any(a => a.Model == DeviceModel.ObrotecUsbToPoe);
        var devices = _sdk.GetMonitoredDevices();
        bool obrotecAnySDK = devices.Any();
        bool obrotecUsbPoeSDK = devices.Any(d => d.Value.IsSupportedIpCamera());

        // Any one source is enough: for example, no USB device or adapter but one SDK-monitored
        // device still counts as connected.
        bool obrotecAnyConnected = obrotecAnyUsb || obrotecAnyPoe || obrotecAnySDK;
        // The event fires only on the false-to-true change; later polls that stay true raise
        // nothing.
        if (!_obrotecAnyConnected && obrotecAnyConnected)
        {
            _obrotecAnyConnected = true;
            ObrotecAnyConnected?.Invoke(this, EventArgs.Empty);
        }
        if (_obrotecAnyConnected && !obrotecAnyConnected)
        {
            _obrotecAnyConnected = false;
            ObrotecAllDisconnected?.Invoke(this, EventArgs.Empty);
        }

        // Network state counts only WMI PoE adapters and SDK devices that are supported IP
        // cameras, not plain USB devices.
        bool obrotecNetworkConnected = obrotecAnyPoe || obrotecUsbPoeSDK;
        if (!_obrotecNetworkConnected && obrotecNetworkConnected)
        {
            _obrotecNetworkConnected = true;
            ObrotecNetworkConnected?.Invoke(this, EventArgs.Empty);
        }
        if (_obrotecNetworkConnected && !obrotecNetworkConnected)
        {
            _obrotecNetworkConnected = false;
            ObrotecNetworkDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }

    private void Sdk_DeviceConnected(object sender, DeviceConnectionChangeEventArgs args)
    {
        // Only supported IP cameras are candidates for linking to the most recently connected
        // adapter.
        if (args.Device.IsSupportedIpCamera())
        {
            AssociateCameraWithPoeAdapter(args.Device);
        }
    }

    #region WMI Device Discovery

    private void UsbDiscovery_GenericUsbDeviceConnected(object sender, IUsbDevice device)
    {
        if (!device.IsObrotecDevice)
            return;
        _logger.LogInformation("Obrotec {DeviceModel} USB connected (SN={SerialNumber}, ID={DeviceId}).", device.Model, device.Serial, device.Id);
    }

    private void UsbDiscovery_GenericUsbDeviceDisconnected(object sender, IUsbDevice device)
    {
        if (!device.IsObrotecDevice)
            return;
        _logger.LogInformation("Obrotec {DeviceModel} USB disconnected (SN={SerialNumber}, ID={DeviceId}).", device.Model, device.Serial, device.Id);
    }

    private void UsbDiscovery_NetworkAdapterUsbConnected(object sender, IUsbNetworkAdapter adapter)
    {
        if (!adapter.IsObrotecDevice)
            return;
        _logger.LogInformation("Obrotec {DeviceModel} USB connected (SN={SerialNumber}, ID={AdapterId}).", adapter.Model, adapter.Serial, adapter.Id);

        // Adapters with a blank serial are skipped, because Create would throw and Config entries
        // are keyed by adapter serial.
        if (adapter.Model == DeviceModel.ObrotecUsbToPoe && !string.IsNullOrWhiteSpace(adapter.Serial))
        {
            // The connection time is refreshed before the lookup, which opens a new association
            // window for cameras the SDK reports next.
            _connectedUsbToPoe = ConnectedUsbToPoe.Create(adapter.Serial);
            // The camera passed here comes from an earlier association, or is null if none was
            // stored for this serial.
            ObrotecUsbToPoeConnected?.Invoke(this, (adapter, GetAssociatedCamera(_connectedUsbToPoe)));
        }
    }

    private void UsbDiscovery_NetworkAdapterStatusChanged(object sender, IUsbNetworkAdapter adapter)
    {
        if (!adapter.IsObrotecDevice)
            return;
        _logger.LogDebug("Obrotec {DeviceModel} {DeviceStatus} (SN={SerialNumber}, MAC={MacAddress}, ID={AdapterId}).", adapter.Model, adapter.CurrentStatus, adapter.Serial, adapter.MacAddress, adapter.Id);
    }

    private void UsbDiscovery_ObrotecUsbToPoeAllDisconnected(object sender, IUsbNetworkAdapter adapter)
    {
        _logger.LogInformation("All Obrotec {DeviceModel} adapters disconnected.", adapter.Model);
    }

    #endregion

    private void AssociateCameraWithPoeAdapter(IDevice device)
    {
        // For example, with a timeout of 30000 and an adapter connected 12000 ms ago, the camera
        // is saved; at 45000 ms nothing is written. A later camera inside the window overwrites
        // the earlier one.
        if (Config.DiscoveryPoeAssociationTimeout > _connectedUsbToPoe.MillisecondAge)
        {
            Config.SetLastCameraModel(_connectedUsbToPoe.Serial, device.Model);
            Config.SetLastCameraSerial(_connectedUsbToPoe.Serial, device.Serial);
        }
    }

    private static AssociatedCameraInfo GetAssociatedCamera(ConnectedUsbToPoe usbToPoe)
    {
        string serial = Config.GetLastCameraSerial(usbToPoe.Serial);
        // A blank stored serial means no camera was recorded for this adapter, so the model is not
        // read and null is returned.
        if (!string.IsNullOrWhiteSpace(serial))
        {
            DeviceModel model = Config.GetLastCameraModel(usbToPoe.Serial);
            return new AssociatedCameraInfo(serial, model);
        }
        else
        {
            return null;
        }
    }
}
