using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using RalroTia.Models;
using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

namespace RalroTia.VideoStreaming
{
    /// <summary>
    /// Placeholder for an IP camera that is still booting behind its USB-to-PoE adapter. It carries
    /// the last known identity of that camera; every camera call reports it unavailable, so the
    /// soft camera shows the connecting frames until the real camera replaces it.
    /// </summary>
    public sealed class IpDummyCamera : IDevice
    {
        private const string NotReady = "IP camera not ready.";

        private IpDummyCamera(string id, DeviceModel model, string serial)
        {
            Id = id;
            Model = model;
            Serial = serial;
        }

        public static IIpCameraDevice Create(string id, DeviceModel model, string serial) =>
            IpCameraDevice.FromDevice(new IpDummyCamera(id, model, serial));

        public string Id { get; }
        public string Serial { get; }
        public DeviceModel Model { get; }
        public Manufacturer Manufacturer => Manufacturer.Obrotec;
        public ConnectionType ConnectionType => ConnectionType.Ip;

        public Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default) => Task.FromResult(Result<FirmwareVersion>.Unavailable(NotReady));
        public Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default) => Task.FromResult(Result<FramingMode>.Unavailable(NotReady));
        public Task<Result> SetFramingMode(FramingMode mode, CancellationToken ct = default) => Task.FromResult(Result.Unavailable(NotReady));
        public Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default) => Task.FromResult(Result<SupportedFeatures>.Unavailable(NotReady));
        public Task<Result<DateTime>> GetTime(CancellationToken ct = default) => Task.FromResult(Result<DateTime>.Unavailable(NotReady));
        public Task<Result> SetTime(DateTime utcTime, CancellationToken ct = default) => Task.FromResult(Result.Unavailable(NotReady));
        public Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default) => Task.FromResult(Result<StreamStatusContainer>.Unavailable(NotReady));
        public Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default) => Task.FromResult(Result.Unavailable(NotReady));
        public Task<Result> UpdateFirmware(string filePath, CancellationToken ct = default) => Task.FromResult(Result.Unavailable(NotReady));
        public Task<Result<double>> GetPan(CancellationToken ct = default) => Task.FromResult(Result<double>.Unavailable(NotReady));
        public Task<Result<double>> GetTilt(CancellationToken ct = default) => Task.FromResult(Result<double>.Unavailable(NotReady));
        public Task<Result<double>> GetZoom(CancellationToken ct = default) => Task.FromResult(Result<double>.Unavailable(NotReady));
        public Task<Result> SetPan(double pan, CancellationToken ct = default) => Task.FromResult(Result.Unavailable(NotReady));
        public Task<Result> SetTilt(double tilt, CancellationToken ct = default) => Task.FromResult(Result.Unavailable(NotReady));
        public Task<Result> SetZoom(double zoom, CancellationToken ct = default) => Task.FromResult(Result.Unavailable(NotReady));

        public async IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange([EnumeratorCancellation] CancellationToken ct = default)
        {
            await Task.CompletedTask;
            yield break;
        }
    }
}
