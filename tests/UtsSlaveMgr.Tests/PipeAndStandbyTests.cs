using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Crestron.Net.Socket;
using Crestron.UtsSlaveMgr;
using Crestron.Net.Utils.Win32;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    public partial class FirmwareIpcTests
    {
        private const int EnterStandby = 0x4615;
        private const int ExitStandby = 0x463E;

        // The remote side of the slaves' pipes: a 4-byte little-endian length, then UTF-8.
        private static string ReadFrame(Stream s)
        {
            byte[] len = ReadBytes(s, 4);
            return Encoding.UTF8.GetString(ReadBytes(s, BitConverter.ToInt32(len, 0)));
        }

        private static byte[] ReadBytes(Stream s, int count)
        {
            byte[] buf = new byte[count];
            for (int read = 0; read < count;)
            {
                Task<int> n = s.ReadAsync(buf, read, count - read);
                Assert.True(n.Wait(10000) && n.Result > 0, "pipe read");
                read += n.Result;
            }
            return buf;
        }

        private static void WriteFrame(Stream s, string str)
        {
            byte[] data = Encoding.UTF8.GetBytes(str);
            s.Write(BitConverter.GetBytes(data.Length), 0, 4);
            s.Write(data, 0, data.Length);
            s.Flush();
        }

        private static NamedPipeServerStream PipeServer(string name)
        {
            return new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        [Fact]
        public void CrPipeAsksForUpdateAndCarriesJoinsBothWays()
        {
            // No registry value: the slave uses its default pipe name.
            using (NamedPipeServerStream remote = PipeServer("CR2_IP_SM"))
            {
                Task connected = remote.WaitForConnectionAsync();
                m_fx.Firmware.CreateSlave((int)SlaveType.CRSlave);
                Assert.True(connected.Wait(10000));

                // Connected while the firmware is up: the slave asks for the current joins.
                Assert.Equal((int)SlaveType.CRSlave, Wait.Take(m_fx.Firmware.Msgs, m => m.Type == 0x54).Slave);

                m_fx.Firmware.Digital((int)SlaveType.CRSlave, 5, 1);
                Assert.Equal("{\"MsgDic\":{\"DigitalJoin\":\"{\\\"Join\\\":\\\"5\\\",\\\"Value\\\":\\\"1\\\"}\"}}", ReadFrame(remote));

                WriteFrame(remote, "{\"MsgDic\":{\"PSerialJoin\":\"{\\\"Join\\\":\\\"9\\\",\\\"Value\\\":\\\"hi\\\"}\"}}");
                IpcMsg msg = m_fx.Firmware.Next(0x43, 9);
                Assert.Equal("hi", msg.Value);
                Assert.Equal((int)SlaveType.CRSlave, msg.Slave);
            }
        }

        [Fact]
        public void UcprPipeSendsUrgentJoinsAtOnceAndDebouncesTheRest()
        {
            using (NamedPipeServerStream remote = PipeServer("CR_IP_SM"))
            {
                Task connected = remote.WaitForConnectionAsync();
                m_fx.Firmware.CreateSlave((int)SlaveType.UCPR);
                Assert.True(connected.Wait(10000));

                // 27753 goes 1 then 0 inside the debounce window: only its last value is written,
                // after the immediate 27770.
                m_fx.Firmware.Digital((int)SlaveType.UCPR, 27753, 1);
                m_fx.Firmware.Digital((int)SlaveType.UCPR, 27753, 0);
                m_fx.Firmware.Digital((int)SlaveType.UCPR, 27770, 1);
                Assert.Contains("\\\"Join\\\":\\\"27770\\\",\\\"Value\\\":\\\"1\\\"", ReadFrame(remote));
                Assert.Contains("\\\"Join\\\":\\\"27753\\\",\\\"Value\\\":\\\"0\\\"", ReadFrame(remote));

                WriteFrame(remote, "{\"MsgDic\":{\"AnalogJoin\":\"{\\\"Join\\\":\\\"30\\\",\\\"Value\\\":\\\"7\\\"}\"}}");
                IpcMsg msg = m_fx.Firmware.Next(0x22, 30);
                Assert.Equal("7", msg.Value);
                Assert.Equal((int)SlaveType.UCPR, msg.Slave);
            }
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
            // The touch screen slave (49350); the CCSTx device port is left to the CCSTx test.
            m_fx.Firmware.CreateSlave((int)SlaveType.TSV);
            var rx = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipClient device = Wait.Retry(() => Device(49350, rx)))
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

        [Fact]
        public void DeviceClearAllRequestsFirmwareUpdate()
        {
            m_fx.Firmware.CreateSlave((int)SlaveType.RigelDock);
            var rx = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipClient device = Wait.Retry(() => Device(49354, rx)))
            {
                device.SendUpdateRequest(1);
                Assert.Equal((int)SlaveType.RigelDock, Wait.Take(m_fx.Firmware.Msgs, m => m.Type == 0x54).Slave);
            }
        }
    }
}
