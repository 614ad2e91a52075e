// Stand-in for the camera vendor's device SDK: host identity (Obrotec.AppHostId), Unix socket
// permissions (Obrotec.Sdk.GrpcUnixSocket) and the USB device proxy gRPC services
// (Obrotec.Device.Proxy.Usb.*), which here serve no methods, and their response-header interceptor.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Grpc.AspNetCore.Server.Model;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace Obrotec.AppHostId
{
    /// <summary>A hash of the machine name, stable across runs and not revealing it.</summary>
    public static class HostIdResolver
    {
        private static string _hostId;

        public static void Initialize(ILogger logger)
        {
            _hostId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)))[..16].ToLowerInvariant();
            logger?.LogDebug("Host id resolved.");
        }

        public static string GetHostId()
        {
            if (_hostId is null)
                Initialize(null);
            return _hostId;
        }
    }

    public static class HostInformation
    {
        public static string GetManufacturer() => ReadDmi("sys_vendor");
        public static string GetModel() => ReadDmi("product_name");

        private static string ReadDmi(string name)
        {
            try
            {
                var path = Path.Combine("/sys/class/dmi/id", name);
                return File.Exists(path) ? File.ReadAllText(path).Trim() : "Unknown";
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }
    }
}

namespace Obrotec.Sdk.GrpcUnixSocket
{
    public static class UnixSocketHelper
    {
        /// <summary>Lets every local user connect to the socket (rw for all).</summary>
        public static void SetSystemWidePermissionsToSocket(string path)
        {
            if (OperatingSystem.IsWindows() || !File.Exists(path))
                return;
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.OtherRead | UnixFileMode.OtherWrite);
        }
    }
}

namespace Obrotec.Device.Proxy.Usb.Discovery
{
    [BindServiceMethod(typeof(UsbDiscoveryGrpcServerV1), nameof(BindService))]
    public class UsbDiscoveryGrpcServerV1
    {
        public static void BindService(ServiceBinderBase binder, UsbDiscoveryGrpcServerV1 service) { }
    }
}

namespace Obrotec.Device.Proxy.Usb
{
    /// <summary>
    /// Adds a "server" response header (entry assembly name and version) to every unary call.
    /// </summary>
    public class GrpcServerHeaderInterceptor : Grpc.Core.Interceptors.Interceptor
    {
        private static readonly string ServerHeader = GetServerHeader();

        public override async System.Threading.Tasks.Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
        {
            await context.WriteResponseHeadersAsync(new Metadata { { "server", ServerHeader } });
            return await continuation(request, context);
        }

        private static string GetServerHeader()
        {
            var name = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
            return name is null ? "unknown" : $"{name.Name}/{name.Version}";
        }
    }

    [BindServiceMethod(typeof(UsbDeviceGrpcServerV1), nameof(BindService))]
    public class UsbDeviceGrpcServerV1
    {
        public static void BindService(ServiceBinderBase binder, UsbDeviceGrpcServerV1 service) { }
    }
}

namespace Obrotec.Device.Proxy.Usb.Transport
{
    [BindServiceMethod(typeof(HLinkProxyGrpcServerV1), nameof(BindService))]
    public class HLinkProxyGrpcServerV1
    {
        public static void BindService(ServiceBinderBase binder, HLinkProxyGrpcServerV1 service) { }
    }
}
