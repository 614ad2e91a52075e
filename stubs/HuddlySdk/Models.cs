// Stands in for the camera SDK's result and model types (Huddly.Sdk.Models).
using System;
using System.Collections.Generic;
using Semver;

namespace Huddly.Sdk.Models
{
    public enum Manufacturer
    {
        Unknown = 0,
        Huddly = 1,
    }

    public enum ConnectionState
    {
        Disconnected = 0,
        Connected = 1,
    }

    public enum FramingMode
    {
        Manual = 0,
        GeniusFraming = 1,
        GalleryView = 2,
        Focus = 3,
        Director = 4,
        SpeakerFraming = 5,
    }

    public enum FirmwareStringFormat
    {
        MajorMinorPatchPrerelease = 0,
        FullPacketIdAndDescription = 1,
    }

    /// <summary>Outcome of a device call; Message tells why it failed.</summary>
    public class Result
    {
        public bool IsSuccess { get; protected set; }
        public string Message { get; protected set; } = "";

        public static Result Ok() => new Result { IsSuccess = true };
        public static Result Fail(string message) => new Result { IsSuccess = false, Message = message };
        public static Result<T> Ok<T>(T value) => new Result<T>(true, value, "");
        public static Result<T> Fail<T>(string message) => new Result<T>(false, default, message);
    }

    public class Result<T> : Result
    {
        public Result(bool isSuccess, T value, string message)
        {
            IsSuccess = isSuccess;
            Value = value;
            Message = message;
        }

        public T Value { get; }

        public T GetValueOrThrow()
        {
            if (!IsSuccess)
            {
                throw new InvalidOperationException(Message);
            }
            return Value;
        }
    }

    /// <summary>Version of the camera's main processor and, on two-chip cameras, its sub device.</summary>
    public class FirmwareVersion
    {
        public FirmwareVersion(SemVersion mainDevice, SemVersion subDevice = null)
        {
            MainDevice = mainDevice;
            SubDevice = subDevice;
        }

        public SemVersion MainDevice { get; }
        public SemVersion SubDevice { get; }

        public static FirmwareVersion Parse(string main, string sub = null) =>
            new FirmwareVersion(SemVersion.Parse(main, SemVersionStyles.Any),
                                string.IsNullOrEmpty(sub) ? null : SemVersion.Parse(sub, SemVersionStyles.Any));

        public string ToString(FirmwareStringFormat format)
        {
            SemVersion main = format == FirmwareStringFormat.MajorMinorPatchPrerelease ? MainDevice.WithoutMetadata() : MainDevice;
            return main.ToString();
        }

        public override string ToString() => ToString(FirmwareStringFormat.FullPacketIdAndDescription);
    }

    public class SupportedFeatures
    {
        public List<FramingMode> Framing { get; set; } = new List<FramingMode>();
    }

    public class DeviceConnectionChangeEventArgs : EventArgs
    {
        public DeviceConnectionChangeEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }
}

namespace Huddly.Sdk.Extensions
{
    public static class UsbAdapterDeviceExtensions
    {
        /// <summary>Firmware of the USB adapter itself, not of the camera behind it.</summary>
        public static System.Threading.Tasks.Task<Models.Result<Models.FirmwareVersion>> GetUsbAdapterFwVersion(this Devices.UsbAdapterDevice device) =>
            device.GetFirmwareVersion();
    }
}
