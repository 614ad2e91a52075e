using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalroTia.Api.Cameras;
using RalroTia.AudioStreaming;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Telemetry;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;

using SdkModels = Obrotec.Sdk.Models;

namespace RalroTia.Cameras;

/// <summary>
/// Class <c>UsbCamera</c> models a device that already has a webcam component, for example
/// a camera whose firmware supports the expected XUs.
/// </summary>
public sealed class UsbCamera : IDisposable
{
    private readonly ILogger _logger;
    private readonly IEventTelemetryHandler _telemetryHandler;
    private readonly IDevice _device;
    private readonly IAudioStreamer _audioStreamer;
    private readonly CancellationToken _ownerCt;

    /// <summary>
    /// Set once by Open and never cleared.
    /// </summary>
    private bool _open;
    private CancellationTokenSource? _heartbeatCts;
    private SdkModels.FramingMode? _lastFramingValue;
    /// <summary>
    /// Start at MinValue in the loop, so the five-minute block runs on the first pass.
    /// </summary>
    private DateTime _lastFiveMinuteHeartBeat;
    private DateTime _lastOneHourHeartBeat;
    
    /// <summary>
    /// Holds the running subscription, so a new one starts only after the previous one has
    /// completed.
    /// </summary>
    private Task? _streamStatusSubscription;

    /// <summary>
    /// Gets the identifier for this camera. Identical to that of the underlying
    /// device instance.
    /// </summary>
    public string Id => _device.Id;

    /// <summary>
    /// Gets or sets camera streaming status. Maintained from the camera's stream status
    /// subscription.
    /// </summary>
    public CameraStreamState StreamState { get; set; }

    /// <summary>
    /// Initialises a new <c>UsbCamera</c> class instance.
    /// <param name="device">The underlying <c>IDevice</c> instance.</param>
    /// </summary>
    public UsbCamera(IEventTelemetryHandler telemetryHandler,IDevice device, IAudioStreamer audioStreamer, 
                    CancellationToken ownerCt)
    {
        _logger = LogFactory.CreateLogger<UsbCamera>();
        _telemetryHandler = telemetryHandler ?? throw new ArgumentNullException(nameof(telemetryHandler));
        _device = device ?? throw new ArgumentNullException(nameof(device));
        // Stays Unknown until a stream status reports active or inactive.
        StreamState = CameraStreamState.Unknown;
        _audioStreamer = audioStreamer ?? throw new ArgumentNullException(nameof(audioStreamer));
        _ownerCt = ownerCt;
    }

    /// <summary>
    /// Starts, or opens, the camera. No action is taken if method is
    /// called a second or subsequent time. I.e, it is "open" at this stage.
    /// </summary>
    public void Open()
    {
        if (_open) return;
        _open = true;

        _heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
        _ = Task.Run(() => HeartbeatLoop(_heartbeatCts.Token), _heartbeatCts.Token);
    }
    
    private async Task HeartbeatLoop(CancellationToken ct)
    {
        AsyncId.Set(Id + "_HB_Loop");

        _lastFiveMinuteHeartBeat = DateTime.MinValue;
        _lastOneHourHeartBeat = DateTime.MinValue;
        while (!ct.IsCancellationRequested)
        {
            await GetFramingModeAndSendTelemetry(ct);
            // The loop ticks every 10 seconds, so this block runs on the first pass and then about
            // every five minutes.
            if (DateTime.UtcNow.Subtract(_lastFiveMinuteHeartBeat) > TimeSpan.FromMinutes(5))
            {
                _lastFiveMinuteHeartBeat = DateTime.UtcNow;
                // Only cameras with DOA subscribe, and only while the output level sampler is not
                // already running.
                if (_device.IsUsbCameraWithDoa() && !_audioStreamer.IsOutputLevelSampling)
                {
                    // Do not overlap subscriptions. Overlapping subs blocks subscription loop on camera.
                    if (_streamStatusSubscription?.IsCompleted ?? true)
                        _streamStatusSubscription = Task.Run(() => SubscribeToStreamStatus(ct), ct);
                }
            }
            if (DateTime.UtcNow.Subtract(_lastOneHourHeartBeat) > TimeSpan.FromHours(1))
                _lastOneHourHeartBeat = DateTime.UtcNow;
            // Cancellation during the delay ends the loop by throwing, as in SoftCamera.
            await Task.Delay(TimeSpan.FromSeconds(10), ct);
        }
    }
    
    /// <summary>
    /// The first mode seen is the baseline; telemetry is sent only for a change between two known
    /// modes.
    /// </summary>
    private async Task GetFramingModeAndSendTelemetry(CancellationToken ct)
    {
        _logger.LogTrace("GetFramingModeAndSendTelemetry");
        var framingResult = await _device.GetFramingMode(ct);
        if(!framingResult.IsSuccess) return;
        if (framingResult.Value! != _lastFramingValue)
        {
            _logger.LogDebug($"{nameof(UsbCamera)}({{DeviceId}}) framing mode is '{{FramingMode}}'.", Id, framingResult.Value!);
            if (_lastFramingValue is not null)
            {
                var fw = await _device.GetFirmwareVersion(ct);
                
                _telemetryHandler.Handle(Models.Notification.FramingChanged.Create(_device, fw.Value!, _lastFramingValue.Value, framingResult.Value));
            }

            _lastFramingValue = framingResult.Value!;
        }
    }
    
    /// <summary>
    /// Ends when the stream ends, is cancelled or throws; any of these completes the task so a
    /// later five-minute check can subscribe again.
    /// </summary>
    private async Task SubscribeToStreamStatus(CancellationToken ct)
    {
        // Ideally, we'd subscribe to an event that indicates an audio stream has started or stopped. However,
        // not all cams support this. We have to parse and check the status property of each stream instead.
        try
        {
            IAsyncEnumerable<StreamStatusContainer> subscription;
            
            var resp = await _device.GetStreamStatus(ct);
            // Without a status the sampler is started anyway and StreamState is left as it was.
            if (!resp.IsSuccess)
            {
                StartOutputLevelSampler();
                return;
            }
            // Make sure that we start an output level sampler if we've subscribed during a stream.
            if (resp.Value!.Statuses?.Any(s => s.Active) ?? false)
                OnStreamStarted();

            subscription = _device.SubscribeToStreamStatusChange(ct);
            
            // Statuses[0] = Audio stream, Statuses[1] = Video stream. Note that this is from a V2 camera.
            await foreach (var statusContainer in subscription)
            {
                // Any active stream counts as started; only all-inactive or null Statuses count as
                // stopped. For example, inactive audio with active video means started.
                if (statusContainer.Statuses?.Any(s => s.Active) ?? false)
                    OnStreamStarted();
                else
                    OnStreamStopped();
            }
        }
        catch (OperationCanceledException){ }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(UsbCamera)}({{DeviceId}}) stream status subscription failed.", Id);
        }
    }

    /// <summary>
    /// Called for every status message with an active stream, so the sampler is started repeatedly
    /// while streams stay active.
    /// </summary>
    private void OnStreamStarted()
    {
        _logger.LogDebug($"{nameof(UsbCamera)}({{DeviceId}}) stream start detected.", Id);
        StreamState = CameraStreamState.Started;
        StartOutputLevelSampler();
    }

    private void OnStreamStopped()
    {
        _logger.LogDebug($"{nameof(UsbCamera)}({{DeviceId}}) stream stop detected.", Id);
        StreamState = CameraStreamState.Stopped;
        _audioStreamer.StopOutputLevelSampler();
    }

    private void StartOutputLevelSampler()
    {
        _audioStreamer.StartOutputLevelSampler(Config.SpeakerVolumeSampleRate, Config.SpeakerVolumeSampleSize,
            ReportAudioOutputLevel);
    }
    
    private async Task<Result> ReportAudioOutputLevel(double[] samples)
    {
        var res = await _device.ReportAudioOutputLevel(Config.SpeakerVolumeSampleRate, samples, _ownerCt);
        return res;
    }

    /// <summary>Stops and releases the camera's resources.</summary>
    public void Dispose()
    {
        // Cancel before Dispose, as in SoftCamera. The heartbeat token also ends the stream status
        // subscription; _device is not disposed here.
        _heartbeatCts?.Cancel();
        _heartbeatCts?.Dispose();
        _audioStreamer.Dispose();
    }
}
