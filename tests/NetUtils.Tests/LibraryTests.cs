using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Crestron.Net.Utils;
using Crestron.Net.Utils.FileUtils;
using Crestron.Net.Utils.Http.Bson;
using Crestron.Net.Utils.Http.Client;
using Crestron.Net.Utils.Http.Client.FITC;
using Crestron.Net.Utils.Http.Server;
using Crestron.Net.Utils.MessageQueue;
using Crestron.Net.Utils.Printf;
using Crestron.Net.Utils.SystemInput;
using Crestron.Net.Utils.Win32;
using Microsoft.Win32;
using Xunit;

namespace NetUtils.Tests
{
    public class DbgTraceTests
    {
        [Fact]
        public void LevelFromRegistryDecidesWhatReachesTheLogFile()
        {
            using (TempDir dir = new TempDir())
            {
                string subkey = "Software\\NetUtilsTests\\" + Guid.NewGuid().ToString("N");
                string log = dir.File("trace.log");
                DbgTrace.SetLogFilePath(log, false);
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subkey))
                        key.SetValue("LogLevel", "Verbose");
                    DbgTrace.InitLogLevelSettings(subkey, "LogLevel");
                    Assert.Equal("Verbose", DbgTrace.LogLevel);
                    DbgTrace.TraceVerbose("verbose line {0}", 1);

                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subkey))
                        key.SetValue("LogLevel", "Error");
                    DbgTrace.InitLogLevelSettings(subkey, "LogLevel");
                    DbgTrace.TraceVerbose("verbose line {0}", 2);
                    DbgTrace.TraceError("error line {0}", 3);

                    string text = File.ReadAllText(log);
                    Assert.Contains("verbose line 1", text);
                    Assert.DoesNotContain("verbose line 2", text);
                    Assert.Contains("error line 3", text);
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(subkey, false);
                    DbgTrace.SetLogFilePath("", false);
                }
            }
        }
    }

    public class HttpClientTests
    {
        [Fact]
        public void SyncDownloadFetchesUrlSlashFile()
        {
            using (TestServer server = new TestServer())
            using (TempDir dir = new TempDir())
            {
                server.Reply = r => Encoding.ASCII.GetBytes("payload of " + r.Url);
                string local = dir.File("got.bin");
                Assert.True(new HTTPClient().HttpSyncDownload(server.Url + "packs", "a.bin", local));
                Assert.Equal("payload of /packs/a.bin", File.ReadAllText(local));
            }
        }

        [Fact]
        public void AsyncDownloadReportsThatItStarted()
        {
            using (TestServer server = new TestServer())
            using (TempDir dir = new TempDir())
            {
                server.Reply = r => Encoding.ASCII.GetBytes("async payload");
                ManualResetEvent done = new ManualResetEvent(false);
                Assert.True(new HTTPClient().HttpDownload(server.Url + "packs", "a.bin", dir.File("a.bin"), (s, e) => done.Set(), null));
                Assert.True(done.WaitOne(20000));
                Assert.Equal("async payload", File.ReadAllText(dir.File("a.bin")));
            }
        }

        [Fact]
        public void SyncUploadPutsTheFileWithTheHeaders()
        {
            using (TestServer server = new TestServer())
            using (TempDir dir = new TempDir())
            {
                File.WriteAllText(dir.File("log.txt"), "log body");
                Header[] headers = { new Header("x-ms-blob-type", "BlockBlob") };
                Assert.True(new HTTPClient().HttpSyncUpload(server.Url + "up", dir.File("log.txt"), headers, "", ""));
                SeenRequest seen = server.Requests.Single();
                Assert.Equal("PUT", seen.Method);
                Assert.Equal("BlockBlob", seen.Headers["x-ms-blob-type"]);
                Assert.Contains("log body", Encoding.ASCII.GetString(seen.Body));
            }
        }

        [Fact]
        public void SyncUploadToAClosedPortReportsFalse()
        {
            using (TempDir dir = new TempDir())
            {
                File.WriteAllText(dir.File("log.txt"), "x");
                Assert.False(new HTTPClient().HttpSyncUpload("http://127.0.0.1:" + TestServer.FreePort() + "/up", dir.File("log.txt"), "", ""));
            }
        }

        [Fact]
        public void AsyncUploadGoesThroughTheCallersUploadClient()
        {
            using (TestServer server = new TestServer())
            using (TempDir dir = new TempDir())
            {
                File.WriteAllText(dir.File("log.txt"), "async body");
                HTTPClient client = new HTTPClient();
                client.UploadClient = new WebClient();
                ManualResetEvent done = new ManualResetEvent(false);
                Exception error = null;
                client.UploadClient.UploadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
                Assert.True(client.HttpAsyncUpload(server.Url + "up", dir.File("log.txt"), new[] { new Header("x-id", "7") }, "", ""));
                Assert.True(done.WaitOne(20000));
                Assert.Null(error);
                SeenRequest seen = server.Requests.Single();
                Assert.Equal("7", seen.Headers["x-id"]);
                Assert.Contains("async body", Encoding.ASCII.GetString(seen.Body));
            }
        }

        [Fact]
        public void CallsWithoutCertificateCheckLeaveTheProcessWideCheckAlone()
        {
            System.Net.Security.RemoteCertificateValidationCallback own = (s, c, ch, e) => e == System.Net.Security.SslPolicyErrors.None;
            ServicePointManager.ServerCertificateValidationCallback = own;
            try
            {
                using (TestServer server = new TestServer())
                using (TempDir dir = new TempDir())
                {
                    File.WriteAllText(dir.File("log.txt"), "x");
                    HTTPClient client = new HTTPClient();
                    Assert.True(client.HttpSyncDownload(server.Url + "packs", "a.bin", dir.File("a.bin")));
                    Assert.True(client.HttpSyncUpload(server.Url + "up", dir.File("log.txt"), new Header[0], "", ""));
                    Assert.Equal("OK", client.HTTPSRequest(server.Url + "q", false));
                    Assert.Equal("OK", client.HttpRESTNameValuePairPost(server.Url + "api", new[] { "a" }, new[] { "1" }));
                    MemoryStream resp = null;
                    Assert.Equal("200 OK", new BsonHttpClient().HttpBsonStream(server.Url + "api", new byte[1], ref resp, false, "POST", false));
                    Assert.Same(own, ServicePointManager.ServerCertificateValidationCallback);
                }
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }

        [Fact]
        public void RestCallsSendTheirVerbAndReturnTheBody()
        {
            using (TestServer server = new TestServer())
            {
                server.Reply = r => Encoding.UTF8.GetBytes(r.Method + ":" + Encoding.UTF8.GetString(r.Body));
                HTTPClient client = new HTTPClient();
                Assert.Equal("POST:{\"a\":1}", client.HttpRESTPostDataString(server.Url + "api", "{\"a\":1}"));
                Assert.Equal("PUT:x", client.HttpRESTPutDataString(server.Url + "api", "x"));
                Assert.Equal("GET:", client.HttpRESTGetDataString(server.Url + "api"));
                Assert.Equal("POST:name=a+b&id=3", client.HttpRESTNameValuePairPost(server.Url + "api", new[] { "name", "id" }, new[] { "a b", "3" }));
            }
        }
    }

    public class WebServerTests
    {
        private static string Get(string url)
        {
            using (WebClient wc = new WebClient())
                return wc.DownloadString(url);
        }

        [Fact]
        public void WebServerServesFilesFromItsRootFolder()
        {
            using (TempDir dir = new TempDir())
            {
                File.WriteAllText(dir.File("index.html"), "<p>home</p>");
                File.WriteAllText(dir.File("page.txt"), "page");
                string url = "http://127.0.0.1:" + TestServer.FreePort() + "/";
                WebServer server = new WebServer(url, dir.Path);
                server.StartAsync();
                try
                {
                    Thread.Sleep(300);
                    Assert.Equal("<p>home</p>", Get(url));
                    Assert.Equal("page", Get(url + "page.txt"));
                    WebException ex = Assert.Throws<WebException>(() => Get(url + "missing.txt"));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public void RestWebServerRaisesEventsWithTheRequestBody()
        {
            string url = "http://127.0.0.1:" + TestServer.FreePort() + "/";
            RESTWebServer server = new RESTWebServer(url, Path.GetTempPath());
            string posted = null, got = null;
            server.RESTPostEventServerEvent += (s, e) => posted = e.Message;
            server.RESTGetEventServerEvent += (s, e) => got = e.ListenerContext.Request.RawUrl;
            server.StartAsync();
            try
            {
                Thread.Sleep(300);
                using (WebClient wc = new WebClient())
                {
                    Assert.Equal("OK Post", wc.UploadString(url + "api", "{\"x\":1}").Trim());
                    Assert.Equal("OK Get", wc.DownloadString(url + "status").Trim());
                }
                Assert.Equal("{\"x\":1}", posted);
                Assert.Equal("/status", got);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void RestWebServerAnswersOtherMethods()
        {
            string url = "http://127.0.0.1:" + TestServer.FreePort() + "/";
            RESTWebServer server = new RESTWebServer(url, Path.GetTempPath());
            server.StartAsync();
            try
            {
                Thread.Sleep(300);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url + "api");
                req.Method = "HEAD";
                req.Timeout = 10000;
                WebException ex = Assert.Throws<WebException>(() => req.GetResponse());
                Assert.Equal(HttpStatusCode.MethodNotAllowed, ((HttpWebResponse)ex.Response).StatusCode);
            }
            finally
            {
                server.Stop();
            }
        }
    }

    public class FitcTests
    {
        [Fact]
        public void CloudBsonRoundTripKeepsRenamedMembers()
        {
            DeviceResponse21 resp = new DeviceResponse21 { Key = "k1", Status = DeviceResponseStatusEnum.RegistrationFITC, devId = 9 };
            resp.GroupServers.Add(new GroupServer { Host = "127.0.0.1", Port = 443, Secure = CLOUD_FITC_SCEURE.SECURE });
            resp.Cmd.Con.Add(new FitcConnections { Host = "h", Port = 1 });
            MemoryStream ms = new MemoryStream(BSonUtil.bsonSerialize(resp));

            DeviceResponse21 back;
            Assert.True(new CloudBson().bsonDeserialize(ms, out back));
            Assert.Equal("k1", back.Key);
            Assert.Equal(DeviceResponseStatusEnum.RegistrationFITC, back.Status);
            Assert.Equal(9u, back.devId);
            Assert.Equal(CLOUD_FITC_SCEURE.SECURE, back.GroupServers.Single().Secure);
            Assert.Equal("h", back.Cmd.Con.Single().Host);

            CloudBson writer = new CloudBson { stream = new MemoryStream() };
            Assert.True(writer.bsonSerialize(new DeviceRequest21 { HostName = "pc", RequestType = RequestTypeEnum.Registration }));
            writer.stream.Position = 0;
            DeviceRequest21 req;
            Assert.True(new CloudBson().bsonDeserialize(writer.stream, out req));
            Assert.Equal("pc", req.HostName);
        }

        private static byte[] Response(DeviceResponseStatusEnum status, params GroupServer[] servers)
        {
            DeviceResponse21 r = new DeviceResponse21 { Status = status, Key = "device-key", Message = "m" };
            r.GroupServers.AddRange(servers);
            return BSonUtil.bsonSerialize(r);
        }

        // GetFitcDetails itself reads the boot time over WMI first, which Mono does not implement;
        // these cover its HTTP exchange and its ini files.
        [Fact]
        public void RegistrationRequestIsPostedAsBsonAndTheReplyRead()
        {
            using (TestServer server = new TestServer())
            {
                server.Reply = r => Response(DeviceResponseStatusEnum.RegistrationFITC, new GroupServer { Host = "127.0.0.1", Port = 41796 });
                DeviceRequest req = new DeviceRequest { RequestType = RequestTypeEnum.Registration, Ver = "1.0", Key = "k" };
                MemoryStream resp = new MemoryStream();
                string status = new BsonHttpClient().HttpBsonStream(server.Url + "api/Registration", BSonUtil.bsonSerialize(req), ref resp, true, "POST", false);

                Assert.StartsWith("200", status);
                SeenRequest seen = server.Requests.Single();
                Assert.Equal("POST", seen.Method);
                DeviceRequest sent;
                Assert.True(BSonUtil.bsonDeserialize(new MemoryStream(seen.Body), out sent));
                Assert.Equal("1.0", sent.Ver);
                DeviceResponse21 reply;
                Assert.True(BSonUtil.bsonDeserialize(resp, out reply));
                Assert.Equal(DeviceResponseStatusEnum.RegistrationFITC, reply.Status);
                Assert.Equal(41796u, reply.GroupServers.Single().Port);

                resp = new MemoryStream();
                new BsonHttpClient().HttpBsonStream("http://127.0.0.1:" + TestServer.FreePort() + "/", BSonUtil.bsonSerialize(req), ref resp, true, "POST", false);
                Assert.Null(resp);
            }
        }

        [Fact]
        public void RegistrationUrlComesFromFitcIniAndCounterGoesToConsoleIni()
        {
            using (TempDir dir = new TempDir())
            {
                Environment.SetEnvironmentVariable("CRESTRON_SETTINGS", dir.Path + Path.DirectorySeparatorChar);
                FITCUtil fitc = new FITCUtil();
                Assert.Equal("https://api.registration.example/api/Registration", fitc.FITCURLString());
                File.WriteAllText(dir.File("fitc.ini"), "[FITC]\r\nURL=http://127.0.0.1:8080/api/Registration\r\n");
                Assert.Equal("http://127.0.0.1:8080/api/Registration", fitc.FITCURLString());

                Environment.SetEnvironmentVariable("CRESTRON_SETTINGS", dir.Path);
                Assert.True(fitc.SetFITCString("Registration", "1"));
                Assert.True(fitc.SetFITCString("Registration", "0"));
                Assert.Equal("0", fitc.IniReadValue("FITC", "Registration", dir.File("console.ini")));
                Assert.Equal("0", fitc.FITCRegistrationString());
            }
        }
    }

    public class SecureConfigTests
    {
        [Fact]
        public void InitReadsSslModeFromSecureIni()
        {
            using (TempDir dir = new TempDir())
            {
                Environment.SetEnvironmentVariable("CRESTRON_SETTINGS", dir.Path);
                CSecureConfig cfg = new CSecureConfig();

                File.WriteAllText(dir.File("Secure.ini"), "[Secure]\r\nSSL=C\r\n");
                cfg.init();
                Assert.True(CSecureConfig.GetSSLEnable());
                Assert.True(CSecureConfig.GetSSLCAEnable());

                File.WriteAllText(dir.File("Secure.ini"), "[Secure]\r\nSSL=S\r\n");
                cfg.init();
                Assert.True(CSecureConfig.GetSSLEnable());
                Assert.False(CSecureConfig.GetSSLCAEnable());

                File.Delete(dir.File("Secure.ini"));
                cfg.init();
                Assert.False(CSecureConfig.GetSSLEnable());
            }
        }
    }

    public class MsgQueueTests
    {
        [Fact]
        public void PushedMessagesAreDispatchedInOrder()
        {
            MsgQueue queue = new MsgQueue(3);
            queue.Initialize();
            List<object> seen = new List<object>();
            CountdownEvent count = new CountdownEvent(6);
            ManualResetEvent started = new ManualResetEvent(false), pushed = new ManualResetEvent(false);
            // The first message holds the dispatcher until the rest are queued.
            queue.DispatchMsgEvent += (sender, msg) => { if ((int)msg == 0) { started.Set(); pushed.WaitOne(10000); } lock (seen) seen.Add(msg); count.Signal(); return true; };
            queue.PushMsg(0);
            Assert.True(started.WaitOne(10000));
            queue.PushMsg(2);
            queue.PushMsg(3);
            queue.PushMsgHead(1);
            queue.PushMsg(4);
            queue.PushMsg(5);
            pushed.Set();
            Assert.True(count.Wait(10000));
            Assert.Equal(6, seen.Count);
            Assert.Equal(seen.OrderBy(o => (int)o), seen);
            queue.Dispose();
        }

        [Fact]
        public void NoDispatchPushWaitsForPopAndFullQueueDrops()
        {
            MsgQueue queue = new MsgQueue(4);
            queue.Initialize();
            queue.MaxMsgCountInQueue = 2;
            int dispatched = 0;
            queue.DispatchMsgEvent += (s, m) => { Interlocked.Increment(ref dispatched); return true; };
            queue.PushMsgNoDispatch("a");
            queue.PushMsgNoDispatch("b");
            queue.PushMsgNoDispatch("c");
            Assert.Equal("a", queue.PopMsg());
            Assert.Equal("b", queue.PopMsg());
            Assert.Null(queue.PopMsg());
            Assert.Equal(0, dispatched);
            queue.Dispose();
        }
    }

    public class FileUtilTests
    {
        [Fact]
        public void HashIsBase64OfSha256()
        {
            byte[] expected = Enumerable.Range(0, 32).Select(i => Convert.ToByte(
                "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad".Substring(i * 2, 2), 16)).ToArray();
            Assert.Equal(Convert.ToBase64String(expected), HashUtil.GetHashSha256("abc"));
        }

        [Fact]
        public void ZipFilesPacksTheFolderButNotTheArchiveItself()
        {
            using (TempDir dir = new TempDir())
            {
                File.WriteAllText(dir.File("a.log"), "first");
                File.WriteAllBytes(dir.File("b.bin"), Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray());
                string zip = dir.File("logs.zip");
                ZipUtil.ZipFiles(zip, dir.Path);

                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    Assert.Equal(2, archive.Entries.Count);
                    using (StreamReader r = new StreamReader(archive.Entries.Single(e => e.FullName.EndsWith("a.log")).Open()))
                        Assert.Equal("first", r.ReadToEnd());
                    MemoryStream ms = new MemoryStream();
                    archive.Entries.Single(e => e.FullName.EndsWith("b.bin")).Open().CopyTo(ms);
                    Assert.Equal(File.ReadAllBytes(dir.File("b.bin")), ms.ToArray());
                }
            }
        }
    }

    public class InputTests
    {
        private class RecordingHIDMgr : HIDMgr
        {
            public readonly List<string> Keys = new List<string>();
            protected override void InjectKeyDown(ushort wVk) { Keys.Add("down " + (VK)wVk); }
            protected override void InjectKeyUp(ushort wVk) { Keys.Add("up " + (VK)wVk); }
        }

        [Fact]
        public void RemoteKeysAreMappedAndInjected()
        {
            using (RecordingHIDMgr mgr = new RecordingHIDMgr())
            {
                mgr.Initialize();
                mgr.OnKeyStateChanged(4, 0, true);          // 'a' down
                mgr.OnKeyStateChanged(5, 0, true);          // 'b' replaces it
                mgr.OnKeyStateChanged(5, 0, false);
                mgr.OnKeyStateChanged(0, 0x02, true);       // left shift down
                mgr.OnKeyStateChanged(0, 0x03, true);       // left ctrl added
                mgr.OnKeyStateChanged(0, 0x02, true);       // left ctrl released
                mgr.OnKeyStateChanged(0, 0, false);         // shift released
                Assert.Equal(new[] { "down VK_A", "up VK_A", "down VK_B", "up VK_B", "down VK_SHIFT", "down VK_CONTROL", "up VK_CONTROL", "up VK_SHIFT" }, mgr.Keys);
            }
        }

        [Fact]
        public void HeldKeyIsReleasedByTheTimeout()
        {
            using (RecordingHIDMgr mgr = new RecordingHIDMgr())
            {
                mgr.Initialize();
                mgr.OnKeyStateChanged(40, 0, true);
                Thread.Sleep(1600);
                Assert.Equal(new[] { "down VK_RETURN", "up VK_RETURN" }, mgr.Keys);
            }
        }

        [Fact]
        public void KeyMapLeavesUnmappedCodesAtZero()
        {
            Assert.Equal((ushort)VK.VK_F12, HIDKeyMap.ConvertHidkeyCodeToWVK(69));
            Assert.Equal(0, HIDKeyMap.ConvertHidkeyCodeToWVK(50));
            Assert.Equal((ushort)VK.VK_RWIN, HIDKeyMap.ConvertHidKeyModToWVK((ushort)HIDMod.RightGui));
            Assert.Equal(0, HIDKeyMap.ConvertHidKeyModToWVK(0x03));
        }
    }

    public class ClipboardTests
    {
        [Fact]
        public void PlainTextIsSentAsNumberedPackets()
        {
            using (TempDir dir = new TempDir())
            {
                List<string> packets = new List<string>();
                ManualResetEvent end = new ManualResetEvent(false);
                ClipBoardInterface cb = new ClipBoardInterface(dir.Path, (s, e) =>
                {
                    string p = ((ClipboardPacketArgs)e).packet;
                    lock (packets) packets.Add(p);
                    if (p.Contains(ClipBoardInterface.END_FILE_TAG)) end.Set();
                }, null);
                cb.BeginPlaintextSend("hi");
                Assert.True(end.WaitOne(10000));
                Assert.Equal(new[] { "1\nPlainText\n", "2\nData\nhi", "3\nFileEnd\n" }, packets);
            }
        }
    }
}
