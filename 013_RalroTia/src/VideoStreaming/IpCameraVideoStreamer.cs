/*
 * Supplies video frames for one input device, preferring a live RTSP connection and falling back
 * to looping JPEG frames while that connection is down. StartStream launches a background loop
 * under a cancellation source linked to the owner token. Each pass tries RTSP; when that returns
 * without cancellation, it starts a JPEG task if none is running, waits a reconnect delay and
 * retries. Both sources raise the same FrameReceived event, and the JPEG loop ends once
 * IsConnectedToInputDevice turns true. StopStream cancels and waits for the loop, and Dispose
 * calls it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Threading;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Utils;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using RtspClientSharp;
using RtspClientSharp.RawFrames;
using RtspClientSharp.RawFrames.Video;

namespace RalroTia.VideoStreaming
{
    public sealed class IpCameraVideoStreamer : IVideoStreamer, IDisposable
    {
        public const int JPEG_STREAM_FPS = 30;
        /// <summary>
        /// TicksPerSecond is 10,000,000, so 10,000,000 / 30 gives 333,333 ticks, about 33.3 ms
        /// between JPEG frames.
        /// </summary>
        private const long JPEG_TICK_DELAY = TimeSpan.TicksPerSecond / JPEG_STREAM_FPS;

        private readonly ILogger<IpCameraVideoStreamer> _logger = LogFactory.CreateLogger<IpCameraVideoStreamer>();
        private readonly IRtspClientFactory _rtspClientFactory;
        private readonly IJpegVideoFrameLoader _jpegFrameLoader;
        private readonly string _inputDeviceId;
        private readonly CancellationToken _ownerCt;
        /// <summary>
        /// Serializes StartStream and StopStream so only one loop task and one cancellation source
        /// exist at a time.
        /// </summary>
        private readonly object _streamStateLock = new object();

        /// <summary>
        /// Reset by the constructor and by ReplaceInputDevice; InputDeviceAge measures from it to
        /// choose the JPEG fallback type.
        /// </summary>
        private DateTime _inputDeviceAdded;
        private CancellationTokenSource _streamCts;
        private Task _streamTask;
        private Task _jpegStreamTask;

        public IPAddress InputIpAddress { get; private set; }
        public TimeSpan InputDeviceAge => DateTime.UtcNow.Subtract(_inputDeviceAdded);

        /// <summary>
        /// A faulted, cancelled or finished loop task counts as not streaming, so StartStream may
        /// launch a new one.
        /// </summary>
        public bool IsStreaming => _streamTask != null && !_streamTask.IsCompleted;
        public bool IsConnectedToInputDevice { get; private set; }
        private bool IsJpegStreaming => _jpegStreamTask != null && !_jpegStreamTask.IsCompleted;

        public event EventHandler<VideoFrame> FrameReceived;

        public IpCameraVideoStreamer(
            IRtspClientFactory rtspClientFactory,
            IJpegVideoFrameLoader jpegFrameLoader,
            string inputDeviceId,
            IPAddress inputIpAddress,
            CancellationToken ownerCt)
        {
            _rtspClientFactory = rtspClientFactory;
            _jpegFrameLoader = jpegFrameLoader;
            _inputDeviceId = !string.IsNullOrEmpty(inputDeviceId) ? inputDeviceId : throw new ArgumentException("Argument cannot be null or empty.", nameof(inputDeviceId));
            _ownerCt = ownerCt;
            _inputDeviceAdded = DateTime.UtcNow;
            InputIpAddress = inputIpAddress ?? throw new ArgumentNullException(nameof(inputIpAddress));
        }

        /// <summary>
        /// Only the address can change; the id must match exactly. The new address is used on the
        /// next RTSP attempt, because StreamRtsp reads InputIpAddress on every pass, and the age
        /// reset makes the fallback show BaseConnecting again.
        /// </summary>
        public void ReplaceInputDevice(string inputDeviceId, IPAddress inputIpAddress)
        {
            if (inputDeviceId != _inputDeviceId)
            {
                throw new ArgumentException("Must equal current input device id.", nameof(inputDeviceId));
            }
            if (inputIpAddress.Equals(IPAddress.None))
            {
                throw new ArgumentException("Must not be IPAddress.None.", nameof(inputIpAddress));
            }

            _logger.LogDebug("Changing {DeviceId} input IP from {FromIpAddress} to {ToIpAddress}.", 
                _inputDeviceId, InputIpAddress, inputIpAddress);
            _inputDeviceAdded = DateTime.UtcNow;
            InputIpAddress = inputIpAddress;
        }

        public void StartStream(uint width, uint height)
        {
            lock (_streamStateLock)
            {
                _logger.LogDebug("{DeviceId} stream start requested.", _inputDeviceId);

                if (IsStreaming)
                {
                    _logger.LogWarning("{DeviceId} stream already started.", _inputDeviceId);
                    return;
                }

                // A source can remain from a loop that ended without StopStream; cancelling it
                // also ends any JPEG task still bound to its token before it is replaced.
                _streamCts?.Cancel();
                _streamCts?.Dispose();
                _streamCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
                _streamTask = Task.Run(() => Stream(width, height, _streamCts.Token), _streamCts.Token);
            }
        }

        public void StopStream()
        {
            lock (_streamStateLock)
            {
                // Null means never started or already stopped, so repeated calls and Dispose after
                // StopStream do nothing.
                if (_streamCts is null)
                {
                    return;
                }

                _logger.LogDebug("{DeviceId} stream stop requested.", _inputDeviceId);

                try
                {
                    if (!_streamCts.IsCancellationRequested)
                    {
                        _streamCts.Cancel();
                    }
                    // The loop usually ends through a cancelled Task.Delay, so Wait throws an
                    // AggregateException, which the catch below logs.
                    _streamTask?.Wait();
                }
                catch (Exception ex)
                {
                    ErrorHandler.LogException(_logger, ex, $"{_inputDeviceId} stream");
                }

                _logger.LogInformation("{DeviceId} stream stopped (IP={IdAddress}).", _inputDeviceId, InputIpAddress);

                // Disposed only after the wait, so the loop never observes a disposed token.
                _streamCts.Dispose();
                _streamCts = null;
            }
        }

        private async Task Stream(uint width, uint height, CancellationToken ct)
        {
            AsyncId.Set($"{_inputDeviceId}_VideoStream");

            while (!ct.IsCancellationRequested)
            {
                await StreamRtsp(width, height, ct);

                // Reached when RTSP was skipped, failed or ended; the IsJpegStreaming check keeps
                // at most one JPEG task started by this loop.
                if (!ct.IsCancellationRequested && !IsJpegStreaming)
                {
                    // For example, if the config value were 60000, a device added 10 s ago gets
                    // BaseConnecting and one added 2 minutes ago gets Disconnected.
                    var jpegType = GetJpegSourceType(InputDeviceAge);
                    _jpegStreamTask = Task.Run(() => StreamJpeg(jpegType, width, height, ct), ct);
                }

                // Throws on cancellation, which ends the loop rather than starting another pass.
                await Task.Delay(Config.StreamReconnectDelay, ct);
            }
        }

        private async Task StreamRtsp(uint width, uint height, CancellationToken ct)
        {
            AsyncId.Set($"{_inputDeviceId}_RtspStream");

            // Without a factory or with IPAddress.None, RTSP is skipped and the caller goes
            // straight to the JPEG fallback.
            if (_rtspClientFactory == null || InputIpAddress.Equals(IPAddress.None))
            {
                _logger.LogDebug("{DeviceId} RTSP not connected: IP address not provided.", _inputDeviceId);
                return;
            }

            try
            {
                using var client = _rtspClientFactory.CreateRtspClient(InputIpAddress, width, height);
                await client.ConnectAsync(ct);

                var rtspUri = client.ConnectionParameters?.ConnectionUri;
                _logger.LogInformation("{DeviceId} RTSP connected: {RtspUri}", _inputDeviceId, rtspUri);
                
                // Set only after a successful connect; the JPEG loop checks it on each iteration
                // and stops.
                IsConnectedToInputDevice = true;
                // Each RTSP frame is wrapped with the requested width and height; the handler
                // lives only as long as this client, which is disposed at the end of the try.
                client.FrameReceived += (sender, frame) => FrameReceived?.Invoke(sender, new VideoFrame(frame, width, height));

                await client.ReceiveAsync(ct);
                _logger.LogDebug("{DeviceId} RTSP stream stopped.", _inputDeviceId);
            }
            catch (Exception ex)
            {
                // Errors, cancellation included, are logged and swallowed so the outer loop can
                // fall back and retry.
                ErrorHandler.LogException(_logger, ex, $"{_inputDeviceId} RTSP stream");
            }
            finally
            {
                // Cleared on every exit so a new JPEG fallback can run until RTSP reconnects.
                IsConnectedToInputDevice = false;
            }
        }

        private void StreamJpeg(JpegFileSourceType jpegType, uint width, uint height, CancellationToken ct)
        {
            AsyncId.Set($"{_inputDeviceId}_JpegStream");

            try
            {
                var frames = _jpegFrameLoader.GetFrames(jpegType, width, height);
                uint frameIndex = 0;
                long jpegStreamNextTickTime = DateTime.UtcNow.Ticks;

                _logger.LogInformation(
                    "{DeviceId} JPEG stream started: Type={JpegType}, Width={Width}, Height={Height}, Frames={FramesCount}.",
                    _inputDeviceId, jpegType, width, height, frames.Length);

                // WaitOne waits until the next tick, clamped at zero, and returns true on
                // cancellation; e.g. a tick 200,000 ticks ahead waits 20 ms. The first pass waits
                // 0 because the tick starts at now, and an empty frame set never enters the loop.
                while (frames.Length > 0 && !ct.WaitHandle.WaitOne(Math.Max(0, (int)((jpegStreamNextTickTime - DateTime.UtcNow.Ticks) / TimeSpan.TicksPerMillisecond))) && !IsConnectedToInputDevice)
                {
                    // Attempting targeted fixed fps on the stream
                    jpegStreamNextTickTime = DateTime.UtcNow.Ticks + JPEG_TICK_DELAY;

                    // Send the next JPEG frame
                    var frame = new RawJpegFrame(DateTime.UtcNow, frames[frameIndex++ % frames.Length]);
                    // The modulo cycles frames, e.g. with 3 frames the indices go 0, 1, 2, 0. The
                    // next tick is set before this event is raised, so handler time counts toward
                    // the 33 ms interval.
                    FrameReceived?.Invoke(this, new VideoFrame(frame, width, height));
                }

                _logger.LogDebug("{DeviceId} JPEG stream stopped.", _inputDeviceId);
            }
            catch (Exception ex)
            {
                ErrorHandler.LogException(_logger, ex, $"{_inputDeviceId} JPEG stream");
            }
        }

        /// <summary>
        /// Compares the device age in milliseconds with the configured threshold: younger devices
        /// get BaseConnecting, older ones Disconnected.
        /// </summary>
        private static JpegFileSourceType GetJpegSourceType(TimeSpan inputDeviceAge) =>
            inputDeviceAge.TotalMilliseconds < Config.RemoveSoftDeviceOnCamUnavailable 
            ? JpegFileSourceType.BaseConnecting 
            : JpegFileSourceType.Disconnected;

        /// <summary>
        /// Only stops the stream; StopStream makes repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            _logger.LogDebug("{DeviceId} IpCameraVideoStreamer dispose requested.", _inputDeviceId);
            StopStream();
        }
    }
}
