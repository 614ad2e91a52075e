using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FlexInfoTool.Tests
{
    /// <summary>
    /// HttpListener on a free 127.0.0.1 port; the handler returns the body, or null for 404.
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        private readonly HttpListener Listener = new HttpListener();
        public string Url { get; }

        public TestHttpServer(Func<HttpListenerContext, string> Handler)
        {
            var Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            Url = "http://127.0.0.1:" + Port;
            Listener.Prefixes.Add(Url + "/");
            Listener.Start();
            new Thread(() =>
            {
                while (Listener.IsListening)
                {
                    HttpListenerContext Ctx;
                    try { Ctx = Listener.GetContext(); } catch { return; }
                    string Body = Handler(Ctx);
                    Ctx.Response.StatusCode = Body == null ? 404 : 200;
                    byte[] Bytes = Encoding.UTF8.GetBytes(Body ?? string.Empty);
                    if (Ctx.Request.HttpMethod != "HEAD")
                        Ctx.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
                    Ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Listener.Stop();
        }
    }
}
