/*
 * Converts pan, tilt and zoom between the device ranges read from SupportedFeatures.Ptz and the
 * fixed Min to Max ranges of the Swd value types, using Interval.Remap in both directions.
 */
using RalroTia.SwdCamera.Models;
using Obrotec.Sdk.Models;
using System.Runtime.CompilerServices;

namespace RalroTia.Extensions
{
    public static class PtzExtension
    {
        /// <summary>
        /// When the features or their Ptz block are missing, readings fall back to the Swd Default
        /// value instead of failing.
        /// </summary>
        public static SwdPan ToSwdPan(this double pan, SupportedFeatures supported) =>
            supported?.Ptz is Ptz ptz
                ? new SwdPan(Interval.Remap(pan, ptz.Pan, new Interval(SwdPan.Min.Value, SwdPan.Max.Value)))
                : SwdPan.Default;

        public static SwdTilt ToSwdTilt(this double tilt, SupportedFeatures supported) =>
            supported?.Ptz is Ptz ptz
                ? new SwdTilt(Interval.Remap(tilt, ptz.Tilt, new Interval(SwdTilt.Min.Value, SwdTilt.Max.Value)))
                : SwdTilt.Default;

        public static SwdZoom ToSwdZoom(this double zoom, SupportedFeatures supported) =>
            supported?.Ptz is Ptz ptz
                ? new SwdZoom(Interval.Remap(zoom, ptz.Zoom, new Interval(SwdZoom.Min.Value, SwdZoom.Max.Value)))
                : SwdZoom.Default;

        /// <summary>
        /// Returns null, not a default, when no Ptz ranges are known. The Set*AndLogResult methods
        /// in DeviceExtension then report NotSupported rather than move the camera.
        /// </summary>
        public static double? ToSdkPan(this SwdPan pan, SupportedFeatures supported) =>
            supported?.Ptz is Ptz ptz
                ? Interval.Remap(pan.Value, new Interval(SwdPan.Min.Value, SwdPan.Max.Value), ptz.Pan)
                : null;

        public static double? ToSdkTilt(this SwdTilt tilt, SupportedFeatures supported) =>
            supported?.Ptz is Ptz ptz
                ? Interval.Remap(tilt.Value, new Interval(SwdTilt.Min.Value, SwdTilt.Max.Value), ptz.Tilt)
                : null;

        public static double? ToSdkZoom(this SwdZoom zoom, SupportedFeatures supported) =>
            supported?.Ptz is Ptz ptz
                ? Interval.Remap(zoom.Value, new Interval(SwdZoom.Min.Value, SwdZoom.Max.Value), ptz.Zoom)
                : null;
    }
}
