using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Crestron.Net.Socket;
using Crestron.Net.Utils.Win32;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    /// <summary>
    /// What only the process's insides can show, on the main window in the test host: there is no
    /// HID device to report to the Videobar 70 slave, and no Windows power broadcast.
    /// </summary>
    public class MainWindowTests : IClassFixture<ProgramFixture>
    {
        private const int EnterStandby = 0x4615;
        private const int ExitStandby = 0x463E;

        private readonly ProgramFixture m_fx;

        public MainWindowTests(ProgramFixture fx)
        {
            m_fx = fx;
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

        private void PowerBroadcast(byte data)
        {
            PInvoke.POWERBROADCAST_SETTING ps = new PInvoke.POWERBROADCAST_SETTING
            {
                PowerSetting = new Guid(0x02731015, 0x4510, 0x4526, 0x99, 0xe6, 0xe5, 0xa1, 0x7e, 0xbd, 0x1a, 0xea),
                DataLength = 4,
                Data = data,
            };
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(ps));
            try
            {
                Marshal.StructureToPtr(ps, p, false);
                object[] args = { Message.Create(m_fx.Window.Handle, 0x218, IntPtr.Zero, p) };
                typeof(MainWindow).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_fx.Window, args);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        [Fact]
        public void MonitorPowerSendsStandbyJoins()
        {
            // The touch screen slave (49350).
            m_fx.Firmware.CreateSlave((int)SlaveType.TSV);
            var rx = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipClient device = Wait.Retry(() => FirmwareIpcTests.Device(49350, rx)))
            {
                // Display off: the touch screen gets the standby pulse and the firmware the
                // system join from SlaveMgr; display on does the same with the exit joins.
                PowerBroadcast(0);
                Assert.Equal(1, Wait.Take(rx, e => e.CnsMsg != null && e.CnsMsg.MsgId == EnterStandby).CnsMsg.IntValue);
                Assert.Equal((int)SlaveType.SlaveMgr, m_fx.Firmware.Next(0x21, EnterStandby).Slave);

                PowerBroadcast(1);
                Assert.Equal(1, Wait.Take(rx, e => e.CnsMsg != null && e.CnsMsg.MsgId == ExitStandby).CnsMsg.IntValue);
                Assert.Equal((int)SlaveType.SlaveMgr, m_fx.Firmware.Next(0x21, ExitStandby).Slave);
            }
        }
    }
}
