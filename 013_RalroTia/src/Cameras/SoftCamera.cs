using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Net;
using RalroTia.Api.Cameras;
using RalroTia.AudioStreaming;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.SwdCamera;
using RalroTia.SwdCamera.Models;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

using SdkModels = Obrotec.Sdk.Models;

namespace RalroTia.Cameras;

/// <summary>
/// Class <c>SoftCamera</c> models a hybrid camera that publishes an RTSP input stream
/// via a UVC output device.
/// </summary>
public sealed class SoftCamera : IDisposable
{
    /// <summary>
    /// Each incoming driver XU request's GUID is compared against this value.
    /// </summary>
    public static readonly Guid SUPPORTED_XU_GUID = Guid.Parse("a8bd5df2-1a98-474e-8dd0-d92672d194fa");
    
    private readonly ILogger _logger;
    private readonly IEventTelemetryHandler _telemetryHandler;
    private readonly IVideoStreamer _videoStreamer;
    private readonly IAudioStreamer _audioStreamer;
    private readonly CancellationToken _ownerCt;

    /// <summary>
    /// Set once by Open and never cleared, so an instance opens at most once, even after Dispose.
    /// </summary>
    private bool _open;
    private CancellationTokenSource? _heartbeatCts;
    /// <summary>
    /// Null until the heartbeat first reads a framing mode; while null, every pan, tilt and zoom
    /// request is dropped.
    /// </summary>
    private SdkModels.FramingMode? _lastFramingValue;
    /// <summary>
    /// Set only when auto-zoom is reported to the driver, which can include Disabled when the
    /// camera gave no PTZ data.
    /// </summary>
    private SdkModels.FramingMode? _lastAzFramingValue;
    /// <summary>
    /// Read again only after a framing change; a null Ptz entry blocks every PTZ request.
    /// </summary>
    private SdkModels.SupportedFeatures? _lastSupportedFeatures;
    private DateTime _lastOneHourHeartBeat;
    /// <summary>
    /// Pan, tilt and zoom commands go through this, each keyed by the name of its Set method.
    /// </summary>
    private readonly ThrottleCommandManager _commandManager;

    /// <summary>
    /// Gets the input (RTSP-related) device instance.
    /// </summary>
    public IDevice InputDevice { get; private set; }

    /// <summary>
    /// Gets the output device (webcam).
    /// </summary>
    public ISwdCameraDevice VideoOutput { get; private set; }

    /// <summary>
    /// Gets the identifier for this camera. Identical to that of the underlying RTSP-related
    /// device instance.
    /// </summary>
    public string Id => InputDevice.Id;

    /// <summary>
    /// Returns whether or not camera is open -- ready to serve RTSP inputs and stream
    /// frames to the client.
    /// </summary>
    public bool IsOpen => _open && VideoOutput.IsOpen;

    /// <summary>
    /// Returns whether or not camera is streaming -- ready to publish frames to webcam's
    /// API (if present) and the service's streaming service.
    /// </summary>
    public bool IsStreaming => _videoStreamer.IsStreaming;

    /// <summary>
    /// A <c>RemovalRequest</c> event is emitted when the output device is being removed or
    /// the input has been a dummy camera for too long, to suggest that this instance be
    /// disposed and a new one created.
    /// </summary>
    public event EventHandler<RemovalSource>? RemovalRequest;

    /// <summary>
    /// Initialises a new <c>SoftCamera</c> class instance.
    /// </summary>
    /// <param name="telemetryHandler">An <c>IEventTelemetryHandler</c> instance.</param>
    /// <param name="inputDevice">An <c>IDevice</c> instance.</param>
    /// <param name="videoOutput">An <c>ISwdCameraDevice</c> instance.</param>
    /// <param name="videoStreamer">An <c>IVideoStreamer</c> instance.</param>
    /// <param name="audioStreamer">An <c>IAudioStreamer</c> instance.</param>
    /// <param name="ownerCt">The owner's cancellation token.</param>
    public SoftCamera(IEventTelemetryHandler telemetryHandler, IDevice inputDevice, ISwdCameraDevice videoOutput,
        IVideoStreamer videoStreamer, IAudioStreamer audioStreamer, CancellationToken ownerCt)
    {
        _logger = LogFactory.CreateLogger<SoftCamera>();
        _telemetryHandler = telemetryHandler ?? throw new ArgumentNullException(nameof(telemetryHandler));
        InputDevice = inputDevice ?? throw new ArgumentNullException(nameof(inputDevice));
        VideoOutput = videoOutput ?? throw new ArgumentNullException(nameof(videoOutput));
        _videoStreamer = videoStreamer ?? throw new ArgumentNullException(nameof(videoStreamer));
        _audioStreamer = audioStreamer ?? throw new ArgumentNullException(nameof(audioStreamer));
        _commandManager = new ThrottleCommandManager();
        _ownerCt = ownerCt;
    }

    
    /// <summary>Replaces device instance injected in constructor.</summary>
    /// <param name="device">A <c>IDevice</c> instance.</param>
    public void ReplaceInputDevice(IDevice device, IPAddress ipAddress)
    {
        // Id is taken from InputDevice, so swapping in another identity would silently change this
        // camera's Id.
        if (device.Id != InputDevice.Id)
            throw new ArgumentException("Device Id must equal current input device id.", nameof(device));
        if (ipAddress.Equals(IPAddress.None))
        {
            // Dummy camera's IP Address == IPAddress.None. Won't use, since stream will be invalid.
            _logger.LogDebug($"Blocked attempt to replace {nameof(SoftCamera)}({{DeviceId}}) video input with {nameof(IpDummyCamera)}.", device.Id);
            return;
        }

        // The property is swapped before the streamer, so the next heartbeat pass already queries
        // the new device.
        InputDevice = device;
        _videoStreamer.ReplaceInputDevice(device.Id, ipAddress);
        // Back to MinValue, so the next loop pass counts the hourly heartbeat as overdue.
        ResetHeartbeatTimestamps();
        _logger.LogInformation($"{nameof(SoftCamera)}({{DeviceId}}) video input replaced with newly discovered device (IP={{IpAddress}}).", device.Id, ipAddress);
    }

    /// <summary>
    /// Starts, or opens, the camera. No action is taken if method is
    /// called a second time.
    /// </summary>
    public void Open()
    {
        // A repeat call returns here, so handlers are never attached twice.
        if (_open) return;
        _open = true;

        // Each frame is pushed to the webcam at the frame's own width and height.
        _videoStreamer.FrameReceived += (_, f) => VideoOutput.PushFrame(f.CurrentSegment(), f.Width, f.Height);

        // Handlers are attached before VideoOutput.Open, so events raised once it opens find them
        // in place.
        VideoOutput.Removing += VideoOutput_Removing;
        VideoOutput.StreamStateChanged += VideoOutput_StreamStateChanged;
        VideoOutput.AutoZoomChanged += VideoOutput_AutoZoomChanged;
        VideoOutput.PanChanged += VideoOutput_PanChanged;
        VideoOutput.TiltChanged += VideoOutput_TiltChanged;
        VideoOutput.ZoomChanged += VideoOutput_ZoomChanged;
        VideoOutput.XuReceive += VideoOutput_XuReceive;

        VideoOutput.Open();

        // Linked to the owner's token, so either the owner or Dispose stops the loop.
        _heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
        // Fire-and-forget; if the token is already cancelled, Task.Run never starts the loop.
        _ = Task.Run(() => HeartbeatLoop(_heartbeatCts.Token), _heartbeatCts.Token);
    }

    /// <summary>
    /// Driver marks removal of the output device, as opposed to Service for a stale dummy input.
    /// </summary>
    private void VideoOutput_Removing(object? sender, EventArgs a)
        => RemovalRequest?.Invoke(this, RemovalSource.Driver);

    private void VideoOutput_StreamStateChanged(object? a, StreamInfo streamInfo)
    {
        _logger.LogInformation($"SoftCamera({{DeviceId}}) state change '{{StreamState}}' request received.", Id, streamInfo);

        // Any state other than Started stops both video and output level sampling.
        if (streamInfo.State == StreamState.Started)
        {
            // Runs off the event thread because it makes blocking device calls; streaming starts
            // without waiting for it.
            _ = Task.Run(UpdateFramingState);
            StartStream(streamInfo.Width, streamInfo.Height);
            return;
        }
        StopStream();
    }

    /// <summary>
    /// Pushes the camera's current auto-zoom and pan, tilt and zoom to the webcam; each value is
    /// set only when its read succeeds, otherwise the driver keeps its previous one.
    /// </summary>
    private void UpdateFramingState()
    {
        var fm = InputDevice.GetFramingModeSync(_logger, _ownerCt);
        if (fm.IsSuccess)
            VideoOutput.SetAutoZoom(fm.Value != SdkModels.FramingMode.Disabled);

        var sf = InputDevice.GetSupportedFeaturesSync(_logger, _ownerCt);
        var pan = InputDevice.GetPanSync(_logger, _ownerCt);
        if (pan.IsSuccess)
            VideoOutput.SetPan(pan.Value.ToSwdPan(sf));
        var tilt = InputDevice.GetTiltSync(_logger, _ownerCt);
        if (tilt.IsSuccess)
            VideoOutput.SetTilt(tilt.Value.ToSwdTilt(sf));
        var zoom = InputDevice.GetZoomSync(_logger, _ownerCt);
        if (zoom.IsSuccess)
            VideoOutput.SetZoom(zoom.Value.ToSwdZoom(sf));
    }

    private void StartStream(uint width, uint height)
    {
        _videoStreamer.StartStream(width, height);
        // Output levels are sampled only while the webcam streams; StopStream ends the sampling.
        _audioStreamer.StartOutputLevelSampler(Config.SpeakerVolumeSampleRate, Config.SpeakerVolumeSampleSize,
            ReportAudioOutputLevel);
    }

    private void StopStream()
    {
        _videoStreamer.StopStream();
        _audioStreamer.StopOutputLevelSampler();
    }
    
    /// <summary>
    /// Uses the owner's token rather than the heartbeat token, so reporting stops only when the
    /// owner cancels.
    /// </summary>
    private async Task<SdkModels.Result> ReportAudioOutputLevel(double[] samples)
    {
        var res = await InputDevice.ReportAudioOutputLevel(Config.SpeakerVolumeSampleRate, samples, _ownerCt);
        return res;
    }

    private void VideoOutput_AutoZoomChanged(object? a, bool autoZoom)
    {
        if (Config.UserPTZEnabled)
        {
            if (_lastFramingValue is not {} fm)
            {
                _logger.LogDebug($"SoftCamera({{DeviceId}}) set AutoZoom={{AutoZoomEnabled}} request ignored. Camera framing mode is unknown.", Id, autoZoom);
            }
            else
            {
                // The logged mode is the last auto-framing mode, or Speaker when none has been
                // seen.
                SdkModels.FramingMode newFm = autoZoom ? _lastAzFramingValue ?? SdkModels.FramingMode.Speaker : SdkModels.FramingMode.Disabled;
                _logger.LogDebug($"SoftCamera({{DeviceId}}) set AutoZoom={{AutoZoomEnabled}} request ignored. Not setting framing mode '{{FramingMode}}'.", Id, autoZoom, newFm);
            }
        }
    }

    private void VideoOutput_PanChanged(object? a, SwdPan pan)
    {
        // Null means the request is dropped; otherwise the features are handed to the setter.
        if (GetPtzSupported(nameof(InputDevice.SetPan), pan.Value) is not {} support) return;
        _commandManager.ExecuteCommand(async () =>
        {
            await InputDevice.SetPanAndLogResult(_logger, nameof(SoftCamera), pan, support, _ownerCt);
        }, nameof(InputDevice.SetPan));
    }

    private void VideoOutput_TiltChanged(object? a, SwdTilt tilt)
    {
        if (GetPtzSupported(nameof(InputDevice.SetTilt), tilt.Value) is not {} support) return;
        
        _commandManager.ExecuteCommand(async () =>
        {
            await InputDevice.SetTiltAndLogResult(_logger, nameof(SoftCamera), tilt, support, _ownerCt);
        }, nameof(InputDevice.SetTilt));
    }

    private void VideoOutput_ZoomChanged(object? a, SwdZoom zoom)
    {
        if (GetPtzSupported(nameof(InputDevice.SetZoom), zoom.Value) is not {} support) return;

        _commandManager.ExecuteCommand(async () =>
        {
            await InputDevice.SetZoomAndLogResult(_logger, nameof(SoftCamera), zoom, support, _ownerCt);
        }, nameof(InputDevice.SetZoom));
    }

    /// <summary>
    /// A PTZ request passes only when user PTZ is enabled in config, the framing mode is known and
    /// Disabled, and the last supported features include PTZ. Returns those features, or null to
    /// drop the request.
    /// </summary>
    private SdkModels.SupportedFeatures? GetPtzSupported(string function, double value)
    {
        if (!Config.UserPTZEnabled) return null; // ignore
        
        if (_lastFramingValue is not {} fm)
        {
            _logger.LogDebug(
                $"{nameof(SoftCamera)}({{DeviceId}}) {{Funtion}} {{Value}} request ignored. Camera framing mode is unknown.",
                Id, function,
                value);
            return null; // Indicate this cam op should be ignored.
        }

        // Manual PTZ is allowed only while the camera's own framing is Disabled.
        if (fm != SdkModels.FramingMode.Disabled)
        {
            _logger.LogDebug(
                $"{nameof(SoftCamera)}({{DeviceId}}) {{Funtion}} {{Value}} request ignored. Camera framing mode is '{{FramingMode}}'.",
                Id, function,
                value, _lastFramingValue);
            return null; // Indicate this cam op should be ignored.
        }

        if (_lastSupportedFeatures?.Ptz is null)
        {
            _logger.LogDebug(
                $"{nameof(SoftCamera)}({{DeviceId}}) {{Funtion}} {{Value}} request ignored. Camera PTZ not supported'.",
                Id, function,
                value);
            return null; // Indicate this cam op should be ignored.
        }

        return _lastSupportedFeatures;
    }

    private void VideoOutput_XuReceive(object? a, DriverXu driverXu)
    {
        // Handled off the driver's event thread because the camera round trip is awaited; it is
        // cancelled with the owner's token.
        _ = Task.Run(async () =>
        {
            if (driverXu.XuGuid != SUPPORTED_XU_GUID)
            {
                VideoOutput.SendXuReply(new XuReply(driverXu.Id, SwdCamera.Models.DriverStatus.NotImplemented));
                return;
            }
            
            if (driverXu.Operation == XuOperation.Set)
            {
                // The cast keeps only the low 8 bits of Property; Data is taken as non-null for
                // Set requests.
                var result = await InputDevice.SetXuVerified(driverXu.XuGuid, (byte)driverXu.Property,
                    driverXu.Data!, _ownerCt);

                // Result already logged by camera driver when verify request is denied.
                if (!result.IsSuccess)
                    _logger.LogDebug($"{nameof(SoftCamera)}({{DeviceId}}) set {{XU}} failed. {{StatusCode}}: {{Message}}", Id, driverXu,
                        result.StatusCode, result.Message);
                
                // The reply carries the request's Id and is sent on failure too, with the camera's
                // status converted for the driver.
                VideoOutput.SendXuReply(new XuReply(driverXu.Id, result.StatusCode.ToDriverStatus()));
            }
            else
            {
                var result = await InputDevice.GetXuVerified(driverXu.XuGuid, (byte)driverXu.Property, _ownerCt);

                // Result already logged by camera driver when verify request is denied.
                if (!result.IsSuccess)
                    _logger.LogDebug($"{nameof(SoftCamera)}({{DeviceId}}) get {{XU}} failed. {{StatusCode}}: {{Message}}", Id, driverXu,
                        result.StatusCode, result.Message);
                
                // The Get reply carries result.Value even when the call failed.
                VideoOutput.SendXuReply(new XuReply(driverXu.Id, result.StatusCode.ToDriverStatus(), result.Value));
            }
        }, _ownerCt);
    }

    private async Task HeartbeatLoop(CancellationToken ct)
    {
        // Tags this loop's async log context with the camera Id.
        AsyncId.Set(Id + "_HB_Loop");

        ResetHeartbeatTimestamps();
        while (!ct.IsCancellationRequested)
        {
            // Runs on every pass, about once a second plus the time the device calls take.
            RemoveStaleDummyCameraIfRequired();
            await GetFramingModeFromCameraAndUpdateDriver(ct);
            if (DateTime.UtcNow.Subtract(_lastOneHourHeartBeat) > TimeSpan.FromHours(1))
                _lastOneHourHeartBeat = DateTime.UtcNow;
            // Cancellation during the delay ends the loop by throwing OperationCanceledException,
            // which nothing awaits.
            await Task.Delay(TimeSpan.FromSeconds(1), ct);
        }
    }
    
    private void ResetHeartbeatTimestamps()
    {
        _lastOneHourHeartBeat = DateTime.MinValue;
    }

    /// <summary>
    /// The config value is compared in milliseconds against the streamer's input age; for example,
    /// 300000 is five minutes. The check repeats every pass, so RemovalRequest can fire again and
    /// again until the instance is disposed.
    /// </summary>
    private void RemoveStaleDummyCameraIfRequired()
    {
        if (InputDevice.IsDummyCamera() && _videoStreamer.InputDeviceAge.TotalMilliseconds >= Config.RemoveSoftDeviceOnCamUnavailable)
        {
            // In v3: When the dummy camera has been present for some minutes, remove device.
            RemovalRequest?.Invoke(this, RemovalSource.Service);
        }
    }

    /// <summary>
    /// Acts only when the framing mode changes. A failed read leaves all cached state untouched,
    /// and the first successful read always differs from null.
    /// </summary>
    private async Task GetFramingModeFromCameraAndUpdateDriver(CancellationToken ct)
    {
        var framingResult = await InputDevice.GetFramingMode(ct);
        if(!framingResult.IsSuccess) return;
        if (framingResult.Value! != _lastFramingValue)
        {
            _logger.LogInformation($"{nameof(SoftCamera)}({{DeviceId}}) framing mode is '{{FramingMode}}'.", Id, framingResult.Value!);

            // The first mode seen is the baseline; telemetry is sent only for a change between two
            // known modes.
            if (_lastFramingValue is not null)
            {
                var fw = await InputDevice.GetFirmwareVersion(ct);
                _telemetryHandler.Handle(Models.Notification.FramingChanged.Create(InputDevice, fw.Value!, _lastFramingValue.Value, framingResult.Value));
            }

            // Cached before the features are read, so a failed features read is not retried until
            // the framing mode changes again.
            _lastFramingValue = framingResult.Value!;
            var supportedFeaturesResult = await InputDevice.GetSupportedFeatures(ct);

            // Do not proceed (but be prepared to do so in the future if desired).
            if (!supportedFeaturesResult.IsSuccess)
            {
                _logger.LogWarning($"{nameof(SoftCamera)}({{DeviceId}}) failed to get supported features. {{ErrorType}}: {{ErrorMessage}}",
                    Id, supportedFeaturesResult.Error.GetType().Name, supportedFeaturesResult.Message);
                return;
            }

            _lastSupportedFeatures = supportedFeaturesResult.Value;

            // Assume AutoZoom support if PTZ data missing (avoid stuck SpeakerTrack on PTZ-only cams).
            bool autoZoom = framingResult.Value! != SdkModels.FramingMode.Disabled || _lastSupportedFeatures.Ptz is null;

            // For example, Disabled with PTZ data present gives false, and the zoom branch runs.
            if (autoZoom)
            {
                // GetZoom will provide stale values until sw update becomes active. It
                // can be annoying (think Gallery view + SpeakerTrack). Current code forgoes this adjustment.
                _lastAzFramingValue = framingResult.Value!;
                VideoOutput.SetAutoZoom(true);
            }
            else
            {
                // On leaving auto-zoom the webcam gets the camera's current zoom. If that read
                // fails, the driver keeps auto-zoom on until the next framing change.
                var getZoomResult = await InputDevice.GetZoom(ct);

                // Do not proceed (but be prepared to do so in the future if desired).
                if (getZoomResult.IsSuccess)
                {
                    VideoOutput.SetAutoZoom(false);
                    VideoOutput.SetZoom(getZoomResult.Value!.ToSwdZoom(_lastSupportedFeatures));
                }
            }
        }
    }

    /// <summary>Releases resources used by instance: stops the heartbeat loop
    /// and then also releases the resources associated with the instances passed into its
    /// constructor.</summary>
    public void Dispose()
    {
        // Cancel must come before Dispose, because cancelling a disposed source throws
        // ObjectDisposedException.
        _heartbeatCts?.Cancel();
        _heartbeatCts?.Dispose();
        VideoOutput.Dispose();
        _videoStreamer.Dispose();
        _audioStreamer.Dispose();
    }
}
