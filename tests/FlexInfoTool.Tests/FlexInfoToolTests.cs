using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using FlexInfoTool;
using MiveLor.Helpers.AutoDiscover;
using MiveLor.Helpers.AutoUpdate;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FlexInfoTool.Tests
{
    public class CommandListTests
    {
        [Theory]
        [InlineData("TS-1070", "ver")]
        [InlineData("MERCURY", "ver")]
        [InlineData("UC-2", "get-device-status")]
        [InlineData("SOMETHING", null)]
        public void EveryModelHasAnEmbeddedListInTheLoadersForm(string Model, string FirstCmd)
        {
            // CommandLoader itself shows WPF message boxes, which this runtime lacks; this reads the
            // list CommandManager names the way LoadResource does.
            string Resource = CommandManager.GetResourceFromDevice(Model);
            using (var Stream = typeof(CommandManager).Assembly.GetManifestResourceStream(Resource))
            {
                Assert.NotNull(Stream);
                var Json = JObject.Parse(new StreamReader(Stream, Encoding.ASCII).ReadToEnd());
                var Commands = (JArray)Json["CommandList"];
                Assert.Equal(FirstCmd, (string)Commands.FirstOrDefault()?["Cmd"]);
                Assert.All(Commands, c => int.Parse(c["Timeout"].ToString()));
            }
        }

        [Fact]
        public void GroupsExpandIntoSublists()
        {
            var Cmd = new Command("rd {1-2} {9,a}");
            Assert.Equal(new[] { "rd 1 9", "rd 1 A", "rd 2 9", "rd 2 A" }, Cmd.GetSublist().Select(c => c.Cmd));
        }
    }

    public class CommandProcessTests
    {
        [Fact]
        public void CrestronCommandWithLongOutputRunsToItsEnd()
        {
            var Cmd = new CommandProcess();
            string Error = null;
            Cmd.CmdError += (s, e) => Error = e.Message;
            var Run = System.Threading.Tasks.Task.Run(() => Cmd.StartCrestronCommand("/bin/sh", "-c \"head -c 200000 /dev/zero\""));
            Assert.True(Run.Wait(30000));
            Assert.Null(Error);
        }
    }

    public class DiscoveryTests
    {
        [Fact]
        public void ReplyToTheQueryIsRaisedAsADevice()
        {
            using (var Device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                AutoDiscovery.Port = ((IPEndPoint)Device.Client.LocalEndPoint).Port;
                DiscoveredDevice Found = null;
                var Got = new ManualResetEventSlim();
                EventHandler<DiscoveredDeviceEventArgs> Handler = (s, e) => { Found = e.Device; Got.Set(); };
                AutoDiscovery.OnDeviceDiscovered += Handler;
                try
                {
                    AutoDiscovery.Discover(IPAddress.Loopback);

                    IPEndPoint From = null;
                    byte[] Query = Device.Receive(ref From);
                    Assert.Equal(AutoDiscovery.QueryType, Query[0]);

                    byte[] Reply = new byte[10 + 256 + 128];
                    Reply[0] = AutoDiscovery.ResponseType;
                    Encoding.ASCII.GetBytes("panel-1").CopyTo(Reply, 10);
                    Encoding.ASCII.GetBytes("TS-1070 [v1.2.3.4 (Jan 01 2024), #80A00123] @E-00107f112233").CopyTo(Reply, 266);
                    Device.Send(Reply, Reply.Length, From);

                    Assert.True(Got.Wait(5000));
                }
                finally
                {
                    AutoDiscovery.OnDeviceDiscovered -= Handler;
                }

                Assert.Equal("panel-1", Found.Hostname);
                Assert.Equal("TS-1070", Found.ModelName);
                Assert.Equal(new Version(1, 2, 3, 4), Found.FirmwareVersion);
                Assert.Equal("00107F112233", Found.MacAddress.ToString());
                Assert.Equal("127.0.0.1", Found.IpAddress.ToString());
                Assert.Equal("1610CRR00291", Found.SerialNumber);
            }
        }

        [Fact]
        public void OtherPacketsAreIgnored()
        {
            Assert.Null(AutoDiscovery.ParseResponse(new byte[400], new IPEndPoint(IPAddress.Loopback, 1)));
            Assert.Null(AutoDiscovery.ParseResponse(new byte[] { AutoDiscovery.ResponseType, 0 }, new IPEndPoint(IPAddress.Loopback, 1)));
        }
    }

    public class AutoUpdateTests
    {
        [Fact]
        public void ManifestIsReadAndDownloadCheckedByMd5()
        {
            byte[] Installer = Encoding.ASCII.GetBytes("installer bytes");
            string Md5;
            using (var md5 = MD5.Create())
                Md5 = BitConverter.ToString(md5.ComputeHash(Installer)).Replace("-", "").ToLowerInvariant();

            using (var Server = new TestHttpServer(ctx =>
            {
                if (ctx.Request.Url.AbsolutePath == "/flexinfotool/UpdateManifest.json")
                    return "{\"DeviceName\":\"FlexInfoTool\",\"FileVersion\":\"9.9.9.9\",\"Md5Hash\":\"" + Md5 + "\",\"FileName\":\"setup.msi\"}";
                return null;
            }))
            {
                var Urls = FileDownloader.GetManifestUrl("Flex InfoTool", Server.Url);
                Assert.True(FileDownloader.UceManifest(out JsonAuManifest Manifest, Urls.ManifestUrl));
                Assert.Equal(new Version(9, 9, 9, 9), Manifest.FileVersion);
                Assert.False(FileDownloader.CheckIfExist(Urls.AppUrl + "missing.msi", 5000));
            }

            var File = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(File, Installer);
            Assert.Equal(Md5, Md5Hash.GetMd5Hash(File));
            System.IO.File.Delete(File);
        }
    }
}
