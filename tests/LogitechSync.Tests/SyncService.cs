// Stands in for the camera-management (Sync) service the slave reaches on wss://127.0.0.1:9506:
// a TLS WebSocket server that sends pongs, acks, and answers the product, host information,
// RightSight and firmware update requests from one product it keeps.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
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

namespace LogitechSync.Tests
{
    public sealed class SyncService : IDisposable
    {
        public const int Port = 9506;

        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, Port);
        private readonly X509Certificate2 m_cert;
        private readonly object m_lock = new object();
        private volatile bool m_stop;

        /// <summary>Every request the slave sent.</summary>
        public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();
        public int SessionsEnded;
        public readonly Product Product;

        public SyncService(string certDir)
        {
            m_cert = Trust(certDir);
            Product = new Product
            {
                Uuid = "usb#vid_046d&pid_0881&mi_00",
                Model = Product.Types.Model.Rally,
                Name = "Rally",
                FirmwarePackageVersion = "1.10.0",
                SerialNumber = "SN1",
                ConnectionState = SyncConnectionState.Online,
                UpdateState = SyncUpdateState.Available,
                RightSightConfiguration = new RightSightConfiguration { Enabled = true, Status = "OK" },
            };
            var camera = new Device { Uuid = "cam-1", Name = "Rally Camera", ConnectionState = SyncConnectionState.InUse, IsConnectedToHost = true };
            camera.Information.Add(new DeviceInfo { Type = DeviceInfo.Types.Type.Self, Pid = 0x881, FirmwareVersion = "1.2" });
            Product.Devices.Add(camera);
            m_listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Makes a self-signed certificate for 127.0.0.1 and puts it in the user trust store of the
        /// config folder this process and its children use, since the client checks the chain
        /// against that store.
        /// </summary>
        private static X509Certificate2 Trust(string dir)
        {
            string config = Path.Combine(dir, ".config");
            Directory.CreateDirectory(config);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout k.pem -out c.pem"
                + " -addext subjectAltName=IP:127.0.0.1 -addext basicConstraints=critical,CA:TRUE", dir);
            Run("openssl", "pkcs12 -export -legacy -in c.pem -inkey k.pem -out c.pfx -passout pass:sync", dir);
            Run("cert-sync", "--user c.pem", dir);
            return new X509Certificate2(Path.Combine(dir, "c.pfx"), "sync");
        }

        private static void Run(string file, string args, string dir)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["HOME"] = dir;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + args + ": " + output);
            }
        }

        private void AcceptLoop()
        {
            while (!m_stop)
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
                            while (!m_stop && client.Connected)
                            {
                                Send(ssl, new GarlanixSyncMessage { Pong = new Pong() });
                                Thread.Sleep(100);
                            }
                        }
                        catch (Exception) { }
                    }) { IsBackground = true };
                    pongs.Start();
                    byte[] frame;
                    while (!m_stop && (frame = ReadFrame(ssl)) != null)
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
                Interlocked.Increment(ref SessionsEnded);
            }
        }

        private void Answer(Stream ssl, Request request)
        {
            Requests.Add(request);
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
                        GetHostInformationResponse = new GetHostInformationResponse { Information = new HostInformation { SyncVersion = "2.4.146", HostName = "room" } },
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
                        Product.FirmwarePackageVersion = "1.11.0";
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

        public void Dispose()
        {
            m_stop = true;
            m_listener.Stop();
        }
    }
}
