// Stands in for the camera maker's device SDK: the service that reports attached devices and the
// video camera device with its settings, framing, zoom, pan/tilt, presets and people count.
// The camera is described by the environment variable JABRA_CAMERA, entries "key=value" split by
// ';': name, serial, fw, people (people in view), streaming (1 or 0, default 1). No variable: no
// camera is attached.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JabraSDK
{
    public enum DeviceFeature { VideoSupport }
    public enum NotificationUsage { LiveView, PeopleCount, Distance }
    public enum ErrorStatus { NoError, DeviceError }
    public enum VideoMode { FullScreen, IntelliZoom, ActiveSpeaker }
    public enum PTZPresetSlot { FirstPTZPresetSlot, SecondPTZPresetSlot, ThirdPTZPresetSlot }
    public enum IntelligentZoomLatency { Fast, Comfortable, Medium, Slow, VerySlow }

    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(IDevice device) { Device = device; }
        public IDevice Device { get; }
    }

    public class DeviceRemovedEventArgs : EventArgs
    {
        public DeviceRemovedEventArgs(IDevice device) { Device = device; }
        public IDevice Device { get; }
    }

    public class DeviceLoggingEventArgs : EventArgs
    {
        public DeviceLoggingEventArgs(IDevice device, string data) { Device = device; Data = data; }
        public IDevice Device { get; }
        public string Data { get; }
    }

    public class CameraStreamingStatusEventArgs : EventArgs
    {
        public CameraStreamingStatusEventArgs(IDevice device, bool streaming) { Device = device; status = streaming; }
        public IDevice Device { get; }
        public bool status { get; }
    }

    public interface ISetting
    {
        string SettingName { get; }
        string CurrentValue { get; set; }
    }

    public interface IDevice
    {
        string Name { get; }
        string FirmwareVersion { get; }
        string ElectronicSerialNumber { get; }
        bool IsDeviceLogEnabled { get; }
        bool IsInFirmwareUpdateMode { get; }
        ErrorStatus ErrorStatus { get; }

        bool IsFeatureSupported(DeviceFeature feature);
        void DeviceLoggingConfiguration(bool enable);
        void SetNotificationUsage(NotificationUsage usage);
        short? GetPeopleCountReportInterval();
        void SetPeopleCountReportInterval(short? interval);
        int GetPeopleCount();
        List<ISetting> GetSettings();
        void SetSettings(List<ISetting> settings);
        bool IsCameraStreaming();
        bool IsVideoDeviceStreaming();
        void SetVideoMode(VideoMode mode);
        int GetZoom();
        void SetZoom(int zoom);
        (int Min, int Max) GetZoomLimits();
        (int Pan, int Tilt) GetPanTilt();
        void SetPanTilt(int pan, int tilt);
        (int PanMin, int PanMax, int TiltMin, int TiltMax) GetPanTiltLimits();
        void StorePTZPreset(PTZPresetSlot slot);
        void ApplyPTZPreset(PTZPresetSlot slot);
        IntelligentZoomLatency GetIntelligentZoomLatency();
        void SetIntelligentZoomLatency(IntelligentZoomLatency latency);
        void RebootDevice();
    }

    public interface IDeviceService
    {
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        event EventHandler<DeviceLoggingEventArgs> DeviceLoggingInput;
        event EventHandler<CameraStreamingStatusEventArgs> CameraStreamingStatusChanged;
        string SdkVersion { get; }
        List<IDevice> AvailableDevices { get; }
    }

    public interface IServiceFactory
    {
        void SetClientId(string clientId);
        IDeviceService CreateDeviceService();
    }

    public class ServiceFactory : IServiceFactory
    {
        public string ClientId { get; private set; }

        public void SetClientId(string clientId) { ClientId = clientId; }

        public IDeviceService CreateDeviceService() => new DeviceService();
    }

    /// <summary>Scans once, shortly after creation (so handlers can attach), and reports the camera.</summary>
    internal class DeviceService : IDeviceService
    {
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<DeviceLoggingEventArgs> DeviceLoggingInput;
        public event EventHandler<CameraStreamingStatusEventArgs> CameraStreamingStatusChanged;

        public DeviceService()
        {
            Task.Delay(200).ContinueWith(_ => Scan());
        }

        public string SdkVersion => "1.0.0";
        public List<IDevice> AvailableDevices { get; } = new List<IDevice>();

        private void Scan()
        {
            Camera camera = Camera.FromEnvironment();
            if (camera == null)
            {
                return;
            }
            AvailableDevices.Add(camera);
            DeviceAdded?.Invoke(this, new DeviceAddedEventArgs(camera));
            if (camera.IsCameraStreaming())
            {
                CameraStreamingStatusChanged?.Invoke(this, new CameraStreamingStatusEventArgs(camera, true));
            }
            if (camera.IsDeviceLogEnabled)
            {
                DeviceLoggingInput?.Invoke(this, new DeviceLoggingEventArgs(camera, "people count " + camera.GetPeopleCount() + "\n"));
            }
        }
    }

    internal class Setting : ISetting
    {
        public string SettingName { get; set; }
        public string CurrentValue { get; set; }
    }

    /// <summary>The one video camera, as JABRA_CAMERA describes it.</summary>
    public class Camera : IDevice
    {
        private readonly Dictionary<string, string> mSpec;
        private readonly Dictionary<PTZPresetSlot, (int Zoom, int Pan, int Tilt)> mPresets = new Dictionary<PTZPresetSlot, (int, int, int)>();
        private readonly List<Setting> mSettings = new List<Setting> { new Setting { SettingName = "Automatic Zoom mode", CurrentValue = "0" } };
        private int mZoom = 1, mPan, mTilt;
        private short? mReportInterval;

        private Camera(Dictionary<string, string> spec) { mSpec = spec; }

        public static Camera FromEnvironment()
        {
            string text = Environment.GetEnvironmentVariable("JABRA_CAMERA");
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return new Camera(text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p.Length > 1 ? p[1].Trim() : ""));
        }

        private string Get(string key, string fallback) => mSpec.TryGetValue(key, out var v) && v.Length > 0 ? v : fallback;

        public string Name => Get("name", "Video camera");
        public string FirmwareVersion => Get("fw", "1.0.0");
        public string ElectronicSerialNumber => Get("serial", "0000000000");
        public bool IsDeviceLogEnabled { get; private set; }
        public bool IsInFirmwareUpdateMode => false;
        public ErrorStatus ErrorStatus => ErrorStatus.NoError;
        public NotificationUsage Usage { get; private set; } = NotificationUsage.LiveView;
        public VideoMode VideoMode { get; private set; } = VideoMode.FullScreen;
        public IntelligentZoomLatency Latency { get; private set; } = IntelligentZoomLatency.Medium;
        public int Reboots { get; private set; }

        public bool IsFeatureSupported(DeviceFeature feature) => feature == DeviceFeature.VideoSupport;
        public void DeviceLoggingConfiguration(bool enable) { IsDeviceLogEnabled = enable; }
        public void SetNotificationUsage(NotificationUsage usage) { Usage = usage; }
        public short? GetPeopleCountReportInterval() => mReportInterval;
        public void SetPeopleCountReportInterval(short? interval) { mReportInterval = interval; }
        public int GetPeopleCount() => int.Parse(Get("people", "0"));

        public List<ISetting> GetSettings() => mSettings.Select(s => (ISetting)new Setting { SettingName = s.SettingName, CurrentValue = s.CurrentValue }).ToList();

        public void SetSettings(List<ISetting> settings)
        {
            foreach (ISetting s in settings)
            {
                Setting own = mSettings.FirstOrDefault(m => m.SettingName == s.SettingName)
                    ?? throw new ArgumentException("Unknown setting " + s.SettingName);
                own.CurrentValue = s.CurrentValue;
            }
        }

        public bool IsCameraStreaming() => Get("streaming", "1") == "1";
        public bool IsVideoDeviceStreaming() => IsCameraStreaming();
        public void SetVideoMode(VideoMode mode) { VideoMode = mode; }
        public int GetZoom() => mZoom;

        public void SetZoom(int zoom)
        {
            var limits = GetZoomLimits();
            mZoom = Math.Max(limits.Min, Math.Min(limits.Max, zoom));
        }

        public (int Min, int Max) GetZoomLimits() => (1, 10);
        public (int Pan, int Tilt) GetPanTilt() => (mPan, mTilt);

        public void SetPanTilt(int pan, int tilt)
        {
            var l = GetPanTiltLimits();
            mPan = Math.Max(l.PanMin, Math.Min(l.PanMax, pan));
            mTilt = Math.Max(l.TiltMin, Math.Min(l.TiltMax, tilt));
        }

        public (int PanMin, int PanMax, int TiltMin, int TiltMax) GetPanTiltLimits() => (-180, 180, -90, 90);
        public void StorePTZPreset(PTZPresetSlot slot) { mPresets[slot] = (mZoom, mPan, mTilt); }

        public void ApplyPTZPreset(PTZPresetSlot slot)
        {
            if (!mPresets.TryGetValue(slot, out var p))
            {
                throw new InvalidOperationException("No preset stored in " + slot);
            }
            mZoom = p.Zoom; mPan = p.Pan; mTilt = p.Tilt;
        }

        public IntelligentZoomLatency GetIntelligentZoomLatency() => Latency;
        public void SetIntelligentZoomLatency(IntelligentZoomLatency latency) { Latency = latency; }
        public void RebootDevice() { Reboots++; }
    }
}
