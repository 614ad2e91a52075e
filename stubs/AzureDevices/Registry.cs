// Stands in for the IoT Hub service SDK: the identity registry and direct methods of a hub kept in
// this process, keyed by the HostName of the connection string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Common.Exceptions;

namespace Microsoft.Azure.Devices.Common.Exceptions
{
    public enum ErrorCode
    {
        InvalidErrorCode = 0,
        IotHubUnauthorizedAccess = 401001,
        IotHubQuotaExceeded = 403001,
        DeviceNotFound = 404001,
        DeviceNotOnline = 404103,
        DeviceAlreadyExists = 409001,
        ServiceUnavailable = 503001
    }

    public class IotHubException : Exception
    {
        public IotHubException(ErrorCode code, string message) : base(message) { Code = code; }
        public ErrorCode Code { get; }
    }

    public class DeviceNotFoundException : IotHubException
    {
        public DeviceNotFoundException(string deviceId) : base(ErrorCode.DeviceNotFound, "Device not found: " + deviceId) { }
    }

    public class DeviceAlreadyExistsException : IotHubException
    {
        public DeviceAlreadyExistsException(string deviceId) : base(ErrorCode.DeviceAlreadyExists, "Device already exists: " + deviceId) { }
    }
}

namespace Microsoft.Azure.Devices
{
    public enum DeviceStatus { Enabled, Disabled }

    public class SymmetricKey
    {
        public string PrimaryKey { get; set; }
        public string SecondaryKey { get; set; }
    }

    public class AuthenticationMechanism
    {
        public SymmetricKey SymmetricKey { get; set; }
    }

    public class Device
    {
        public Device() { }
        public Device(string id) { Id = id; }
        public string Id { get; set; }
        public DeviceStatus Status { get; set; }
        public AuthenticationMechanism Authentication { get; set; }
    }

    public class DeviceRegistryOperationError
    {
        public string DeviceId { get; set; }
        public ErrorCode ErrorCode { get; set; }
        public string ErrorStatus { get; set; }
    }

    public class BulkRegistryOperationResult
    {
        public bool IsSuccessful => Errors == null || Errors.Length == 0;
        public DeviceRegistryOperationError[] Errors { get; set; }
    }

    public class IotHubConnectionStringBuilder
    {
        public string HostName { get; private set; }

        public static IotHubConnectionStringBuilder Create(string connectionString)
        {
            var hostName = (connectionString ?? "").Split(';').Select(p => p.Trim())
                .Where(p => p.StartsWith("HostName=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(9)).FirstOrDefault();
            if (string.IsNullOrEmpty(hostName)) throw new ArgumentException("The connection string has no HostName.");
            return new IotHubConnectionStringBuilder { HostName = hostName };
        }
    }

    /// <summary>The registry and device-side method handlers of one hub.</summary>
    public sealed class InProcessHub
    {
        private static readonly Dictionary<string, InProcessHub> hubs = new Dictionary<string, InProcessHub>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        internal readonly Dictionary<string, Func<string, string, Task<Tuple<int, string>>>> MethodHandlers = new Dictionary<string, Func<string, string, Task<Tuple<int, string>>>>();

        /// <summary>The hub of a connection string (by its HostName).</summary>
        public static InProcessHub For(string connectionString)
        {
            var host = IotHubConnectionStringBuilder.Create(connectionString).HostName;
            lock (hubs)
            {
                if (!hubs.TryGetValue(host, out var hub)) hubs[host] = hub = new InProcessHub();
                return hub;
            }
        }

        /// <summary>What a connected device does with direct methods: (method name, payload JSON) to (status, response JSON).</summary>
        public void ConnectDevice(string deviceId, Func<string, string, Task<Tuple<int, string>>> methodHandler)
        {
            lock (this) MethodHandlers[deviceId] = methodHandler;
        }
    }

    public class RegistryManager
    {
        private readonly InProcessHub hub;

        private RegistryManager(InProcessHub hub) { this.hub = hub; }

        public static RegistryManager CreateFromConnectionString(string connectionString) => new RegistryManager(InProcessHub.For(connectionString));

        public Task<Device> GetDeviceAsync(string deviceId)
        {
            lock (hub) return Task.FromResult(hub.Devices.TryGetValue(deviceId, out var device) ? device : null);
        }

        public Task<Device> AddDeviceAsync(Device device)
        {
            lock (hub)
            {
                if (hub.Devices.ContainsKey(device.Id)) throw new DeviceAlreadyExistsException(device.Id);
                return Task.FromResult(Store(device));
            }
        }

        public Task<BulkRegistryOperationResult> AddDevices2Async(IEnumerable<Device> devices)
        {
            var errors = new List<DeviceRegistryOperationError>();
            lock (hub)
            {
                foreach (var device in devices)
                {
                    if (hub.Devices.ContainsKey(device.Id))
                        errors.Add(new DeviceRegistryOperationError { DeviceId = device.Id, ErrorCode = ErrorCode.DeviceAlreadyExists, ErrorStatus = "Conflict" });
                    else
                        Store(device);
                }
            }
            return Task.FromResult(new BulkRegistryOperationResult { Errors = errors.ToArray() });
        }

        public Task<BulkRegistryOperationResult> RemoveDevices2Async(IEnumerable<Device> devices, bool forceRemove, CancellationToken cancellationToken)
        {
            var errors = new List<DeviceRegistryOperationError>();
            lock (hub)
            {
                foreach (var device in devices)
                {
                    if (!hub.Devices.Remove(device.Id))
                        errors.Add(new DeviceRegistryOperationError { DeviceId = device.Id, ErrorCode = ErrorCode.DeviceNotFound, ErrorStatus = "NotFound" });
                }
            }
            return Task.FromResult(new BulkRegistryOperationResult { Errors = errors.ToArray() });
        }

        /// <summary>Keys the device did not bring are generated, as the hub does.</summary>
        private Device Store(Device device)
        {
            var stored = new Device(device.Id)
            {
                Status = device.Status,
                Authentication = new AuthenticationMechanism
                {
                    SymmetricKey = new SymmetricKey
                    {
                        PrimaryKey = device.Authentication?.SymmetricKey?.PrimaryKey ?? NewKey(),
                        SecondaryKey = device.Authentication?.SymmetricKey?.SecondaryKey ?? NewKey()
                    }
                }
            };
            hub.Devices[device.Id] = stored;
            return stored;
        }

        private static string NewKey() => Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
    }

    public enum TransportType { Amqp, Amqp_WebSocket_Only }

    public class CloudToDeviceMethod
    {
        private string payload;

        public CloudToDeviceMethod(string methodName, TimeSpan responseTimeout)
        {
            MethodName = methodName;
            ResponseTimeout = responseTimeout;
        }

        public string MethodName { get; }
        public TimeSpan ResponseTimeout { get; }

        public CloudToDeviceMethod SetPayloadJson(string json)
        {
            payload = json;
            return this;
        }

        public string GetPayloadAsJson() => payload;
    }

    public class CloudToDeviceMethodResult
    {
        private string payload;

        public int Status { get; set; }

        public string GetPayloadAsJson() => payload;

        internal CloudToDeviceMethodResult WithPayload(string json)
        {
            payload = json;
            return this;
        }
    }

    public class ServiceClient
    {
        private readonly InProcessHub hub;

        private ServiceClient(InProcessHub hub) { this.hub = hub; }

        public static ServiceClient CreateFromConnectionString(string connectionString, TransportType transportType) => new ServiceClient(InProcessHub.For(connectionString));

        public Task OpenAsync() => Task.CompletedTask;

        public Task CloseAsync() => Task.CompletedTask;

        /// <summary>Unknown device: DeviceNotFoundException; known but not connected, or too slow: IotHubException.</summary>
        public async Task<CloudToDeviceMethodResult> InvokeDeviceMethodAsync(string deviceId, CloudToDeviceMethod cloudToDeviceMethod)
        {
            Func<string, string, Task<Tuple<int, string>>> handler;
            lock (hub)
            {
                if (deviceId == null || !hub.Devices.ContainsKey(deviceId)) throw new DeviceNotFoundException(deviceId);
                hub.MethodHandlers.TryGetValue(deviceId, out handler);
            }
            if (handler == null) throw new IotHubException(ErrorCode.DeviceNotOnline, "Device is not online: " + deviceId);
            var call = handler(cloudToDeviceMethod.MethodName, cloudToDeviceMethod.GetPayloadAsJson());
            if (await Task.WhenAny(call, Task.Delay(cloudToDeviceMethod.ResponseTimeout)) != call)
                throw new IotHubException(ErrorCode.DeviceNotOnline, "Timed out waiting for the device: " + deviceId);
            var answer = await call;
            return new CloudToDeviceMethodResult { Status = answer.Item1 }.WithPayload(answer.Item2);
        }
    }
}
