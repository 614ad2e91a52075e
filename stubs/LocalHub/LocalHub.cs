// Stands in for the Hydrogen cloud on this machine: the first-contact service that registers a
// device and the device hub that the Microsoft.Azure.Devices.Client stand-in links to.
//   LocalHub.exe <hub port> <first-contact port> <device key, base64>
// Registration (POST http://127.0.0.1:<first-contact port>/api/devices/<cid>) is answered with this
// hub and key. One JSON object a line goes to standard output for each registration ("register"),
// accepted link ("connected"), telemetry message ("event") and direct-method answer
// ("methodResponse"). Standard input takes "<method> <payload>" to call a direct method on the
// linked device, and "fcs <answer>" to change the registration answer (none: HTTP 500). The program
// ends with its input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Hydrogen.Hosts
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: LocalHub.exe <hub port> <first-contact port> <device key, base64>");
                Environment.Exit(2);
            }
            var hub = new LocalHub(int.Parse(args[0]), args[2]);
            var fcs = new LocalFcs(int.Parse(args[1])) { Response = LocalFcs.Registered(hub.HostName, args[2]) };
            Print(new JObject { ["op"] = "listening", ["hub"] = hub.HostName, ["fcs"] = fcs.Url });
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                if (parts[0].Length == 0) continue;
                string rest = parts.Length > 1 ? parts[1] : null;
                if (parts[0] == "fcs")
                {
                    fcs.Response = rest;
                    Print(new JObject { ["op"] = "fcs", ["answer"] = rest });
                    continue;
                }
                try { Print(hub.Invoke(parts[0], rest)); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
            }
            hub.Dispose();
            fcs.Dispose();
        }

        internal static void Print(JObject msg) => Console.Out.WriteLine(msg.ToString(Newtonsoft.Json.Formatting.None));
    }

    /// <summary>
    /// The cloud's device hub on 127.0.0.1: accepts the device link of the
    /// Microsoft.Azure.Devices.Client stand-in, prints the telemetry it receives and calls direct
    /// methods on the device.
    /// </summary>
    public sealed class LocalHub : IDisposable
    {
        readonly TcpListener _listener;
        readonly byte[] _key;
        readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();
        StreamWriter _writer;
        int _rid;

        public LocalHub(int port, string base64Key)
        {
            _key = Convert.FromBase64String(base64Key);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string HostName => "127.0.0.1:" + Port;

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
                Program.Print(new JObject { ["op"] = "connected", ["deviceId"] = deviceId });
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
                        Program.Print(msg);
                    }
                    else if ((string)msg["op"] == "methodResponse" && _pending.TryRemove((string)msg["rid"], out var tcs))
                        tcs.TrySetResult(msg);
                }
            }
            catch (Exception) { }
        }

        /// <summary>Calls a direct method; returns the device's answer (status, payload).</summary>
        public JObject Invoke(string method, string payload, int timeoutMs = 10000)
        {
            string rid = Interlocked.Increment(ref _rid).ToString();
            var tcs = new TaskCompletionSource<JObject>();
            _pending[rid] = tcs;
            lock (this)
                _writer.WriteLine(new JObject { ["op"] = "method", ["rid"] = rid, ["name"] = method, ["payload"] = payload }.ToString(Newtonsoft.Json.Formatting.None));
            if (!tcs.Task.Wait(timeoutMs)) throw new TimeoutException("no answer to " + method);
            return tcs.Task.Result;
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (this) { _writer?.Dispose(); }
        }
    }

    /// <summary>
    /// The first-contact service: answers the registration POST.
    /// </summary>
    public sealed class LocalFcs : IDisposable
    {
        readonly HttpListener _http = new HttpListener();
        public string Url { get; }
        public string Response { get; set; }

        public LocalFcs(int port)
        {
            Url = "http://127.0.0.1:" + port + "/api/devices/";
            _http.Prefixes.Add(Url);
            _http.Start();
            Task.Run(Loop);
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
                string posted;
                using (var r = new StreamReader(ctx.Request.InputStream))
                    posted = r.ReadToEnd();
                Program.Print(new JObject { ["op"] = "register", ["path"] = ctx.Request.Url.AbsolutePath, ["body"] = posted });
                string answer = Response;
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
                ctx.Response.StatusCode = answer == null ? 500 : 200;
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
