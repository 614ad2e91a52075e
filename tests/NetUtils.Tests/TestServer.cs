using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetUtils.Tests
{
    /// <summary>One request as the local server saw it.</summary>
    public class SeenRequest
    {
        public string Method;
        public string Url;
        public WebHeaderCollection Headers;
        public byte[] Body;
    }

    /// <summary>HttpListener on 127.0.0.1 and a free port; answers with Reply.</summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Thread m_thread;
        public readonly List<SeenRequest> Requests = new List<SeenRequest>();
        public Func<SeenRequest, byte[]> Reply = r => new byte[] { (byte)'O', (byte)'K' };
        public string ContentType = "text/plain";
        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        public TestServer()
        {
            Port = FreePort();
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            m_thread = new Thread(Loop) { IsBackground = true };
            m_thread.Start();
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Loop()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); }
                catch { return; }
                MemoryStream ms = new MemoryStream();
                ctx.Request.InputStream.CopyTo(ms);
                SeenRequest seen = new SeenRequest { Method = ctx.Request.HttpMethod, Url = ctx.Request.RawUrl, Headers = (WebHeaderCollection)ctx.Request.Headers, Body = ms.ToArray() };
                lock (Requests) Requests.Add(seen);
                byte[] body = Reply(seen);
                ctx.Response.ContentType = ContentType;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            try { m_listener.Stop(); m_listener.Close(); } catch { }
        }
    }

    /// <summary>Fresh temp folder, removed afterwards.</summary>
    public sealed class TempDir : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "netutils_" + Guid.NewGuid().ToString("N"));
        public TempDir() { Directory.CreateDirectory(Path); }
        public string File(string name) { return System.IO.Path.Combine(Path, name); }
        public void Dispose() { try { Directory.Delete(Path, true); } catch { } }
    }
}
