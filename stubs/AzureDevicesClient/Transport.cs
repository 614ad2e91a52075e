// Stands in for the transport and authentication types of Microsoft.Azure.Devices.Client (not
// served). Only the members the device code calls.
using System;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType
    {
        Amqp = 0,
        Http1 = 1,
        Amqp_WebSocket_Only = 2,
        Amqp_Tcp_Only = 3,
        Mqtt = 4,
        Mqtt_WebSocket_Only = 5,
        Mqtt_Tcp_Only = 6
    }

    public interface ITransportSettings
    {
        TransportType GetTransportType();
    }

    public class AmqpConnectionPoolSettings
    {
        public bool Pooling { get; set; }
        public uint MaxPoolSize { get; set; } = 100;
    }

    public class AmqpTransportSettings : ITransportSettings
    {
        readonly TransportType _type;

        public AmqpTransportSettings(TransportType transportType)
        {
            _type = transportType;
        }

        public AmqpConnectionPoolSettings AmqpConnectionPoolSettings { get; set; }

        public TransportType GetTransportType() => _type;
    }

    public interface IAuthenticationMethod
    {
        string DeviceId { get; }
        string Key { get; }
    }

    public class DeviceAuthenticationWithRegistrySymmetricKey : IAuthenticationMethod
    {
        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            DeviceId = deviceId;
            Key = key;
        }

        public string DeviceId { get; }
        public string Key { get; }
    }

    /// <summary>
    /// HostName=...;DeviceId=...;SharedAccessKey=... . HostName may carry ":port" for the local hub.
    /// </summary>
    public class IotHubConnectionStringBuilder
    {
        public string HostName { get; private set; }
        public string DeviceId { get; private set; }
        public string SharedAccessKey { get; private set; }

        public static IotHubConnectionStringBuilder Create(string hostname, IAuthenticationMethod authenticationMethod)
        {
            if (string.IsNullOrEmpty(hostname)) throw new ArgumentException("HostName is empty", nameof(hostname));
            return new IotHubConnectionStringBuilder
            {
                HostName = hostname,
                DeviceId = authenticationMethod.DeviceId,
                SharedAccessKey = authenticationMethod.Key
            };
        }

        public static IotHubConnectionStringBuilder Create(string connectionString)
        {
            var b = new IotHubConnectionStringBuilder();
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0) continue;
                string name = part.Substring(0, eq).Trim();
                string value = part.Substring(eq + 1).Trim();
                if (name.Equals("HostName", StringComparison.OrdinalIgnoreCase)) b.HostName = value;
                else if (name.Equals("DeviceId", StringComparison.OrdinalIgnoreCase)) b.DeviceId = value;
                else if (name.Equals("SharedAccessKey", StringComparison.OrdinalIgnoreCase)) b.SharedAccessKey = value;
            }
            if (string.IsNullOrEmpty(b.HostName) || string.IsNullOrEmpty(b.DeviceId) || string.IsNullOrEmpty(b.SharedAccessKey))
                throw new FormatException("Connection string needs HostName, DeviceId and SharedAccessKey");
            return b;
        }

        public override string ToString()
        {
            return "HostName=" + HostName + ";DeviceId=" + DeviceId + ";SharedAccessKey=" + SharedAccessKey;
        }
    }
}
