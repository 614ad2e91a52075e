// Stands in for Message, MethodRequest, MethodResponse and the connection status types of
// Microsoft.Azure.Devices.Client (not served).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public sealed class Message : IDisposable
    {
        readonly byte[] _body;

        public Message(byte[] byteArray)
        {
            _body = byteArray ?? new byte[0];
        }

        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public byte[] GetBytes() => _body;

        public void Dispose() { }
    }

    public sealed class MethodRequest
    {
        public MethodRequest(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        public byte[] Data { get; }
        public string DataAsJson => Data == null ? null : Encoding.UTF8.GetString(Data);
    }

    public sealed class MethodResponse
    {
        public MethodResponse(int status) : this(null, status) { }

        public MethodResponse(byte[] result, int status)
        {
            Result = result;
            Status = status;
        }

        public byte[] Result { get; }
        public string ResultAsJson => Result == null ? null : Encoding.UTF8.GetString(Result);
        public int Status { get; }
    }

    public delegate Task<MethodResponse> MethodCallback(MethodRequest methodRequest, object userContext);

    public enum ConnectionStatus
    {
        Disconnected,
        Connected,
        Disconnected_Retrying,
        Disabled
    }

    public enum ConnectionStatusChangeReason
    {
        Connection_Ok,
        Expired_SAS_Token,
        Device_Disabled,
        Bad_Credential,
        Retry_Expired,
        No_Network,
        Communication_Error,
        Client_Close
    }

    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);
}
