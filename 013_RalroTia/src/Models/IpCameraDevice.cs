/*
 * Wraps an SDK device together with its IP address and exposes the device's Id.
 */
using Obrotec.Sdk;
using Obrotec.Sdk.Extensions;
using System.Net;

namespace RalroTia.Models
{
    public record IpCameraDevice(IDevice Device, IPAddress IpAddress) : IIpCameraDevice
    {
        public string Id => Device.Id;

        public static IIpCameraDevice FromDevice(IDevice device)
        {
            if (device is IIpDevice ipDevice)
                return new IpCameraDevice(ipDevice, ipDevice.IpAddress);
            // A non-IIpDevice that is an IpDummyCamera gets IPAddress.None; any other device
            // throws ArgumentException.
            if (device is VideoStreaming.IpDummyCamera dummyIp)
                return new IpCameraDevice(dummyIp, IPAddress.None);
            throw new ArgumentException("Device is not an IpDevice.", nameof(device));
        }
    }
}
