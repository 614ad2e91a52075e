// Stand-in for the camera vendor's device SDK (Obrotec.Sdk.Models): results, status codes and
// camera data types.
using System;
using System.Collections.Generic;

namespace Obrotec.Sdk.Models
{
    public enum StatusCode
    {
        OK = 0,
        GENERIC_ERROR = 1,
        ILLEGAL_ARGUMENT_ERROR = 2,
        FEATURE_NOT_SUPPORTED = 3,
        TIMEOUT_ERROR = 4,
        UNAVAILABLE = 5,
        INTERNAL_ERROR = 6,
    }

    public class Result
    {
        public StatusCode StatusCode { get; protected init; }
        public string Message { get; protected init; } = "";
        public Exception Error { get; protected init; }
        public bool IsSuccess => StatusCode == StatusCode.OK;

        public static Result Ok() => new() { StatusCode = StatusCode.OK };
        public static Result Fail(StatusCode code, string message) => new() { StatusCode = code, Message = message, Error = new Exception(message) };
        public static Result Unavailable(string message) => Fail(StatusCode.UNAVAILABLE, message);
        public static Result NotSupported(string message) => Fail(StatusCode.FEATURE_NOT_SUPPORTED, message);
        public static Result InternalError(Exception ex) => new() { StatusCode = StatusCode.INTERNAL_ERROR, Message = ex.Message, Error = ex };
    }

    public class Result<T> : Result
    {
        public T Value { get; private init; }

        public T GetValueOrThrow() => IsSuccess ? Value : throw (Error ?? new InvalidOperationException(Message));

        public static Result<T> Ok(T value) => new() { StatusCode = StatusCode.OK, Value = value };
        public static new Result<T> Fail(StatusCode code, string message) => new() { StatusCode = code, Message = message, Error = new Exception(message) };
        public static new Result<T> Unavailable(string message) => Fail(StatusCode.UNAVAILABLE, message);
        public static new Result<T> NotSupported(string message) => Fail(StatusCode.FEATURE_NOT_SUPPORTED, message);
        public static new Result<T> InternalError(Exception ex) => new() { StatusCode = StatusCode.INTERNAL_ERROR, Message = ex.Message, Error = ex };
    }

    public enum FramingMode
    {
        Disabled = 0,
        FramingOff = Disabled,
        Speaker = 1,
        GeniusFraming = 2,
        DirectorMode = 3,
    }

    public enum ConnectionType
    {
        Unknown = 0,
        Usb = 1,
        Ip = 2,
    }

    public enum FirmwareChannel
    {
        Release = 0,
        Stable = 1,
        ReleaseCandidate = 2,
        Beta = 3,
        Partner = 4,
    }

    public enum FileSource
    {
        Unknown = 0,
        Local = 1,
        Download = 2,
    }

    public enum FirmwareStringFormat
    {
        Plain = 0,
        ApHash1Name1 = 1,
    }

    /// <summary>major.minor.patch with an optional -prerelease and +metadata.</summary>
    public record SemanticVersion(int Major, int Minor, int Patch, string Prerelease = "", string Metadata = "")
    {
        public SemanticVersion WithoutPrereleaseOrMetadata() => this with { Prerelease = "", Metadata = "" };

        public static SemanticVersion Parse(string text)
        {
            var metaSplit = text.Split('+', 2);
            var preSplit = metaSplit[0].Split('-', 2);
            var parts = preSplit[0].Split('.');
            return new SemanticVersion(int.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 0, parts.Length > 2 ? int.Parse(parts[2]) : 0,
                preSplit.Length > 1 ? preSplit[1] : "", metaSplit.Length > 1 ? metaSplit[1] : "");
        }

        public override string ToString() =>
            $"{Major}.{Minor}.{Patch}" + (Prerelease.Length > 0 ? "-" + Prerelease : "") + (Metadata.Length > 0 ? "+" + Metadata : "");
    }

    public class FirmwareVersion
    {
        public SemanticVersion MainDevice { get; init; }
        public SemanticVersion SubDevice { get; init; }
        public string Name { get; init; } = "";

        public string ToString(FirmwareStringFormat format) => format switch
        {
            FirmwareStringFormat.ApHash1Name1 => SubDevice is null ? $"{MainDevice} ({Name})" : $"{MainDevice}/{SubDevice} ({Name})",
            _ => (SubDevice ?? MainDevice).ToString(),
        };

        public override string ToString() => ToString(FirmwareStringFormat.Plain);
    }

    public record Interval(double Min, double Max)
    {
        /// <summary>Maps a value linearly from one interval onto another.</summary>
        public static double Remap(double value, Interval from, Interval to) =>
            from.Max == from.Min ? to.Min : to.Min + (value - from.Min) * (to.Max - to.Min) / (from.Max - from.Min);
    }

    public class Ptz
    {
        public Interval Pan { get; init; }
        public Interval Tilt { get; init; }
        public Interval Zoom { get; init; }
    }

    public class SupportedFeatures
    {
        public Ptz Ptz { get; init; }
    }

    public class StreamStatus
    {
        public bool Active { get; init; }
    }

    public class StreamStatusContainer
    {
        public IList<StreamStatus> Statuses { get; init; }
    }

    public class CameraStatus
    {
        public string Serial { get; init; } = "";
        public bool Connected { get; init; }
    }
}
