using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Hydrogen.TestHosts
{
    /// <summary>
    /// Test stand-in for the cloud's device hub on 127.0.0.1: accepts the device link of the
    /// Microsoft.Azure.Devices.Client stand-in, keeps the telemetry it receives and calls direct
    /// methods on the device.
    /// </summary>
    public sealed class LocalHub : IDisposable
    {
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly byte[] _key;
        readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();
        StreamWriter _writer;
        int _rid;

        public LocalHub(string base64Key)
        {
            _key = Convert.FromBase64String(base64Key);
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string HostName => "127.0.0.1:" + Port;
        public string ConnectedDeviceId { get; private set; }
        public BlockingCollection<JObject> Events { get; } = new BlockingCollection<JObject>();
        public ManualResetEventSlim Connected { get; } = new ManualResetEventSlim();

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                var stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                JObject hello = JObject.Parse(reader.ReadLine());
                string deviceId = (string)hello["deviceId"];
                string expected;
                using (var hmac = new HMACSHA256(_key))
                    expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(deviceId)));
                if ((string)hello["sig"] != expected)
                {
                    writer.WriteLine(new JObject { ["op"] = "refused", ["reason"] = "bad signature" }.ToString(Newtonsoft.Json.Formatting.None));
                    client.Close();
                    continue;
                }
                lock (this) { _writer = writer; }
                writer.WriteLine(new JObject { ["op"] = "connected" }.ToString(Newtonsoft.Json.Formatting.None));
                ConnectedDeviceId = deviceId;
                Connected.Set();
                _ = Task.Run(() => ReadLoop(reader));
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
                    if ((string)msg["op"] == "event")
                    {
                        msg["text"] = Encoding.UTF8.GetString(Convert.FromBase64String((string)msg["body"]));
                        Events.Add(msg);
                    }
                    else if ((string)msg["op"] == "methodResponse" && _pending.TryRemove((string)msg["rid"], out var tcs))
                        tcs.TrySetResult(msg);
                }
            }
            catch (Exception) { }
        }

        /// <summary>Calls a direct method; returns (status, payload).</summary>
        public Tuple<int, string> Invoke(string method, string payload, int timeoutMs = 10000)
        {
            string rid = Interlocked.Increment(ref _rid).ToString();
            var tcs = new TaskCompletionSource<JObject>();
            _pending[rid] = tcs;
            lock (this)
                _writer.WriteLine(new JObject { ["op"] = "method", ["rid"] = rid, ["name"] = method, ["payload"] = payload }.ToString(Newtonsoft.Json.Formatting.None));
            if (!tcs.Task.Wait(timeoutMs)) throw new TimeoutException("no answer to " + method);
            JObject r = tcs.Task.Result;
            return Tuple.Create((int)r["status"], (string)r["payload"]);
        }

        /// <summary>Events received within the wait whose SType property matches.</summary>
        public List<JObject> Collect(string stype, int count, int timeoutMs)
        {
            var list = new List<JObject>();
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (list.Count < count)
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0 || !Events.TryTake(out var e, left)) break;
                if ((string)e["properties"]?["SType"] == stype) list.Add(e);
            }
            return list;
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (this) { _writer?.Dispose(); }
        }
    }

    /// <summary>
    /// Test stand-in for the first-contact service: answers the registration POST.
    /// </summary>
    public sealed class LocalFcs : IDisposable
    {
        readonly HttpListener _http = new HttpListener();
        public string Url { get; }
        public string LastBody { get; private set; }
        public string LastPath { get; private set; }
        public string Response { get; set; }

        public LocalFcs()
        {
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/api/devices/";
            _http.Prefixes.Add(Url);
            _http.Start();
            Task.Run(Loop);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        public static string Registered(string hubHost, string key) =>
            new JObject
            {
                ["Key"] = key, ["Uri"] = hubHost, ["Owned"] = true, ["Enabled"] = true,
                ["HttpsRegistrationRetryInterval"] = 7, ["IoTHeartbeatInterval"] = 1,
                ["Status"] = "RegistrationSuccessful", ["Reason"] = "ok"
            }.ToString();

        async Task Loop()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _http.GetContextAsync(); }
                catch (Exception) { return; }
                using (var r = new StreamReader(ctx.Request.InputStream))
                    LastBody = r.ReadToEnd();
                LastPath = ctx.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes(Response ?? "");
                ctx.Response.StatusCode = Response == null ? 500 : 200;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            try { _http.Stop(); } catch (Exception) { }
        }
    }
}
