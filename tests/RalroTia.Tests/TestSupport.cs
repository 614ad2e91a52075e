using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using Obrotec.Device.Discovery.Usb.Wmi;
using Obrotec.Device.Discovery.Usb.Wmi.Models;
using Obrotec.Device.Model;
using Obrotec.Resources;
using RalroTia.Models.Notification;
using RalroTia.Telemetry;
using Xunit;

// The service keeps its settings in a process-wide singleton pointed at by environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalroTia.Tests
{
    internal static class TestFolders
    {
        /// <summary>Fresh data and install folder, with the service config pointed at it.</summary>
        public static string NewServiceFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "rt-" + Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(Path.Combine(dir, "CameraFrames"));
            Environment.SetEnvironmentVariable("OBROTEC_PROGRAMDATA", dir);
            Environment.SetEnvironmentVariable("OBROTEC_PROGRAMFILES", dir);
            Config.SetProvider(JsonFileSettingProvider.GetInstanceForFile(ProgramDataPaths.GetServiceConfigFile()));
            return dir;
        }
    }

    internal sealed class RecordingTelemetryHandler : IEventTelemetryHandler
    {
        public ConcurrentQueue<object> Notifications { get; } = new();
        public void Handle(FirmwareChanged notification) => Notifications.Enqueue(notification);
        public void Handle(FirmwareChangeFailed notification) => Notifications.Enqueue(notification);
        public void Handle(FeatureApplied notification) => Notifications.Enqueue(notification);
        public void Handle(FeatureApplyFailed notification) => Notifications.Enqueue(notification);
        public void Handle(FramingChanged notification) => Notifications.Enqueue(notification);
        public void Handle(AppStatus notification) => Notifications.Enqueue(notification);
    }

    internal sealed class FakeAdapter : IUsbNetworkAdapter
    {
        public FakeAdapter(string serial) => Serial = serial;
        public string Id => $@"USB\VID_2BD9&PID_0021\{Serial}";
        public DateTime Timestamp { get; } = DateTime.UtcNow;
        public string Serial { get; }
        public string Description => "USB to PoE";
        public string ManufacturerName => "Obrotec";
        public Manufacturer Manufacturer => Manufacturer.Obrotec;
        public bool IsObrotecDevice => true;
        public DeviceModel Model => DeviceModel.ObrotecUsbToPoe;
        public ushort VID => 0x2BD9;
        public ushort PID => 0x0021;
        public PhysicalAddress MacAddress => PhysicalAddress.None;
        public NetConnectionStatus PreviousStatus => default;
        public NetConnectionStatus CurrentStatus => default;
        public int SpeedMbps => 100;
        public bool Equals(IUsbDevice other) => other?.Id == Id;
    }

    /// <summary>WMI discovery as the connectivity monitor sees it: adapters plugged in by the test.</summary>
    internal sealed class FakeWmiUsbDiscovery : IWmiUsbDiscovery
    {
        public ConcurrentDictionary<string, IUsbNetworkAdapter> Adapters { get; } = new();
        public event EventHandler<IUsbDevice> GenericUsbDeviceConnected;
        public event EventHandler<IUsbDevice> GenericUsbDeviceDisconnected;
        public event EventHandler<IUsbNetworkAdapter> NetworkAdapterStatusChanged;
        public event EventHandler<IUsbNetworkAdapter> NetworkAdapterUsbConnected;
        public event EventHandler<IUsbNetworkAdapter> NetworkAdapterLinkUp;
        public event EventHandler<IUsbNetworkAdapter> NetworkAdapterLinkDown;
        public event EventHandler<IUsbNetworkAdapter> NetworkAdapterUsbDisconnected;
        public event EventHandler<IUsbNetworkAdapter> ObrotecUsbToPoeAllDisconnected;

        public void Plug(IUsbNetworkAdapter adapter)
        {
            Adapters[adapter.Id] = adapter;
            NetworkAdapterUsbConnected?.Invoke(this, adapter);
        }

        public void Unplug(IUsbNetworkAdapter adapter)
        {
            Adapters.TryRemove(adapter.Id, out _);
            NetworkAdapterUsbDisconnected?.Invoke(this, adapter);
        }

        public void Start(UsbDiscoveryOptions discoveryOptions = UsbDiscoveryOptions.ObrotecDevicesOnly) { }
        public void Stop() { }
        public ISet<IUsbDevice> GetConnectedGenericUsbDevices() => new HashSet<IUsbDevice>();
        public ISet<IUsbNetworkAdapter> GetConnectedNetworkAdapters() => new HashSet<IUsbNetworkAdapter>(Adapters.Values);
        public void Dispose() { }
    }
}
