/*
 * Reads the volume level, mute state and peak meter value of the default render endpoint through
 * Windows Core Audio COM interfaces, and samples the highest peak across all active render
 * endpoints at a fixed rate. The constructor only sets up three Lazy values. On first use they
 * enumerate devices and activate per-device interfaces, and the results are kept for the life of
 * the object, so devices added or removed later are not seen. Most failed COM calls are turned
 * into exceptions by Marshal.GetExceptionForHR, logged as warnings and mapped to null, an empty
 * list or 0, except for two peak-meter error codes that are thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using RalroTia.AudioStreaming.AudioPeakMeterTypes;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using Obrotec.Logging;
using RalroTia.Exceptions;

namespace RalroTia.AudioStreaming
{
    /// <summary>
    /// Queries audio endpoints for peak values, volume and mute state.
    /// </summary>
    public class AudioEndpoint : IAudioEndpoint
    {
        /// <summary>
        /// Passed by ref to IMMDevice.Activate, which a readonly field would not allow outside a
        /// static constructor.
        /// </summary>
        private static Guid IID_IAudioMeterInformation = typeof(IAudioMeterInformation).GUID;
        private static Guid IID_IAudioEndpointVolume = typeof(IAudioEndpointVolume).GUID;

        private readonly ILogger<AudioEndpoint> _logger;

        /// <summary>
        /// A failed default-endpoint lookup caches null, so every later default query yields 0 or
        /// false without retrying the lookup.
        /// </summary>
        private readonly Lazy<IMMDevice> _defaultAudioEndpoint;
        private readonly Lazy<List<IMMDevice>> _activeAudioEndpoints;
        /// <summary>
        /// Built from _activeAudioEndpoints on first use, so reading it also enumerates the active
        /// devices; endpoints whose volume interface cannot be activated are left out.
        /// </summary>
        private readonly Lazy<List<AudioEndpointInterface>> _audioEndpointInterfaces;

        public AudioEndpoint()
        {
            _logger = LogFactory.CreateLogger<AudioEndpoint>();

            _defaultAudioEndpoint = new Lazy<IMMDevice>(
                () =>
                {
                    return AudioEndpoint.GetDefaultAudioEndpoint(_logger);
                });

            _activeAudioEndpoints = new Lazy<List<IMMDevice>>(
                () =>
                {
                    return AudioEndpoint.GetAudioEndpoints(_logger, DEVICE_STATE.ACTIVE);
                });

            _audioEndpointInterfaces = new Lazy<List<AudioEndpointInterface>>(
                () =>
                {
                    return AudioEndpoint.GetAudioEndpointInterfaces(_logger, _activeAudioEndpoints.Value);
                });
        }

        public double GetDefaultMasterVolume()
        {
            // Activates a new IAudioEndpointVolume on each call; a null endpoint or failed
            // activation gives 0, otherwise the scalar level read from the device.
            return AudioEndpoint.GetMasterVolume(
                AudioEndpoint.GetAudioEndpointVolumeInterface(_logger, _defaultAudioEndpoint.Value));
        }

        public bool GetDefaultMute()
        {
            // False when the default endpoint or its volume interface is unavailable.
            return AudioEndpoint.GetMute(
                AudioEndpoint.GetAudioEndpointVolumeInterface(_logger, _defaultAudioEndpoint.Value));
        }

        public double GetDefaultPeakValue()
        {
            // Reads the default endpoint only, unlike SamplePeakValue which takes the maximum over
            // all active endpoints; it may throw AudioEndpointException for the two rethrown error
            // codes.
            return AudioEndpoint.GetPeakValue(_logger,
                AudioEndpoint.GetAudioMeterInformationInterface(_logger, _defaultAudioEndpoint.Value));
        }

        public int GetInterfaceCount()
        {
            return _audioEndpointInterfaces.Value.Count;
        }

        public int GetInterfaceWithHwPeakMeterCount()
        {
            // Counts endpoints whose QueryHardwareSupport flags include PeakMeter, out of those
            // counted by GetInterfaceCount.
            return _audioEndpointInterfaces.Value.Where(e => e.HardwareSupportFlags.HasFlag(EndpointHardwareSupport.PeakMeter)).Count();
        }

        public async Task<IList<double>> SamplePeakValue(int sampleRate, int sampleSize, CancellationToken ct = default)
        {
            // The upper bound keeps the period at 10 ms or more (TicksPerSecond / 100); a
            // sampleSize of zero or less returns an empty list.
            if (sampleRate < 1 || sampleRate > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(sampleRate), "Must be in range 1 to 100");
            }

            var samples = new List<double>();
            // Cancellation is checked before each sample and returns what was gathered so far;
            // cancellation during the delay instead throws TaskCanceledException from Task.Delay.
            for (int i = 0; i < sampleSize && !ct.IsCancellationRequested; i++)
            {
                // The target is TicksPerSecond / sampleRate ticks ahead, and the remaining ticks are
                // divided by TicksPerMillisecond to get the delay. Example: sampleRate 10 gives a target
                // 1000000 ticks ahead. If sampling took 20000 ticks, the delay is round(980000 / 10000) = 98.
                var sampleTimeTargetTicks = DateTime.UtcNow.Ticks + (TimeSpan.TicksPerSecond / sampleRate);

                samples.Add(GetJointPeakValue());

                var sleepMs = (int)Math.Round((sampleTimeTargetTicks - DateTime.UtcNow.Ticks) / (float)TimeSpan.TicksPerMillisecond);
                // If sampling overran the period, the rounded delay is zero or negative and the
                // next sample starts at once, so sampleRate is an upper limit on the rate.
                if (sleepMs > 0)
                {
                    await Task.Delay(sleepMs, ct);
                }
            }

            return samples;
        }

        private static IMMDevice GetDefaultAudioEndpoint(ILogger<AudioEndpoint> logger)
        {
            // Uses Render flow with the Multimedia role, and a new enumerator is created for each
            // lookup.
            var deviceEnumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
            var ex = Marshal.GetExceptionForHR(deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.Render, ERole.Multimedia, out var audioEndpoint));
            if (ex != null)
            {
                logger.LogWarning("MMDeviceEnumerator.GetDefaultAudioEndpoint(ERole.Multimedia) failed: {ErrorMessage}", ex.Message);
                return null;
            }

            return audioEndpoint;
        }

        private static List<IMMDevice> GetAudioEndpoints(ILogger<AudioEndpoint> logger, DEVICE_STATE deviceState)
        {
            // Only Render endpoints in the given state are enumerated; a failure before the item
            // loop yields an empty list rather than an exception.
            var deviceEnumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
            var ex = Marshal.GetExceptionForHR(deviceEnumerator
                .EnumAudioEndpoints(
                    EDataFlow.Render,
                    deviceState,
                    out var audioEndpointCollection));
            if (ex != null)
            {
                logger.LogWarning("MMDeviceEnumerator.EnumAudioEndpoints() failed: {ErrorMessage}", ex.Message);
                return new List<IMMDevice>();
            }

            ex = Marshal.GetExceptionForHR(audioEndpointCollection
                .GetCount(out var audioEndpointCount));
            if (ex != null)
            {
                logger.LogWarning("MMDeviceCollection.GetCount() failed: {ErrorMessage}", ex.Message);
                return new List<IMMDevice>();
            }

            var audioEndpoints = new List<IMMDevice>();
            for (uint itemNo = 0; itemNo < audioEndpointCount; itemNo++)
            {
                // A failing or null item is skipped, so the result may be shorter than the
                // reported count.
                ex = Marshal.GetExceptionForHR(audioEndpointCollection
                    .Item(itemNo, out var audioEndpoint));
                if (ex != null)
                {
                    logger.LogWarning("MMDeviceCollection.Item({ItemNumber}) failed: {ErrorMessage}", itemNo, ex.Message);
                }
                else if (audioEndpoint != null)
                {
                    audioEndpoints.Add(audioEndpoint);
                }
            }

            return audioEndpoints;
        }

        private static List<AudioEndpointInterface> GetAudioEndpointInterfaces(ILogger<AudioEndpoint> logger, IList<IMMDevice> audioEndpoints)
        {
            return audioEndpoints
                .Select(e => GetAudioEndpointInterface(logger, e))
                .Where(e => e != null)
                .Select(e => e)
                .ToList();
        }

        private static AudioEndpointInterface GetAudioEndpointInterface(ILogger<AudioEndpoint> logger, IMMDevice audioEndpoint)
        {
            var audioEndpointVolume = GetAudioEndpointVolumeInterface(logger, audioEndpoint);
            // Without a volume interface the endpoint is dropped entirely, even if its meter
            // interface could be activated.
            if (audioEndpointVolume == null)
            {
                return null;
            }

            audioEndpointVolume.QueryHardwareSupport(out var hardwareSupportFlags);
            var hardwareSupport = (EndpointHardwareSupport)hardwareSupportFlags;

            // May be null; such entries stay in the list but are skipped by GetJointPeakValue.
            var audioMeterInformation = GetAudioMeterInformationInterface(logger, audioEndpoint);

            return new AudioEndpointInterface(hardwareSupport, audioEndpointVolume, audioMeterInformation);
        }

        private static IAudioEndpointVolume GetAudioEndpointVolumeInterface(ILogger<AudioEndpoint> logger, IMMDevice audioEndpoint)
        {
            if (audioEndpoint == null)
            {
                return null;
            }

            // Activation uses CLSCTX.ALL with no activation parameters; a failing HRESULT becomes
            // an exception object that is logged, not thrown.
            var ex = Marshal.GetExceptionForHR(audioEndpoint.Activate(ref IID_IAudioEndpointVolume, CLSCTX.ALL, IntPtr.Zero, out var pObject));
            if (ex != null)
            {
                logger.LogWarning("MMDevice.Activate(IID_IAudioEndpointVolume) failed: {ErrorMessage}", ex.Message);
                return null;
            }

            return (IAudioEndpointVolume)pObject;
        }

        private static IAudioMeterInformation GetAudioMeterInformationInterface(ILogger<AudioEndpoint> logger, IMMDevice audioEndpoint)
        {
            if (audioEndpoint == null)
            {
                return null;
            }

            var ex = Marshal.GetExceptionForHR(audioEndpoint.Activate(ref IID_IAudioMeterInformation, CLSCTX.ALL, IntPtr.Zero, out var pObject));
            if (ex != null)
            {
                logger.LogWarning("MMDevice.Activate(IID_IAudioMeterInformation) failed: {ErrorMessage}", ex.Message);
                return null;
            }

            return (IAudioMeterInformation)pObject;
        }

        private static double GetMasterVolume(IAudioEndpointVolume endpointVolume)
        {
            if (endpointVolume == null)
            {
                // An unavailable interface returns 0, the same value a real zero level would give.
                return 0;
            }

            endpointVolume.GetMasterVolumeLevelScalar(out var level);
            return level;
        }

        private static bool GetMute(IAudioEndpointVolume endpointVolume)
        {
            return endpointVolume == null ? false : endpointVolume.GetMute();
        }

        private double GetJointPeakValue()
        {
            // Endpoints without a meter and muted ones are left out, the rest are read in parallel
            // and the largest peak wins; with none left, DefaultIfEmpty gives 0. Example: unmuted
            // endpoints reading 0.2 and 0.7 give 0.7. An AudioEndpointException from one read
            // surfaces wrapped in an AggregateException by PLINQ.
            return _audioEndpointInterfaces.Value
                .Where(i => i.MeterInformation != null && !GetMute(i.EndpointVolume))
                .AsParallel()
                .Select(i => GetPeakValue(_logger, i.MeterInformation))
                .DefaultIfEmpty(0)
                .Max();
        }

        private static double GetPeakValue(ILogger<AudioEndpoint> logger, IAudioMeterInformation meterInformation)
        {
            if (meterInformation == null)
            {
                return 0;
            }

            var hr = meterInformation.GetPeakValue(out var peakValue);
            var ex = Marshal.GetExceptionForHR(hr);
            if (ex != null)
            {
                var errorCode = (uint)hr;
                // These two codes escape as AudioEndpointException carrying the HRESULT; every
                // other failure is logged with the code in hex and returns 0.
                if (errorCode == 0x8007001Fu ||
                    errorCode == 0x80070651u)
                {
                    throw new AudioEndpointException($"{nameof(IAudioMeterInformation)}.{nameof(IAudioMeterInformation.GetPeakValue)}", hr, ex);
                }

                logger.LogWarning("IAudioMeterInformation.GetPeakValue() failed with code {ErrorCode}. {ErrorMessage}",
                    $"0x{hr:X}", ex.Message);
                return 0;
            }

            return peakValue;
        }
    }
}
