// Stand-in for the camera vendor's device SDK (Obrotec.Sdk): the device interfaces, an SDK that
// keeps the connected devices, raises connect/disconnect events and finds firmware files in a local
// store, and two in-memory cameras (one IP camera, one USB camera) that keep the values set on them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Obrotec.Device.Model;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk
{
    public interface IDevice : IPtz
    {
        string Id { get; }
        string Serial { get; }
        DeviceModel Model { get; }
        Manufacturer Manufacturer { get; }
        ConnectionType ConnectionType { get; }
        Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default);
        Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default);
        Task<Result> SetFramingMode(FramingMode mode, CancellationToken ct = default);
        Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default);
        Task<Result<DateTime>> GetTime(CancellationToken ct = default);
        Task<Result> SetTime(DateTime utcTime, CancellationToken ct = default);
        Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default);
        IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default);
        Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default);
        Task<Result> UpdateFirmware(string filePath, CancellationToken ct = default);
    }

    public interface IIpDevice : IDevice
    {
        IPAddress IpAddress { get; }
        Task<Result<byte[]>> GetXu(Guid xuGuid, uint control, CancellationToken ct = default);
        Task<Result> SetXu(Guid xuGuid, uint control, byte[] payload, CancellationToken ct = default);
    }

    public class DeviceConnectionChangeEventArgs : EventArgs
    {
        public DeviceConnectionChangeEventArgs(IDevice device) => Device = device;
        public IDevice Device { get; }
    }

    public interface IDeviceMonitor
    {
        void Suspend();
        void Resume();
        bool IsSuspended { get; }
    }

    public interface IIpDeviceMonitor : IDeviceMonitor { }

    public interface IUsbDeviceMonitor : IDeviceMonitor { }

    public interface ISdk
    {
        event EventHandler<DeviceConnectionChangeEventArgs> DeviceConnected;
        event EventHandler<DeviceConnectionChangeEventArgs> DeviceDisconnected;
        IReadOnlyDictionary<string, IDevice> GetMonitoredDevices();
        Task StartMonitoring(int timeoutMs, CancellationToken ct);
        Task<Result<(FirmwareVersion Version, string FilePath, FileSource Source)>> GetFirmware(DeviceModel model, FirmwareChannel channel, CancellationToken ct = default);
    }

    /// <summary>
    /// Keeps the devices its monitors report. Connect and Disconnect stand for the monitors'
    /// discovery of a camera; a suspended monitor's devices are not reported.
    /// </summary>
    public class Sdk : ISdk
    {
        private readonly ConcurrentDictionary<string, IDevice> _devices = new();
        private readonly IEnumerable<IDeviceMonitor> _monitors;

        public Sdk(IEnumerable<IDeviceMonitor> monitors) => _monitors = monitors;

        public event EventHandler<DeviceConnectionChangeEventArgs> DeviceConnected;
        public event EventHandler<DeviceConnectionChangeEventArgs> DeviceDisconnected;

        public IReadOnlyDictionary<string, IDevice> GetMonitoredDevices() => new Dictionary<string, IDevice>(_devices);

        public async Task StartMonitoring(int timeoutMs, CancellationToken ct)
        {
            try
            {
                await Task.Delay(timeoutMs < 0 ? Timeout.Infinite : timeoutMs, ct);
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// The newest firmware for the model in the local firmware store: files named
        /// model_version.fw in Firmware/channel below the data folder.
        /// </summary>
        public Task<Result<(FirmwareVersion Version, string FilePath, FileSource Source)>> GetFirmware(DeviceModel model, FirmwareChannel channel, CancellationToken ct = default)
        {
            var folder = Path.Combine(Obrotec.Resources.ProgramDataPaths.GetProgramDataFolder(), "Firmware", channel.ToString());
            var newest = (Directory.Exists(folder) ? Directory.GetFiles(folder, $"{model}_*.fw") : Array.Empty<string>())
                .Select(f => (Path: f, Text: Path.GetFileNameWithoutExtension(f)[(model.ToString().Length + 1)..]))
                .Where(f => Version.TryParse(f.Text, out _))
                .Select(f => (Version: SemanticVersion.Parse(f.Text), f.Path))
                .OrderByDescending(f => (f.Version.Major, f.Version.Minor, f.Version.Patch)).FirstOrDefault();
            return Task.FromResult(newest.Path is null
                ? Result<(FirmwareVersion, string, FileSource)>.Fail(StatusCode.GENERIC_ERROR, $"No {model} firmware on channel {channel}.")
                : Result<(FirmwareVersion, string, FileSource)>.Ok((new FirmwareVersion { MainDevice = newest.Version }, newest.Path, FileSource.Local)));
        }

        /// <summary>Returns false when the monitor for this kind of device is missing or suspended.</summary>
        public bool Connect(IDevice device)
        {
            var monitor = device is IIpDevice ? _monitors.OfType<IIpDeviceMonitor>().FirstOrDefault() as IDeviceMonitor : _monitors.OfType<IUsbDeviceMonitor>().FirstOrDefault();
            if (monitor is null || monitor.IsSuspended || !_devices.TryAdd(device.Id, device))
                return false;
            DeviceConnected?.Invoke(this, new DeviceConnectionChangeEventArgs(device));
            return true;
        }

        public bool Disconnect(string deviceId)
        {
            if (!_devices.TryRemove(deviceId, out var device))
                return false;
            DeviceDisconnected?.Invoke(this, new DeviceConnectionChangeEventArgs(device));
            return true;
        }
    }

    public class IpDeviceMonitorOptions
    {
        public Obrotec.Device.Discovery.IP.Models.DiscoveryOptions DiscoveryOptions { get; set; }
        public int ProbeIntervalSeconds { get; set; }
        public int HeartbeatInterval { get; set; }
        public int GrpcRequestTimeout { get; set; }
    }

    public class DeviceMonitor : IDeviceMonitor
    {
        public bool IsSuspended { get; private set; }
        public void Suspend() => IsSuspended = true;
        public void Resume() => IsSuspended = false;
    }

    public class IpDeviceMonitor : DeviceMonitor, IIpDeviceMonitor
    {
        public IpDeviceMonitor(IpDeviceMonitorOptions options) => Options = options;
        public IpDeviceMonitorOptions Options { get; }
    }

    public class UsbDeviceMonitor : DeviceMonitor, IUsbDeviceMonitor
    {
        public bool UsesNativeClient { get; set; }
    }

    public class UsbDeviceMonitorBuilder
    {
        internal UsbDeviceMonitor Monitor { get; } = new();
        public UsbDeviceMonitorBuilder UseUsbNativeClient()
        {
            Monitor.UsesNativeClient = true;
            return this;
        }
    }

    public class SdkBuilder
    {
        internal List<IDeviceMonitor> Monitors { get; } = new();

        public SdkBuilder UseIpDeviceMonitor(Action<IpDeviceMonitorOptions> configure)
        {
            var options = new IpDeviceMonitorOptions();
            configure(options);
            Monitors.Add(new IpDeviceMonitor(options));
            return this;
        }

        public SdkBuilder UseUsbDeviceMonitor(Action<UsbDeviceMonitorBuilder> configure)
        {
            var builder = new UsbDeviceMonitorBuilder();
            configure(builder);
            Monitors.Add(builder.Monitor);
            return this;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using Obrotec.Sdk;

    public static class ObrotecSdkServiceCollectionExtensions
    {
        /// <summary>Registers the SDK as ISdk and each configured monitor as IDeviceMonitor.</summary>
        public static IServiceCollection AddObrotecSdk(this IServiceCollection services, Action<SdkBuilder> configure)
        {
            var builder = new SdkBuilder();
            configure(builder);
            foreach (var monitor in builder.Monitors)
                services.AddSingleton<IDeviceMonitor>(monitor);
            services.AddSingleton<Sdk>();
            services.AddSingleton<ISdk>(s => s.GetRequiredService<Sdk>());
            return services;
        }
    }
}

namespace Obrotec.Sdk.Extensions
{
    public static class DeviceIdExtensions
    {
        public static string ToDeviceId(this Obrotec.Device.Model.Manufacturer manufacturer, Obrotec.Device.Model.DeviceModel model, string serial) =>
            $"{manufacturer}_{model}_{serial.Trim()}".ToUpperInvariant();
    }
}

namespace Obrotec.Sdk.CameraControl
{
    public interface IPtz
    {
        Task<Result<double>> GetPan(CancellationToken ct = default);
        Task<Result<double>> GetTilt(CancellationToken ct = default);
        Task<Result<double>> GetZoom(CancellationToken ct = default);
        Task<Result> SetPan(double pan, CancellationToken ct = default);
        Task<Result> SetTilt(double tilt, CancellationToken ct = default);
        Task<Result> SetZoom(double zoom, CancellationToken ct = default);
    }
}

namespace Obrotec.Device.Discovery.IP.Models
{
    [Flags]
    public enum DiscoveryOptions
    {
        None = 0,
        ProbePublic = 1,
        ProbeLinkLocal = 2,
    }
}
