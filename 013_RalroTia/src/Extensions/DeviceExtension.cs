/*
 * Extends SDK devices with type checks, verified PTZ and Xu calls, soft-device identity strings,
 * clock correction and blocking wrappers around async queries. The PTZ setters take values on the
 * application's Swd scale and convert them through PtzExtension using the device's
 * SupportedFeatures. They then pass through private Verified helpers, which turn dummy,
 * unsupported or non-IP cases into Result codes, and log the outcome. The Sync methods block the
 * calling thread on the SDK task and catch every exception. They log it through ErrorHandler and
 * return null, an empty list or an InternalError result instead.
 */
using RalroTia.Models;
using RalroTia.SwdCamera.Models;
using RalroTia.VideoStreaming;
using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace RalroTia.Extensions
{
    public static class DeviceExtension
    {

        /// <summary>
        /// Matches the SDK's IpCameraDevice and the multi-camera device. The SDK type is fully
        /// qualified because RalroTia.Models, also imported, has its own IpCameraDevice, which
        /// ToIpCameraDevice uses.
        /// </summary>
        public static bool IsFalconIpDevice(this IDevice device) =>
                (device is Obrotec.Sdk.Devices.IpCameraDevice or IpMultiCameraDevice) == true;

        public static bool IsDummyCamera(this IDevice device) => device is IpDummyCamera;

        /// <summary>
        /// A device whose model is IpMultiCamera is excluded even when it implements IUsbDevice, so
        /// it is never classed as a USB camera.
        /// </summary>
        public static bool IsUsbCamera(this IDevice device) => device is IUsbDevice && device.Model != Obrotec.Device.Model.DeviceModel.IpMultiCamera;

        /// <summary>
        /// Same model exclusion as IsUsbCamera, but only UsbAdapterDevice instances qualify.
        /// </summary>
        public static bool IsUsbCameraWithDoa(this IDevice device) => device is UsbAdapterDevice && device.Model != Obrotec.Device.Model.DeviceModel.IpMultiCamera;

        /// <summary>
        /// True for the dummy placeholder too, so callers must still expect the Unavailable results
        /// the Verified helpers give a dummy camera.
        /// </summary>
        public static bool IsSupportedIpCamera(this IDevice device) => device.IsFalconIpDevice() || device.IsDummyCamera();

        /// <summary>
        /// Non-IP devices, and IP devices without an address, yield IPAddress.None rather than
        /// null, so the result can be compared or logged without a null check.
        /// </summary>
        public static IPAddress IpAddress(this IDevice device) => (device as IIpDevice)?.IpAddress ?? IPAddress.None;

        public static async Task SetPanAndLogResult(this IDevice device, ILogger logger, string context, SwdPan pan, SupportedFeatures supportedFeatures, CancellationToken ct)
        {
            // Null when the features carry no Ptz block; SetPanVerified then answers NotSupported
            // without calling the device.
            double? sdkPan = pan.ToSdkPan(supportedFeatures);

            // Failures come back as a Result and are only logged, so this method completes
            // normally even when the camera rejects the value.
            var res = await device.SetPanVerified(sdkPan, ct);
            // nameof yields the bare member name, so the log's Function field reads SetPan.
            LogSetPtzResult(logger, res, context, device.Id, nameof(IDevice.SetPan), pan.Value, sdkPan);
        }

        public static async Task SetTiltAndLogResult(this IDevice device, ILogger logger, string context, SwdTilt tilt, SupportedFeatures supportedFeatures, CancellationToken ct)
        {
            // Same conversion and null handling as for pan.
            double? sdkTilt = tilt.ToSdkTilt(supportedFeatures);
            var res = await device.SetTiltVerified(sdkTilt, ct);
            LogSetPtzResult(logger, res, context, device.Id, nameof(IDevice.SetTilt), tilt.Value, sdkTilt);
        }

        public static async Task SetZoomAndLogResult(this IDevice device, ILogger logger, string context, SwdZoom zoom, SupportedFeatures supportedFeatures, CancellationToken ct)
        {
            // Same conversion and null handling as for pan.
            double? sdkZoom = zoom.ToSdkZoom(supportedFeatures);

            var res = await device.SetZoomVerified(sdkZoom, ct);
            LogSetPtzResult(logger, res, context, device.Id, nameof(IDevice.SetZoom), zoom.Value, sdkZoom);
        }

        /// <summary>
        /// Both outcomes are logged at Debug level, with the Swd value shown beside the converted
        /// SDK value so range mapping can be checked. The failure line adds the Result's status
        /// code and message.
        /// </summary>
        private static void LogSetPtzResult(ILogger logger, Result result, string deviceContext, string deviceId, string function, int swdValue, double? sdkValue)
        {
            if (result.IsSuccess)
            {
                logger.LogDebug("{Device}({DeviceId}) {Function} {SdkValue} (swd={SwdValue}) success.", deviceContext, deviceId, function, sdkValue, swdValue);
            }
            else
            {
                logger.LogDebug("{Device}({DeviceId}) {Function} {SdkValue} (swd={SwdValue}) failed. {StatusCode}: {StatusMessage}"
                               , deviceContext, deviceId, function, sdkValue, swdValue, result.StatusCode, result.Message);
            }
        }

        private static async Task<Result> SetPanVerified(this IDevice device, double? pan, CancellationToken ct)
        {
            // The dummy check comes first, so a placeholder camera reports Unavailable even when
            // pan is null, and no call ever reaches it.
            if (device is IpDummyCamera) return Result.Unavailable("IP camera not ready.");
            if (!pan.HasValue) return Result.NotSupported("Pan not supported.");

            // Only IIpDevice is driven here; USB and other devices get NotSupported naming their
            // runtime type.
            return device is IIpDevice ip
                    ? await ip.SetPan(pan.Value, ct)
                    : Result.NotSupported($"{device.GetType().Name} not supported.");
        }

        private static async Task<Result> SetTiltVerified(this IDevice device, double? tilt, CancellationToken ct)
        {
            // Same order of checks as SetPanVerified.
            if (device is IpDummyCamera) return Result.Unavailable("IP camera not ready.");
            if (!tilt.HasValue) return Result.NotSupported("Tilt not supported.");

            return device is IIpDevice ip
                ? await ip.SetTilt(tilt.Value, ct)
                : Result.NotSupported($"{device.GetType().Name} not supported.");
        }

        private static async Task<Result> SetZoomVerified(this IDevice device, double? zoom, CancellationToken ct)
        {
            // Same order of checks as SetPanVerified.
            if (device is IpDummyCamera) return Result.Unavailable("IP camera not ready.");
            if (!zoom.HasValue) return Result.NotSupported("Zoom not supported.");

            return device is IIpDevice ip
                ? await ip.SetZoom(zoom.Value, ct)
                : Result.NotSupported($"{device.GetType().Name} not supported.");
        }

        /// <summary>
        /// Reads an Xu control from an IP camera. A dummy camera gives Unavailable and a non-IP
        /// device gives NotSupported, both without touching the device.
        /// </summary>
        public static async Task<Result<byte[]>> GetXuVerified(
            this IDevice device,
            Guid xuGuid,
            uint control,
            CancellationToken ct = default
        )
        {
            if (device is IpDummyCamera) return Result<byte[]>.Unavailable("IP camera not ready.");
            return device is IIpDevice ip
                    ? await ip.GetXu(xuGuid, control, ct)
                    : Result<byte[]>.NotSupported($"{device.GetType().Name} not supported.");
        }

        public static async Task<Result> SetXuVerified(
            this IDevice device,
            Guid xuGuid,
            uint control,
            byte[] payload,
            CancellationToken ct = default
        )
        {
            if (device is IpDummyCamera) return Result.Unavailable("IP camera not ready.");
            // A non-IP device yields Unavailable here, not NotSupported as in GetXuVerified, so
            // callers branching on the status code see different codes for reads and writes.
            return device is IIpDevice ip
                    ? await ip.SetXu(xuGuid, control, payload, ct)
                    : Result.Unavailable($"{device.GetType().Name} not supported.");
        }

        /// <summary>
        /// Delegates to the application's own IpCameraDevice model, not the SDK type of the same
        /// name.
        /// </summary>
        public static IIpCameraDevice ToIpCameraDevice(this IDevice device) => Models.IpCameraDevice.FromDevice(device);

        public static string SoftDeviceEnumerator(this IDevice device)
        {
            // X4 formats each id as four uppercase hex digits, zero padded: vid 0x12 and pid 0xAB
            // give Vid_0012&Pid_00AB.
            var (vid, pid) = device.Model.GetVidPid();
            return $"Vid_{vid:X4}&Pid_{pid:X4}";
        }

        public static string SoftDeviceInstanceId(this IDevice device)
        {
            // A null or blank serial becomes "_", so the id never has an empty segment. Other
            // serials are trimmed: model IpCamera with serial " A1 " gives Obrotec&IpCamera&A1.
            var serial = string.IsNullOrWhiteSpace(device.Serial) ? "_" : device.Serial.Trim();
            return $"Obrotec&{device.Model}&{serial}";
        }

        //try to mimic real falcons for now
        public static string SoftDeviceHardwareId(this IDevice device)
        {
            // The verbatim string keeps the backslash literal, giving SWD\VID_0012&PID_00AB for
            // the ids above; unlike the enumerator, VID and PID are uppercase.
            var (vid, pid) = device.Model.GetVidPid();
            return $@"SWD\VID_{vid:X4}&PID_{pid:X4}";
        }

        //original is device.Model.ToString(), but new Service portal puts a Obrotec in front.
        public static string SoftDeviceName(this IDevice device) => device.Model == Obrotec.Device.Model.DeviceModel.IpCamera
                                                                        ? "Obrotec IP Camera"
                                                                        : $"Obrotec {device.Model}";


        /// <summary>
        /// Sets the device clock to the host's UTC time only when the drift's magnitude strictly
        /// exceeds maxOffset. With maxOffset 2 s, an offset of -3 s (device behind) gives 3000 &gt;
        /// 2000 and triggers a set, while exactly 2 s does not. A failed read reports zero offset
        /// and never triggers a set, and the SetTime result is ignored.
        /// </summary>
        public static async Task AdjustCameraTimeIfNeeded(this IDevice device, TimeSpan maxOffset, CancellationToken ct)
        {
            TimeSpan offset = await device.GetUtcDeviceTimeOffset( ct);
            if (Math.Abs(offset.TotalMilliseconds) > maxOffset.TotalMilliseconds)
            {
                await device.SetTime(DateTime.UtcNow, ct);
            }
        }

        public static async Task<TimeSpan> GetUtcDeviceTimeOffset(this IDevice device, CancellationToken ct)
        {
            var r = await device.GetTime(ct);
            // Positive means the device clock is ahead of the host. A failed read returns
            // TimeSpan.Zero, which looks the same as a perfectly synced clock.
            return r.IsSuccess ? r.Value.Subtract(DateTime.UtcNow) : TimeSpan.Zero;
        }

        /// <summary>
        /// Get firmware version synchronously (blocking call)
        /// </summary>
        /// <param name="device">The device to query</param>
        /// <param name="logger">Logger for error reporting</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Firmware version or null if failed</returns>
        public static FirmwareVersion GetFwVersionSync(this IDevice device, ILogger logger, CancellationToken ct)
        {
            try
            {
                // Blocks until the SDK task finishes; any exception it throws is caught below,
                // logged, and turned into a null return.
                var version = device.GetFirmwareVersion(ct).ConfigureAwait(false).GetAwaiter().GetResult();
                return version.Value;
            }
            catch (Exception ex)
            {
                Utils.ErrorHandler.LogException(logger, ex, nameof(GetFwVersionSync));
            }
            return null;
        }

        /// <summary>
        /// Get supported features synchronously (blocking call)
        /// </summary>
        /// <param name="device">The device to query</param>
        /// <param name="logger">Logger for error reporting</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Supported features or null if failed</returns>
        public static SupportedFeatures GetSupportedFeaturesSync(this IDevice device, ILogger logger, CancellationToken ct)
        {
            try
            {
                var features = device.GetSupportedFeatures(ct).GetAwaiter().GetResult();
                // GetValueOrThrow makes a failed Result throw, so both a failed query and an
                // exception end in the catch and a null return; callers must null-check.
                return features.GetValueOrThrow();
            }
            catch (Exception ex)
            {
                Utils.ErrorHandler.LogException(logger, ex, nameof(GetSupportedFeaturesSync));
            }
            return null;
        }

        /// <summary>
        /// Get framing mode synchronously (blocking call)
        /// </summary>
        /// <param name="device">The device to query</param>
        /// <param name="logger">Logger for error reporting</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Framing mode result</returns>
        public static Result<FramingMode> GetFramingModeSync(this IDevice device, ILogger logger, CancellationToken ct)
        {
            try
            {
                // A failed Result passes through unchanged and only thrown exceptions become
                // InternalError, so callers check IsSuccess either way.
                return device.GetFramingMode(ct).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Utils.ErrorHandler.LogException(logger, ex, nameof(GetFramingModeSync));
                return Result<FramingMode>.InternalError(ex);
            }
        }

        /// <summary>
        /// Get pan synchronously (blocking call)
        /// </summary>
        /// <param name="device">The device to query</param>
        /// <param name="logger">Logger for error reporting</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Pan value result</returns>
        public static Result<double> GetPanSync(this IDevice device, ILogger logger, CancellationToken ct)
        {
            try
            {
                // Same pattern as GetFramingModeSync: a failed Result is returned as is, and
                // exceptions become InternalError.
                return device.GetPan(ct).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Utils.ErrorHandler.LogException(logger, ex, nameof(GetPanSync));
                return Result<double>.InternalError(ex);
            }
        }

        /// <summary>
        /// Get tilt synchronously (blocking call)
        /// </summary>
        /// <param name="device">The device to query</param>
        /// <param name="logger">Logger for error reporting</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Tilt value result</returns>
        public static Result<double> GetTiltSync(this IDevice device, ILogger logger, CancellationToken ct)
        {
            try
            {
                return device.GetTilt(ct).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Utils.ErrorHandler.LogException(logger, ex, nameof(GetTiltSync));
                return Result<double>.InternalError(ex);
            }
        }

        /// <summary>
        /// Get zoom synchronously (blocking call)
        /// </summary>
        /// <param name="device">The device to query</param>
        /// <param name="logger">Logger for error reporting</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Zoom value result</returns>
        public static Result<double> GetZoomSync(this IDevice device, ILogger logger, CancellationToken ct)
        {
            try
            {
                return device.GetZoom(ct).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Utils.ErrorHandler.LogException(logger, ex, nameof(GetZoomSync));
                return Result<double>.InternalError(ex);
            }
        }

        /// <summary>
        /// Get connected cameras synchronously (blocking call)
        /// </summary>
        /// <param name="device">The IpMultiCameraDevice to query</param>
        /// <param name="logger">Logger for error reporting</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Connected cameras list or empty list if failed</returns>
        public static System.Collections.Generic.IList<CameraStatus> GetConnectedCamerasSync(this IpMultiCameraDevice device, ILogger logger, CancellationToken ct)
        {
            try
            {
                var cameras = device.GetConnectedCameras(ct).ConfigureAwait(false).GetAwaiter().GetResult();
                // A null list becomes an empty one, and the catch below also returns empty, so
                // callers cannot tell a failed query from no connected cameras.
                return cameras.Value ?? new System.Collections.Generic.List<CameraStatus>();
            }
            catch (Exception ex)
            {
                Utils.ErrorHandler.LogException(logger, ex, nameof(GetConnectedCamerasSync));
            }
            return new System.Collections.Generic.List<CameraStatus>();
        }
    }
}
