using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalroTia.Logging;
using RalroTia.Utils;
using Obrotec.Logging;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;

namespace RalroTia.AudioStreaming
{
    public interface IAudioStreamer : IDisposable
    {
        bool IsOutputLevelSampling { get; }
        void StartOutputLevelSampler(int sampleRate, int sampleSize, Func<double[], Task<Result>> reportOutputLevel);
        void StopOutputLevelSampler();
    }

    /// <summary>
    /// Samples the host's speaker output level and hands each batch of samples to the camera, one
    /// sampler per camera.
    /// </summary>
    public sealed class AudioStreamer : IAudioStreamer
    {
        private static readonly TimeSpan MetricsLogInterval = TimeSpan.FromMinutes(1);

        private readonly ILogger _logger;
        private readonly string _deviceId;
        private readonly CancellationToken _ownerCt;
        private readonly IAudioEndpoint _audioEndpoint;
        private readonly object _samplerLock = new();
        private CancellationTokenSource _samplerCts;
        private Task _samplerTask;

        public bool IsOutputLevelSampling => _samplerTask != null && !_samplerTask.IsCompleted;

        public AudioStreamer(string deviceId, CancellationToken ownerCt, IAudioEndpoint audioEndpoint = null)
        {
            _logger = LogFactory.CreateLogger<AudioStreamer>();
            _deviceId = deviceId;
            _ownerCt = ownerCt;
            _audioEndpoint = audioEndpoint ?? new AudioEndpoint();
        }

        public void StartOutputLevelSampler(int sampleRate, int sampleSize, Func<double[], Task<Result>> reportOutputLevel)
        {
            lock (_samplerLock)
            {
                if (IsOutputLevelSampling)
                    return;

                _samplerCts?.Dispose();
                _samplerCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
                var ct = _samplerCts.Token;
                _samplerTask = Task.Run(() => Sample(sampleRate, sampleSize, reportOutputLevel, ct), ct);
            }
        }

        public void StopOutputLevelSampler()
        {
            lock (_samplerLock)
            {
                if (_samplerCts is null)
                    return;

                _samplerCts.Cancel();
                try
                {
                    _samplerTask?.Wait();
                }
                catch (Exception ex) when (ex is AggregateException { InnerException: OperationCanceledException } or OperationCanceledException)
                {
                }
                _samplerCts.Dispose();
                _samplerCts = null;
                _samplerTask = null;
            }
        }

        private async Task Sample(int sampleRate, int sampleSize, Func<double[], Task<Result>> reportOutputLevel, CancellationToken ct)
        {
            AsyncId.Set($"{_deviceId}_AudioSampler");
            using var metrics = new AudioSamplerMetrics();
            try
            {
                metrics.Start(_audioEndpoint.GetInterfaceCount(), _audioEndpoint.GetInterfaceWithHwPeakMeterCount());
                _logger.LogDebug("{DeviceId} output level sampler started (Interfaces={InterfaceCount}, HwPeakMeters={HwPeakMeterCount}).",
                    _deviceId, metrics.AllInterfaceCount, metrics.HwPeakMeterInterfaceCount);

                while (!ct.IsCancellationRequested)
                {
                    var samples = await _audioEndpoint.SamplePeakValue(sampleRate, sampleSize, ct);
                    if (samples.Count == 0)
                        continue;

                    metrics.Collect(samples);
                    var result = await reportOutputLevel(samples.ToArray());
                    if (!result.IsSuccess)
                        _logger.LogDebug("{DeviceId} output level report failed. {StatusCode}: {Message}", _deviceId, result.StatusCode, result.Message);

                    if (metrics.Elapsed >= MetricsLogInterval)
                    {
                        _logger.LogDebug("{DeviceId} output level: Samples={SampleCount}, Max={SampleMax:F3}, Mean={SampleMean:F3}, PrevMinuteMean={PrevMinuteMean:F3}.",
                            _deviceId, metrics.SampleCount, metrics.SampleMax, metrics.SampleMean, metrics.PrevMinuteMean);
                        metrics.Start(metrics.AllInterfaceCount, metrics.HwPeakMeterInterfaceCount);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                ErrorHandler.LogException(_logger, ex, $"{_deviceId} output level sampler");
            }
            _logger.LogDebug("{DeviceId} output level sampler stopped.", _deviceId);
        }

        public void Dispose()
        {
            StopOutputLevelSampler();
        }
    }
}
