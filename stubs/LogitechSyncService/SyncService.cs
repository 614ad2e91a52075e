// Stands in for the camera-management (Sync) service the slave reaches on wss://127.0.0.1:9506:
// a TLS WebSocket server that sends pongs, acks, and answers the product, host information,
// RightSight and firmware update requests from one product it keeps. It prints each request as
// "request <json>" and the end of each connection as "connection closed".
//   LogitechSyncService.exe cert=<pfx> [password=<pw>] [port=9506] [product=<json file>]
//                           [version=2.4.146] [host=room] [update=1.11.0]
// product is the Product message in protobuf JSON; without it the product is one Rally. update is
// the firmware version the product has after a firmware update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Garlanix.Proto;
using Google.Protobuf;

namespace LogitechSyncService
{
    public sealed class SyncService
    {
        private readonly TcpListener m_listener;
        private readonly X509Certificate2 m_cert;
        private readonly object m_lock = new object();
        private readonly Product Product;
        private readonly HostInformation m_host;
        private readonly string m_update;

        static int Main(string[] args)
        {
            var set = new Dictionary<string, string> { { "password", "" }, { "port", "9506" }, { "version", "2.4.146" }, { "host", "room" }, { "update", "1.11.0" } };
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq > 0) set[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }
            if (!set.ContainsKey("cert"))
            {
                Console.WriteLine("usage: LogitechSyncService cert=<pfx> [password=<pw>] [port=9506] [product=<json file>] [version=<sync version>] [host=<host name>] [update=<firmware version>]");
                return 2;
            }
            Product product = set.ContainsKey("product") ? JsonParser.Default.Parse<Product>(File.ReadAllText(set["product"])) : null;
            new SyncService(int.Parse(set["port"]), new X509Certificate2(set["cert"], set["password"]), product,
                new HostInformation { SyncVersion = set["version"], HostName = set["host"] }, set["update"]);
            Console.WriteLine("listening on 127.0.0.1:" + set["port"]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public SyncService(int port, X509Certificate2 cert, Product product, HostInformation host, string update)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_cert = cert;
            m_host = host;
            m_update = update;
            var camera = new Device { Uuid = "cam-1", Name = "Rally Camera", ConnectionState = SyncConnectionState.InUse, IsConnectedToHost = true };
            camera.Information.Add(new DeviceInfo { Type = DeviceInfo.Types.Type.Self, Pid = 0x881, FirmwareVersion = "1.2" });
            Product = product ?? new Product
            {
                Uuid = "usb#vid_046d&pid_0881&mi_00",
                Model = Product.Types.Model.Rally,
                Name = "Rally",
                FirmwarePackageVersion = "1.10.0",
                SerialNumber = "SN1",
                ConnectionState = SyncConnectionState.Online,
                UpdateState = SyncUpdateState.Available,
                RightSightConfiguration = new RightSightConfiguration { Enabled = true, Status = "OK" },
                Devices = { camera },
            };
            m_listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        private void Session(TcpClient client)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(m_cert, false, SslProtocols.Tls12, false);
                    Handshake(ssl);
                    var pongs = new Thread(() =>
                    {
                        try
                        {
                            while (client.Connected)
                            {
                                Send(ssl, new GarlanixSyncMessage { Pong = new Pong() });
                                Thread.Sleep(100);
                            }
                        }
                        catch (Exception) { }
                    }) { IsBackground = true };
                    pongs.Start();
                    byte[] frame;
                    while ((frame = ReadFrame(ssl)) != null)
                    {
                        var msg = GarlanixSyncMessage.Parser.ParseFrom(frame);
                        if (msg.MessageCase == GarlanixSyncMessage.MessageOneofCase.Request)
                            Answer(ssl, msg.Request);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                Console.WriteLine("connection closed");
            }
        }

        private void Answer(Stream ssl, Request request)
        {
            Console.WriteLine("request " + JsonFormatter.Default.Format(request));
            var response = new Response();
            switch (request.PayloadCase)
            {
                case Request.PayloadOneofCase.ProductRequest:
                    var all = new GetAllProductsResponse();
                    lock (m_lock)
                        all.Products.Add(Product.Clone());
                    response.ProductResponse = new ProductResponse { GetAllProductsResponse = all };
                    break;
                case Request.PayloadOneofCase.ConfigurationRequest:
                    response.ConfigurationResponse = new GarlanixSyncConfigurationResponse
                    {
                        GetHostInformationResponse = new GetHostInformationResponse { Information = m_host },
                    };
                    break;
                case Request.PayloadOneofCase.VideoSettingsRequest:
                    SetRightSightConfigurationRequest set = request.VideoSettingsRequest.SetRightSightConfigurationRequest;
                    lock (m_lock)
                        Product.RightSightConfiguration.Enabled = set.Enabled;
                    response.VideoSettingsResponse = new VideoSettingsResponse
                    {
                        SetRightSightConfigurationResponse = new SetRightSightConfigurationResponse { ProductUuid = set.ProductUuid },
                    };
                    break;
                case Request.PayloadOneofCase.FirmwareRequest:
                    response.FirmwareResponse = new FirmwareResponse { UpdateAllFirmwareResponse = new UpdateAllFirmwareResponse() };
                    Send(ssl, new GarlanixSyncMessage { Response = response });
                    // The update runs: started, then completed, after which the product is current.
                    Send(ssl, new GarlanixSyncMessage { Event = new Event { FirmwareEvent = new FirmwareEvent { FirmwareUpdateStartedEvent = new FirmwareUpdateStartedEvent { ProductUuid = Product.Uuid } } } });
                    lock (m_lock)
                    {
                        Product.UpdateState = SyncUpdateState.Current;
                        Product.FirmwarePackageVersion = m_update;
                    }
                    Send(ssl, new GarlanixSyncMessage { Event = new Event { FirmwareEvent = new FirmwareEvent { FirmwareUpdateCompletedEvent = new FirmwareUpdateCompletedEvent { ProductUuid = Product.Uuid } } } });
                    return;
            }
            Send(ssl, new GarlanixSyncMessage { Response = response });
        }

        private static void Handshake(Stream s)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = s.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                head.Append((char)b);
            }
            string key = null;
            foreach (string line in head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                    key = line.Substring(18).Trim();
            }
            string accept;
            using (SHA1 sha = SHA1.Create())
                accept = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            s.Write(reply, 0, reply.Length);
            s.Flush();
        }

        private void Send(Stream s, GarlanixSyncMessage msg)
        {
            msg.Header = new Header { Guid = Guid.NewGuid().ToString() };
            byte[] payload = msg.ToByteArray();
            var frame = new MemoryStream();
            frame.WriteByte(0x82);
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            frame.Write(payload, 0, payload.Length);
            lock (s)
            {
                s.Write(frame.ToArray(), 0, (int)frame.Length);
                s.Flush();
            }
        }

        /// <summary>Reads one client frame (masked); null when the client closes.</summary>
        private static byte[] ReadFrame(Stream s)
        {
            while (true)
            {
                byte[] h = ReadExact(s, 2);
                if (h == null) return null;
                int opcode = h[0] & 0x0F;
                long len = h[1] & 0x7F;
                if (len == 126)
                {
                    byte[] l = ReadExact(s, 2);
                    len = (l[0] << 8) | l[1];
                }
                else if (len == 127)
                {
                    byte[] l = ReadExact(s, 8);
                    len = 0;
                    for (int i = 0; i < 8; i++) len = (len << 8) | l[i];
                }
                byte[] mask = (h[1] & 0x80) != 0 ? ReadExact(s, 4) : null;
                byte[] data = ReadExact(s, (int)len);
                if (data == null) return null;
                if (mask != null)
                {
                    for (int i = 0; i < data.Length; i++) data[i] ^= mask[i % 4];
                }
                if (opcode == 8) return null;
                if (opcode == 2) return data;
            }
        }

        private static byte[] ReadExact(Stream s, int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return buf;
        }
    }
}
