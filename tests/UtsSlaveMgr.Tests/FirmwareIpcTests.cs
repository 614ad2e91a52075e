using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Crestron.Net.Socket;
using Crestron.Net.Utils;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    /// <summary>
    /// UtsSlaveMgr.exe from its own start, seen from outside: the firmware's socket, the devices'
    /// sockets, pipes, the log and the settings files.
    /// </summary>
    public partial class FirmwareIpcTests : IClassFixture<ProgramProcess>
    {
        private readonly ProgramProcess m_fx;

        public FirmwareIpcTests(ProgramProcess fx)
        {
            m_fx = fx;
        }

        internal static CnTcpCipClient Device(int port, BlockingCollection<TcpCipEventArgs> rx)
        {
            CnTcpCipClient client = new CnTcpCipClient();
            client.CipEvent += (s, e) => rx.Add(e);
            client.Initialize("127.0.0.1", port, 0x03, 1, Encoding.ASCII);
            Wait.Take(rx, e => e.CipEventType == TcpCipEventType.Connect);
            // The slave takes the new socket just after the connect reply.
            System.Threading.Thread.Sleep(500);
            return client;
        }

        [Fact]
        public void StartupWritesLogAndConnectsFirmware()
        {
            Assert.True(m_fx.Firmware.Connected);
            Assert.True(Wait.Until(() => m_fx.Log.Contains("Connected by firmware")), "UtsSlaveMgr.log: " + m_fx.Log);
        }

        [Fact]
        public void CcsTxSlaveRelaysFirmwareJoinsToDevice()
        {
            m_fx.Firmware.CreateSlave((int)SlaveType.CCSTx);
            var rx = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipClient device = Wait.Retry(() => Device(49352, rx)))
            {
                // The transmitter slave only passes the firmware's joins on; it keeps the base
                // class's empty inbound handlers.
                m_fx.Firmware.Digital((int)SlaveType.CCSTx, 7, 1);
                m_fx.Firmware.Serial((int)SlaveType.CCSTx, 9, "abc");
                Assert.Equal(1, Wait.Take(rx, e => e.CnsMsg != null && e.CnsMsg.MsgId == 7).CnsMsg.IntValue);
                Assert.Equal("abc", Wait.Take(rx, e => e.CnsMsg != null && e.CnsMsg.MsgId == 9).CnsMsg.StringValue);
            }
        }

        [Fact]
        public void AvBoardTranslatesCcs200Joins()
        {
            m_fx.Firmware.CreateSlave((int)SlaveType.AVBoard);
            var rx = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipClient device = Wait.Retry(() => Device(49348, rx)))
            {
                // HDMI 1 output enable becomes the board's enable join on the HDMI output 1 slot.
                // The board may be connected before the slave has taken its socket: send again.
                CnsMsg m = null;
                for (int i = 0; i < 5 && m == null; i++)
                {
                    m_fx.Firmware.Digital((int)SlaveType.AVBoard, 0x6ac6, 1);
                    try { m = Wait.Take(rx, e => e.CnsMsg != null && e.CnsMsg.MsgId == 0x1e2, 3000).CnsMsg; }
                    catch (TimeoutException) { }
                }
                Assert.NotNull(m);
                Assert.Equal(new List<byte> { 0x12 }, m.Slots);

                // An EDID report on the DM output slot reaches the firmware as the CCS200 join.
                device.SendDigital(1, 0x1e0, 1, new List<byte> { 0x11 });
                Assert.Equal((int)SlaveType.AVBoard, m_fx.Firmware.Next(0x21, 0x6AC5).Slave);
            }
        }

        private void TraceCmd(int level)
        {
            byte[] p = new byte[6];
            int i = 0;
            DH.PackInt16(p, ref i, (int)CmpType.Trace);
            DH.PackInt32(p, ref i, level);
            m_fx.Firmware.Send(0x3B, (int)SlaveType.SlaveMgr, p);
        }

        [Fact]
        public void TraceCmdSetsTraceLevel()
        {
            // At error level a join from the firmware is not traced; at verbose level it is.
            TraceCmd(1);
            m_fx.Firmware.Digital((int)SlaveType.SlaveMgr, 11, 1);
            TraceCmd(4);
            m_fx.Firmware.Digital((int)SlaveType.SlaveMgr, 12, 1);
            Assert.True(Wait.Until(() => m_fx.Log.Contains("SendDigital From firmware, join=12,")));
            Assert.DoesNotContain("SendDigital From firmware, join=11,", m_fx.Log);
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
