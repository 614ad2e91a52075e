using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Threading;
using Crestron.Net.Socket;
using UtsSlaveMgr.Tests;

namespace NetSocket.Tests
{
    /// <summary>
    /// Plays the firmware side of the update IPC with the library's own pseudo-CIP server socket.
    /// </summary>
    internal sealed class Firmware : IDisposable
    {
        public readonly CnTcpServer<CnTcpCipServerSocketPseudo> Server = new CnTcpServer<CnTcpCipServerSocketPseudo>();
        public readonly BlockingCollection<Tuple<int, int, string>> Joins = new BlockingCollection<Tuple<int, int, string>>();
        public readonly List<Tuple<int, int, string>> All = new List<Tuple<int, int, string>>();
        public int Connects;
        public volatile CnTcpCipServerSocketPseudo Client;

        public Firmware(int port)
        {
            // The update port is fixed and lies in the ephemeral range, so another process's socket
            // can hold it for a while; the library's listener drops a failed bind silently, so wait
            // until the port can be bound before listening.
            Wait.Until(() =>
            {
                try { TcpListener probe = new TcpListener(IPAddress.Any, port); probe.Start(); probe.Stop(); return true; }
                catch (SocketException) { return false; }
            }, 30000);
            Server.SocketEvent += OnEvent;
            Server.Initialize(port);
        }

        private void OnEvent(object sender, SocketEventArgs args)
        {
            if (args.SocketEventType == SocketEventType.Connected)
            {
                Client = args.CustParam as CnTcpCipServerSocketPseudo;
                Interlocked.Increment(ref Connects);
                return;
            }
            if (args.SocketEventType != SocketEventType.Data)
                return;
            int len = (int)args.CustParam;
            int i = args.IntValue;
            if (len - i < 8) { args.ParseResult = ParseResult.IncompletePacket; return; }
            ushort type = DH.ReadUInt16(args.Data, ref i);
            DH.ReadUInt16(args.Data, ref i);
            int dataLen = DH.ReadInt32(args.Data, ref i);
            if (len - i < dataLen) { args.ParseResult = ParseResult.IncompletePacket; return; }
            int join = DH.ReadInt32(args.Data, ref i);
            string value;
            if (type == 0x43)
            {
                ushort n = DH.ReadUInt16(args.Data, ref i);
                value = DH.ReadString(args.Data, ref i, n).TrimEnd((char)0);
            }
            else
            {
                value = DH.ReadInt16(args.Data, ref i).ToString();
            }
            lock (All) All.Add(Tuple.Create((int)type, join, value));
            Joins.Add(Tuple.Create((int)type, join, value));
            args.IntValue += 8 + dataLen;
            args.ParseResult = ParseResult.Ok;
        }

        public Tuple<int, int, string> Next(int type, int join, int ms = 20000)
        {
            return Wait.Take(Joins, j => j.Item1 == type && j.Item2 == join, ms);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Serves files from a dictionary on 127.0.0.1.
    /// </summary>
    internal sealed class WebServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public WebServer()
        {
            Url = "http://127.0.0.1:" + Wait.FreePort() + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); } catch { return; }
                string path = ctx.Request.Url.AbsolutePath;
                lock (Requests) Requests.Add(path);
                byte[] body;
                if (Files.TryGetValue(path, out body))
                {
                    ctx.Response.ContentLength64 = body.Length;
                    for (int o = 0; o < body.Length; o += 65536)
                        ctx.Response.OutputStream.Write(body, o, Math.Min(65536, body.Length - o));
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                }
                try { ctx.Response.Close(); } catch { }
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
