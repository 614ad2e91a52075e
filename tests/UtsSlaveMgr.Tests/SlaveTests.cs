using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Crestron.Net.Socket;
using Crestron.Net.Utils.Http.Bson;
using Crestron.Net.Utils.Http.Client.FITC;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    public partial class FirmwareIpcTests
    {
        private const int TraceFlagJoin = 21633;

        private string Settings(string file)
        {
            return Path.Combine(m_fx.Settings, file);
        }

        private string SettingsText(string file)
        {
            return File.Exists(Settings(file)) ? File.ReadAllText(Settings(file)) : "";
        }

        [Fact]
        public void SlaveMgrTraceFlagKeepsStandbyTestInDebugIni()
        {
            // Bit 1024 enables the standby test and stores it; bit 2048 disables it again.
            m_fx.Firmware.Analog((int)SlaveType.SlaveMgr, TraceFlagJoin, 1024);
            Assert.True(Wait.Until(() => SettingsText("~debug.ini").Contains("EnableStandbyTest=1")));

            m_fx.Firmware.Analog((int)SlaveType.SlaveMgr, TraceFlagJoin, 2048);
            Assert.True(Wait.Until(() => SettingsText("~debug.ini").Contains("EnableStandbyTest=0")));
        }

        [Fact]
        public void DmTxSlottedJoinsDropTheUiSlots()
        {
            m_fx.Firmware.CreateSlave((int)SlaveType.DmTx);
            var rx = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipClient device = Wait.Retry(() => Device(49349, rx)))
            {
                // [1, 1, 3] reaches the transmitter on slot 3; [1, 1] goes without a slot.
                m_fx.Firmware.SlottedDigital((int)SlaveType.DmTx, new byte[] { 1, 1, 3 }, 21, 1);
                CnsMsg m = Wait.Take(rx, e => e.CnsMsg != null && e.CnsMsg.MsgId == 21).CnsMsg;
                Assert.Equal(new List<byte> { 3 }, m.Slots);

                m_fx.Firmware.SlottedDigital((int)SlaveType.DmTx, new byte[] { 1, 1 }, 22, 1);
                m = Wait.Take(rx, e => e.CnsMsg != null && e.CnsMsg.MsgId == 22).CnsMsg;
                Assert.True(m.Slots == null || m.Slots.Count == 0);

                // Other prefixes are dropped.
                m_fx.Firmware.SlottedDigital((int)SlaveType.DmTx, new byte[] { 2, 1, 3 }, 23, 1);
                m_fx.Firmware.SlottedDigital((int)SlaveType.DmTx, new byte[] { 1, 1 }, 24, 1);
                Assert.Equal(24, Wait.Take(rx, e => e.CnsMsg != null && (e.CnsMsg.MsgId == 23 || e.CnsMsg.MsgId == 24)).CnsMsg.MsgId);
            }
        }

        [Fact]
        public void FitcRegistersWithTheBootTimeAndConnectsToTheGroupServer()
        {
            TcpListener group = new TcpListener(IPAddress.Loopback, 0);
            group.Start();
            string url = "http://127.0.0.1:" + Wait.FreePort() + "/";
            using (HttpListener registration = new HttpListener())
            {
                try
                {
                    registration.Prefixes.Add(url);
                    registration.Start();
                    Task<HttpListenerContext> request = registration.GetContextAsync();
                    File.WriteAllText(Settings("fitc.ini"), "[FITC]\r\nURL=" + url + "api/Registration\r\n");
                    File.WriteAllText(m_fx.WmiData, "{\"Win32_OperatingSystem\":[{\"LastBootUpTime\":\"20261214013000.000000+000\",\"Primary\":true}]}");
                    m_fx.Firmware.CreateSlave((int)SlaveType.FITC);

                    // The slave registers 60 s after it is made, with the boot time WMI gives.
                    Assert.True(request.Wait(90000), "no registration; UtsSlaveMgr.log: " + m_fx.Log);
                    MemoryStream body = new MemoryStream();
                    request.Result.Request.InputStream.CopyTo(body);
                    body.Position = 0;
                    DeviceRequest sent;
                    Assert.True(BSonUtil.bsonDeserialize(body, out sent));
                    Assert.Equal("2026-12-14T01:30:00Z", sent.Boot);

                    DeviceResponse21 reply = new DeviceResponse21 { Status = DeviceResponseStatusEnum.RegistrationFITC, Key = "device-key", Message = "m" };
                    reply.GroupServers.Add(new GroupServer { Host = "127.0.0.1", Port = (uint)((IPEndPoint)group.LocalEndpoint).Port, Secure = CLOUD_FITC_SCEURE.INSECURE });
                    byte[] bytes = BSonUtil.bsonSerialize(reply);
                    request.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    request.Result.Response.Close();

                    Task<TcpClient> accept = group.AcceptTcpClientAsync();
                    Assert.True(accept.Wait(15000), "no connection to the group server; UtsSlaveMgr.log: " + m_fx.Log);
                    accept.Result.Close();
                }
                finally
                {
                    group.Stop();
                }
            }
        }
    }
}
