// Stands in for DeviceClient of Microsoft.Azure.Devices.Client (not served). It links the device
// to a local hub stand-in over TCP, one JSON object per line:
//   device -> hub  {"op":"connect","deviceId":..,"sig":base64(HMACSHA256(key, deviceId))}
//   hub -> device  {"op":"connected"} or {"op":"refused","reason":..}
//   device -> hub  {"op":"event","properties":{..},"body":base64}
//   hub -> device  {"op":"method","rid":..,"name":..,"payload":json}
//   device -> hub  {"op":"methodResponse","rid":..,"status":..,"payload":json}
// HostName is "host[:port]" (port 443 when none is given).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Devices.Client
{
    public sealed class DeviceClient : IDisposable
    {
        readonly IotHubConnectionStringBuilder _cs;
        readonly ConcurrentDictionary<string, Tuple<MethodCallback, object>> _methods = new ConcurrentDictionary<string, Tuple<MethodCallback, object>>();
        readonly SemaphoreSlim _openLock = new SemaphoreSlim(1, 1);
        readonly object _writeLock = new object();
        ConnectionStatusChangesHandler _statusHandler;
        TcpClient _tcp;
        StreamWriter _writer;
        volatile bool _closing;

        DeviceClient(IotHubConnectionStringBuilder cs)
        {
            _cs = cs;
        }

        public static DeviceClient CreateFromConnectionString(string connectionString, ITransportSettings[] transportSettings)
        {
            if (transportSettings == null || transportSettings.Length == 0)
                throw new ArgumentException("No transport settings", nameof(transportSettings));
            return new DeviceClient(IotHubConnectionStringBuilder.Create(connectionString));
        }

        public static DeviceClient CreateFromConnectionString(string connectionString)
        {
            return new DeviceClient(IotHubConnectionStringBuilder.Create(connectionString));
        }

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            _statusHandler = statusChangesHandler;
        }

        public async Task SetMethodHandlerAsync(string methodName, MethodCallback methodHandler, object userContext)
        {
            await OpenAsync().ConfigureAwait(false);
            if (methodHandler == null)
                _methods.TryRemove(methodName, out _);
            else
                _methods[methodName] = Tuple.Create(methodHandler, userContext);
        }

        public async Task SendEventAsync(Message message)
        {
            await OpenAsync().ConfigureAwait(false);
            var props = new JObject();
            foreach (KeyValuePair<string, string> p in message.Properties)
                props[p.Key] = p.Value;
            Write(new JObject { ["op"] = "event", ["properties"] = props, ["body"] = Convert.ToBase64String(message.GetBytes()) });
        }

        public async Task OpenAsync()
        {
            if (_closing) throw new ObjectDisposedException(nameof(DeviceClient));
            await _openLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_tcp != null) return;

                string host = _cs.HostName;
                int port = 443;
                int colon = host.LastIndexOf(':');
                if (colon > 0)
                {
                    port = int.Parse(host.Substring(colon + 1));
                    host = host.Substring(0, colon);
                }

                var tcp = new TcpClient();
                await tcp.ConnectAsync(host, port).ConfigureAwait(false);
                var stream = tcp.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                _tcp = tcp;

                string sig;
                using (var hmac = new HMACSHA256(Convert.FromBase64String(_cs.SharedAccessKey)))
                    sig = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(_cs.DeviceId)));
                Write(new JObject { ["op"] = "connect", ["deviceId"] = _cs.DeviceId, ["sig"] = sig });

                string line = await reader.ReadLineAsync().ConfigureAwait(false);
                JObject answer = line == null ? null : JObject.Parse(line);
                if (answer == null || (string)answer["op"] != "connected")
                {
                    Drop();
                    RaiseStatus(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Bad_Credential);
                    throw new UnauthorizedAccessException("Hub refused the device: " + (string)answer?["reason"]);
                }

                RaiseStatus(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
                var readThread = new Thread(() => ReadLoop(reader)) { IsBackground = true, Name = "DeviceClient" };
                readThread.Start();
            }
            finally
            {
                _openLock.Release();
            }
        }

        void ReadLoop(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JObject msg = JObject.Parse(line);
                    if ((string)msg["op"] == "method")
                        Task.Run(() => InvokeMethod(msg));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }

            if (!_closing)
            {
                Drop();
                RaiseStatus(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Communication_Error);
            }
        }

        async Task InvokeMethod(JObject msg)
        {
            string name = (string)msg["name"];
            string payload = (string)msg["payload"];
            int status;
            string result;
            if (_methods.TryGetValue(name, out var handler))
            {
                try
                {
                    var request = new MethodRequest(name, payload == null ? null : Encoding.UTF8.GetBytes(payload));
                    MethodResponse response = await handler.Item1(request, handler.Item2).ConfigureAwait(false);
                    status = response.Status;
                    result = response.ResultAsJson;
                }
                catch (Exception ex)
                {
                    status = 500;
                    result = new JObject { ["error"] = ex.Message }.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
            else
            {
                status = 501;
                result = null;
            }

            try
            {
                Write(new JObject { ["op"] = "methodResponse", ["rid"] = msg["rid"], ["status"] = status, ["payload"] = result });
            }
            catch (Exception) { }
        }

        void Write(JObject obj)
        {
            lock (_writeLock)
            {
                if (_writer == null) throw new IOException("Not connected to the hub");
                _writer.WriteLine(obj.ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        void RaiseStatus(ConnectionStatus status, ConnectionStatusChangeReason reason)
        {
            _statusHandler?.Invoke(status, reason);
        }

        void Drop()
        {
            lock (_writeLock)
            {
                _writer = null;
                _tcp?.Close();
                _tcp = null;
            }
        }

        public Task CloseAsync()
        {
            bool wasOpen = _tcp != null;
            _closing = true;
            Drop();
            if (wasOpen)
                RaiseStatus(ConnectionStatus.Disabled, ConnectionStatusChangeReason.Client_Close);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _closing = true;
            Drop();
        }
    }
}
