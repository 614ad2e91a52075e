using System;
using System.Net;
using Obrotec.Sdk;

namespace RalroTia.Models
{
    /// <summary>
    /// An IP camera (or its placeholder) with the address its stream is read from.
    /// </summary>
    public interface IIpCameraDevice
    {
        string Id { get; }
        IDevice Device { get; }
        IPAddress IpAddress { get; }
    }

    public enum VideoCodec
    {
        MJPEG = 0,
        H264 = 1,
    }

    public enum SoftwareUpdateChannel
    {
        GA = 0,
        Stable = 1,
        RC = 2,
        Beta = 3,
        Partner = 4,
    }

    /// <summary>
    /// Camera features switched on camera connect, applied in ascending order of value.
    /// </summary>
    [Flags]
    public enum CameraFeatureToggle
    {
        None = 0,
        GeniusFramingOff = 1,
        GeniusFramingOn = 2,
        DirectorOff = 4,
        DirectorOn = 8,
    }
}
