using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Crestron.Net.Socket;
using Crestron.Net.Utils.Http.Client.FITC;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    public partial class FirmwareIpcTests
    {
        private const int TraceFlagJoin = 21633;

        private bool StbyTest()
        {
            return (bool)typeof(MainWindow).GetProperty("EnableStbyTest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_fx.Window);
        }

        private string Settings(string file)
        {
            return Path.Combine(m_fx.Root, "settings", file);
        }

        [Fact]
        public void SlaveMgrTraceFlagKeepsStandbyTestInDebugIni()
        {
            m_fx.Firmware.CreateSlave((int)SlaveType.SlaveMgr);

            // Bit 1024 enables the standby test and stores it; bit 2048 disables it again.
            m_fx.Firmware.Analog((int)SlaveType.SlaveMgr, TraceFlagJoin, 1024);
            Assert.True(Wait.Until(() => StbyTest()));
            Assert.Contains("EnableStandbyTest=1", File.ReadAllText(Settings("~debug.ini")));

            m_fx.Firmware.Analog((int)SlaveType.SlaveMgr, TraceFlagJoin, 2048);
            Assert.True(Wait.Until(() => !StbyTest()));
            Assert.Contains("EnableStandbyTest=0", File.ReadAllText(Settings("~debug.ini")));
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
        public void Videobar70ReportsBecomeJoins()
        {
            m_fx.Firmware.CreateSlave((int)SlaveType.Videobar70Slv);
            var slaves = (System.Collections.IDictionary)typeof(IpcServer)
                .GetField("m_dictSlaves", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_fx.Ipc);
            Assert.True(Wait.Until(() => slaves.Contains(SlaveType.Videobar70Slv)));
            object bar = slaves[SlaveType.Videobar70Slv];
            MethodInfo onData = bar.GetType().GetMethod("OnHidData", BindingFlags.NonPublic | BindingFlags.Instance);

            // Lines as the HID handler words them.
            onData.Invoke(bar, new object[] { "[10:00:00.000]    Software Version: 1.2.3" });
            onData.Invoke(bar, new object[] { "[10:00:00.001]    People Count:4" });
            onData.Invoke(bar, new object[] { "[10:00:00.002]    PIP Status:1" });
            onData.Invoke(bar, new object[] { "[10:00:00.003]    01-31-2E-32" });

            Assert.Equal("1.2.3", m_fx.Firmware.Next(0x43, 0x6c4c).Value);
            Assert.Equal("4", m_fx.Firmware.Next(0x22, 0x6c36).Value);
            Assert.Equal("1", m_fx.Firmware.Next(0x21, 0x6cb6).Value);
            Assert.Equal("0", m_fx.Firmware.Next(0x21, 0x6cb7).Value);
        }

        [Fact]
        public void FitcReadsUrlFromFitcIniAndConnectsToGroupServer()
        {
            TcpListener group = new TcpListener(IPAddress.Loopback, 0);
            group.Start();
            int port = ((IPEndPoint)group.LocalEndpoint).Port;
            IDisposable fitc = null;
            File.WriteAllText(Settings("fitc.ini"), "[FITC]\r\nURL=http://127.0.0.1:9/api/Registration\r\n");
            try
            {
                Type t = typeof(MainWindow).Assembly.GetType("Crestron.UtsSlaveMgr.SlaveFITC");
                fitc = (IDisposable)Activator.CreateInstance(t, new object[] { m_fx.Ipc, m_fx.Window, SlaveType.FITC });
                Assert.Equal("http://127.0.0.1:9/api/Registration", t.GetMethod("FITCURLString").Invoke(fitc, null));

                // The registration lookup asks WMI for the boot time, which Mono lacks; the test
                // hands the slave the server list that lookup returns.
                FITCUtil details = new FITCUtil();
                details.GroupServers.Add(new GroupServer { Host = "127.0.0.1", Port = (uint)port, Secure = CLOUD_FITC_SCEURE.INSECURE });
                t.GetField("m_FITCDetails", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fitc, details);
                t.GetMethod("InitializeTcpClientCipServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fitc, null);
                t.GetMethod("InitConnect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fitc, null);

                var accept = group.AcceptTcpClientAsync();
                Assert.True(accept.Wait(15000));
                accept.Result.Close();
                // A missing retry count is written back as the default.
                Assert.Contains("MAXRETRIES=5", File.ReadAllText(Settings("console.ini")));
            }
            finally
            {
                fitc?.Dispose();
                group.Stop();
            }
        }
    }
}
