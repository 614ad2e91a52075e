// Stands in for the camera SDK's device interface and the one camera the stand-in knows.
// The camera is described by the environment variable HUDDLY_CAMERA, entries "key=value" split
// by ';': name, serial, fw (main firmware), subfw, adapter (USB adapter firmware; makes the
// device a UsbAdapterDevice), framing (supported modes, ','), mode (current mode), people (people
// in view per detection frame, ','), log (text of the device log). No variable: no camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Huddly.Sdk.Detectors;
using Huddly.Sdk.Models;
using Obrotec.Device.Model;

namespace Huddly.Sdk
{
    public interface IDevice
    {
        string Id { get; }
        string Serial { get; }
        Models.Manufacturer Manufacturer { get; }
        DeviceModel Model { get; }
        ConnectionState ConnectionState { get; }

        Task<Result<string>> GetName();
        Task<Result<FirmwareVersion>> GetFirmwareVersion();
        Task<Result<FirmwareVersion>> GetFwVersion();
        Task<Result<SupportedFeatures>> GetSupportedFeatures();
        Task<Result<FramingMode>> GetFramingMode(CancellationToken cancellationToken = default);
        Task<Result> SetFramingMode(FramingMode mode, CancellationToken cancellationToken = default);
        Task<Result<IDetector>> GetDetector(DetectorOptions options);
        Task<Result> GetLog(Stream output, CancellationToken cancellationToken = default);
        Task<Result> EraseLog(CancellationToken cancellationToken = default);
    }
}

namespace Huddly.Sdk.Devices
{
    /// <summary>The camera attached to this machine, as HUDDLY_CAMERA describes it.</summary>
    public class Camera : IDevice
    {
        private readonly Dictionary<string, string> mSpec;
        private readonly List<FramingMode> mFraming;
        private FramingMode mMode;
        private string mLog;

        protected Camera(Dictionary<string, string> spec)
        {
            mSpec = spec;
            mFraming = Get("framing", "Manual,GeniusFraming").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(Enum.Parse<FramingMode>).ToList();
            mMode = Enum.Parse<FramingMode>(Get("mode", mFraming.FirstOrDefault().ToString()));
            mLog = Get("log", "");
            Serial = Get("serial", "0000000000");
            Id = $"{Manufacturer}_{Get("name", "camera").Replace(' ', '_')}_{Serial}";
        }

        /// <summary>The camera HUDDLY_CAMERA describes, or null when none is attached.</summary>
        public static Camera FromEnvironment()
        {
            string text = Environment.GetEnvironmentVariable("HUDDLY_CAMERA");
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var spec = text.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Split('=', 2))
                .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p.Length > 1 ? p[1].Trim() : "");
            return spec.ContainsKey("adapter") ? new UsbAdapterDevice(spec) : new Camera(spec);
        }

        protected string Get(string key, string fallback) => mSpec.TryGetValue(key, out var v) && v.Length > 0 ? v : fallback;

        public string Id { get; }
        public string Serial { get; }
        public Models.Manufacturer Manufacturer => Models.Manufacturer.Huddly;
        public virtual DeviceModel Model => DeviceModel.UsbCamera;
        public ConnectionState ConnectionState { get; internal set; } = ConnectionState.Connected;

        public Task<Result<string>> GetName() => Task.FromResult(Result.Ok(Get("name", "Huddly camera")));

        public Task<Result<FirmwareVersion>> GetFirmwareVersion() =>
            Task.FromResult(Result.Ok(FirmwareVersion.Parse(Get("fw", "0.0.0"), Get("subfw", null))));

        public Task<Result<FirmwareVersion>> GetFwVersion() => GetFirmwareVersion();

        public Task<Result<SupportedFeatures>> GetSupportedFeatures() =>
            Task.FromResult(Result.Ok(new SupportedFeatures { Framing = mFraming.ToList() }));

        public Task<Result<FramingMode>> GetFramingMode(CancellationToken cancellationToken = default) =>
            Task.FromResult(Result.Ok(mMode));

        public Task<Result> SetFramingMode(FramingMode mode, CancellationToken cancellationToken = default)
        {
            if (!mFraming.Contains(mode))
            {
                return Task.FromResult(Result.Fail($"{mode} is not supported"));
            }
            mMode = mode;
            return Task.FromResult(Result.Ok());
        }

        public Task<Result<IDetector>> GetDetector(DetectorOptions options)
        {
            int[] people = Get("people", "0").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            return Task.FromResult(Result.Ok<IDetector>(new SceneDetector(people, TimeSpan.FromMilliseconds(200))));
        }

        public async Task<Result> GetLog(Stream output, CancellationToken cancellationToken = default)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(mLog);
            await output.WriteAsync(bytes, cancellationToken);
            return Result.Ok();
        }

        public Task<Result> EraseLog(CancellationToken cancellationToken = default)
        {
            mLog = "";
            return Task.FromResult(Result.Ok());
        }
    }

    /// <summary>A camera behind the maker's USB adapter, which has firmware of its own.</summary>
    public class UsbAdapterDevice : Camera
    {
        internal UsbAdapterDevice(Dictionary<string, string> spec) : base(spec)
        {
        }

        public new Task<Result<FirmwareVersion>> GetFirmwareVersion() =>
            Task.FromResult(Result.Ok(FirmwareVersion.Parse(Get("adapter", "0.0.0"))));
    }
}
