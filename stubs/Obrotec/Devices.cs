// Stand-in for the camera vendor's device SDK (Obrotec.Sdk.Devices): in-memory cameras that keep
// what is set on them (framing, pan/tilt/zoom, extension-unit controls, clock, stream status,
// firmware files applied).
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
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Devices
{
    public interface IUsbDevice : IDevice
    {
        ushort VendorId { get; }
        ushort ProductId { get; }
    }

    public abstract class DeviceBase : IDevice
    {
        private static readonly Interval PtzRange = new(-1.0, 1.0);
        private readonly Channel<StreamStatusContainer> _streamStatusChanges = Channel.CreateUnbounded<StreamStatusContainer>();
        private TimeSpan _clockOffset;
        private double _pan, _tilt, _zoom;
        private StreamStatusContainer _streamStatus = new() { Statuses = new List<StreamStatus>() };

        protected DeviceBase(DeviceModel model, string serial, FirmwareVersion firmware)
        {
            Model = model;
            Serial = serial;
            Firmware = firmware;
            Id = $"{Manufacturer}_{model}_{serial.Trim()}".ToUpperInvariant();
        }

        public string Id { get; }
        public string Serial { get; }
        public DeviceModel Model { get; }
        public Manufacturer Manufacturer => Manufacturer.Obrotec;
        public abstract ConnectionType ConnectionType { get; }
        public FirmwareVersion Firmware { get; set; }
        public FramingMode Framing { get; set; } = FramingMode.Disabled;
        public SupportedFeatures Features { get; set; } = new() { Ptz = new Ptz { Pan = PtzRange, Tilt = PtzRange, Zoom = new Interval(1.0, 4.0) } };
        /// <summary>Output level reports received, newest last.</summary>
        public ConcurrentQueue<(int SampleRate, double[] Samples)> AudioOutputLevels { get; } = new();

        public Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default) => Task.FromResult(Result<FirmwareVersion>.Ok(Firmware));
        public Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default) => Task.FromResult(Result<FramingMode>.Ok(Framing));
        public Task<Result> SetFramingMode(FramingMode mode, CancellationToken ct = default)
        {
            Framing = mode;
            return Task.FromResult(Result.Ok());
        }
        public Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default) => Task.FromResult(Result<SupportedFeatures>.Ok(Features));
        public Task<Result<DateTime>> GetTime(CancellationToken ct = default) => Task.FromResult(Result<DateTime>.Ok(DateTime.UtcNow + _clockOffset));
        public Task<Result> SetTime(DateTime utcTime, CancellationToken ct = default)
        {
            _clockOffset = utcTime - DateTime.UtcNow;
            return Task.FromResult(Result.Ok());
        }

        public Task<Result<double>> GetPan(CancellationToken ct = default) => PtzGet(_pan);
        public Task<Result<double>> GetTilt(CancellationToken ct = default) => PtzGet(_tilt);
        public Task<Result<double>> GetZoom(CancellationToken ct = default) => PtzGet(_zoom == 0 ? Features.Ptz?.Zoom.Min ?? 0 : _zoom);
        public Task<Result> SetPan(double pan, CancellationToken ct = default) => PtzSet(pan, Features.Ptz?.Pan, v => _pan = v);
        public Task<Result> SetTilt(double tilt, CancellationToken ct = default) => PtzSet(tilt, Features.Ptz?.Tilt, v => _tilt = v);
        public Task<Result> SetZoom(double zoom, CancellationToken ct = default) => PtzSet(zoom, Features.Ptz?.Zoom, v => _zoom = v);

        public Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default) => Task.FromResult(Result<StreamStatusContainer>.Ok(_streamStatus));

        /// <summary>Sets the stream status, as the camera does when a host opens or closes a stream.</summary>
        public void SetStreamStatus(params bool[] active)
        {
            _streamStatus = new StreamStatusContainer { Statuses = Array.ConvertAll(active, a => new StreamStatus { Active = a }) };
            _streamStatusChanges.Writer.TryWrite(_streamStatus);
        }

        public async IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange([EnumeratorCancellation] CancellationToken ct = default)
        {
            while (await _streamStatusChanges.Reader.WaitToReadAsync(ct))
            {
                while (_streamStatusChanges.Reader.TryRead(out var status))
                    yield return status;
            }
        }

        public Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default)
        {
            AudioOutputLevels.Enqueue((sampleRate, samples));
            return Task.FromResult(Result.Ok());
        }

        /// <summary>
        /// Applies a firmware file. Its first line is "model version"; a file for another model, or
        /// one without that line, fails and leaves the firmware as it was.
        /// </summary>
        public Task<Result> UpdateFirmware(string filePath, CancellationToken ct = default)
        {
            var header = File.Exists(filePath) ? File.ReadLines(filePath).FirstOrDefault()?.Split(' ') : null;
            if (header is not { Length: 2 } || header[0] != Model.ToString() || !Version.TryParse(header[1], out _))
                return Task.FromResult(Result.Fail(StatusCode.ILLEGAL_ARGUMENT_ERROR, $"'{filePath}' is no {Model} firmware."));
            Firmware = new FirmwareVersion { MainDevice = SemanticVersion.Parse(header[1]) };
            return Task.FromResult(Result.Ok());
        }

        private Task<Result<double>> PtzGet(double value) =>
            Task.FromResult(Features.Ptz is null ? Result<double>.NotSupported("PTZ not supported.") : Result<double>.Ok(value));

        private Task<Result> PtzSet(double value, Interval range, Action<double> set)
        {
            if (range is null)
                return Task.FromResult(Result.NotSupported("PTZ not supported."));
            if (value < range.Min || value > range.Max)
                return Task.FromResult(Result.Fail(StatusCode.ILLEGAL_ARGUMENT_ERROR, $"{value} is outside {range.Min}..{range.Max}."));
            set(value);
            return Task.FromResult(Result.Ok());
        }
    }

    public class IpCameraDevice : DeviceBase, IIpDevice
    {
        private readonly ConcurrentDictionary<(Guid, uint), byte[]> _xuControls = new();

        public IpCameraDevice(string serial, IPAddress ipAddress, FirmwareVersion firmware, DeviceModel model = DeviceModel.IpCamera)
            : base(model, serial, firmware)
        {
            IpAddress = ipAddress;
        }

        public IPAddress IpAddress { get; }
        public override ConnectionType ConnectionType => ConnectionType.Ip;

        public Task<Result<byte[]>> GetXu(Guid xuGuid, uint control, CancellationToken ct = default) =>
            Task.FromResult(_xuControls.TryGetValue((xuGuid, control), out var value)
                ? Result<byte[]>.Ok(value)
                : Result<byte[]>.Fail(StatusCode.ILLEGAL_ARGUMENT_ERROR, $"XU control {control} not set."));

        public Task<Result> SetXu(Guid xuGuid, uint control, byte[] payload, CancellationToken ct = default)
        {
            _xuControls[(xuGuid, control)] = payload;
            return Task.FromResult(Result.Ok());
        }
    }

    public class IpMultiCameraDevice : IpCameraDevice
    {
        public IpMultiCameraDevice(string serial, IPAddress ipAddress, FirmwareVersion firmware)
            : base(serial, ipAddress, firmware, DeviceModel.IpMultiCamera) { }

        public List<CameraStatus> Cameras { get; } = new();

        public Task<Result<IList<CameraStatus>>> GetConnectedCameras(CancellationToken ct = default) =>
            Task.FromResult(Result<IList<CameraStatus>>.Ok(Cameras));
    }

    /// <summary>A USB camera with speaker output level reporting (direction of arrival audio).</summary>
    public class UsbAdapterDevice : DeviceBase, IUsbDevice
    {
        public UsbAdapterDevice(string serial, FirmwareVersion firmware, DeviceModel model = DeviceModel.UsbCamera)
            : base(model, serial, firmware)
        {
            (VendorId, ProductId) = model.GetVidPid();
        }

        public ushort VendorId { get; }
        public ushort ProductId { get; }
        public override ConnectionType ConnectionType => ConnectionType.Usb;
    }
}
