using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace FlexCare.Tests
{
    /// <summary>
    /// Subscription service on 127.0.0.1: checks each POST's HMAC header and answers with the
    /// reply set for its path.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string BaseUrl { get; }
        public ConcurrentDictionary<string, string> Replies = new ConcurrentDictionary<string, string>();
        public ConcurrentQueue<(string Path, string ClientIdentity, JObject Body)> Requests = new ConcurrentQueue<(string, string, JObject)>();
        public int Rejected;

        public TestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
                string reply;
                int status = 200;

                if (ctx.Request.HttpMethod == "POST")
                {
                    string identity = Verify(ctx.Request.Headers["Authorization"], ctx.Request.Url, body);
                    if (identity == null)
                    {
                        Interlocked.Increment(ref Rejected);
                        status = 401;
                        reply = "{\"ErrorMessage\":\"bad signature\"}";
                    }
                    else
                    {
                        Requests.Enqueue((path, identity, JObject.Parse(body)));
                        reply = Replies.TryGetValue(path, out var r) ? r : "[]";
                    }
                }
                else
                {
                    reply = Replies.TryGetValue(path, out var r) ? r : "";
                }

                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Returns the engine identity when the header's signature matches, else null.
        /// </summary>
        private static string Verify(string header, Uri url, string body)
        {
            if (header == null || !header.StartsWith("hmac "))
                return null;
            string[] parts = header.Substring(5).Split(':');
            if (parts.Length != 4)
                return null;
            string clientId = parts[0], signature = parts[1], nonce = parts[2], timestamp = parts[3];
            long age = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - long.Parse(timestamp);
            if (Math.Abs(age) > 300)
                return null;

            string identity = Encoding.UTF8.GetString(Convert.FromBase64String(clientId));
            byte[] key;
            using (var sha = SHA256.Create()) key = sha.ComputeHash(Encoding.UTF8.GetBytes(identity));
            string bodyHash;
            using (var md5 = MD5.Create()) bodyHash = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(body)));
            string data = clientId + "POST" + Uri.EscapeDataString(url.AbsoluteUri.ToLowerInvariant()) + timestamp + nonce + bodyHash;
            string expected;
            using (var hmac = new HMACSHA256(key)) expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            return expected == signature ? identity : null;
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
