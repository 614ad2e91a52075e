using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Crestron.Net.Socket;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    public class OccupancySensorTests
    {
        private const int Slave = (int)SlaveType.OccupancySensorSlave;
        // Digital.SENSOR_OCCUPANCY_OCCUPIED/VACANT, OCCUPANCY_SENSOR_CONNECTED/DISCONNECTED and
        // Serial.OCCUPANCY_SENSOR_IP_ADDRESS (internal to the program).
        private const int Occupied = 0x6c93, Vacant = 0x6c94, Connected = 0x6ca1, Disconnected = 0x6ca2, IpAddress = 0x8133;

        [Fact]
        public void SensorThatStopsHeartbeatsIsReportedGone()
        {
            using (ProgramProcess program = new ProgramProcess())
            {
                Firmware fw = program.Firmware;
                fw.CreateSlave(Slave);
                var rx = new BlockingCollection<TcpCipEventArgs>();
                // The client retries by itself until the slave listens.
                CnTcpCipClient sensor = new CnTcpCipClient();
                sensor.CipEvent += (s, e) => rx.Add(e);
                sensor.Initialize("127.0.0.1", (int)TcpPort.Cip, 0x05, 1, Encoding.ASCII);
                DateTime closed;
                try
                {
                    Wait.Take(rx, e => e.CipEventType == TcpCipEventType.Connect, 20000);
                    Assert.Equal("1", fw.Next(0x21, Connected).Value);
                    Assert.Equal("127.0.0.1", fw.Next(0x43, IpAddress).Value);

                    // Join 1 is occupied and join 2 vacant, sent without slots.
                    sensor.SendDigital(1, 1, 1, null);
                    Assert.Equal("1", fw.Next(0x21, Occupied).Value);
                    sensor.SendDigital(1, 2, 1, null);
                    Assert.Equal("1", fw.Next(0x21, Vacant).Value);

                    // The library's client sends its own heartbeats (two every three seconds).
                    Thread.Sleep(5000);
                    Assert.Throws<TimeoutException>(() => fw.Next(0x21, Disconnected, 100));
                }
                finally
                {
                    closed = DateTime.Now;
                    // Heartbeats stop and the connection closes (after a 2 s disconnect request).
                    sensor.Dispose();
                }

                Assert.Equal("1", fw.Next(0x21, Disconnected, 40000).Value);
                double after = (DateTime.Now - closed).TotalSeconds;
                Assert.True(after > 15, "reported gone " + after + " s after the sensor closed");
                Assert.Equal("", fw.Next(0x43, IpAddress).Value);
                Assert.Equal("1", fw.Next(0x21, Vacant).Value);
            }
        }

        [Fact]
        public void SilentSensorIsDisconnectedOnceReportedGone()
        {
            using (ProgramProcess program = new ProgramProcess())
            {
                Firmware fw = program.Firmware;
                fw.CreateSlave(Slave);
                // A sensor that connects, sends one heartbeat and then falls silent with its
                // connection left open.
                using (TcpClient sensor = Wait.Retry(() => new TcpClient("127.0.0.1", (int)TcpPort.Cip)))
                {
                    int len = 0;
                    NetworkStream stream = sensor.GetStream();
                    stream.Write(CnsPacker.PackCipConnect(0x05, 0, ref len), 0, len);
                    Assert.Equal("1", fw.Next(0x21, Connected).Value);
                    stream.Write(CnsPacker.PackHeartbeat(0, ref len), 0, len);

                    Assert.Equal("1", fw.Next(0x21, Disconnected, 40000).Value);
                    // The slave drops the connection: reads end (after a disconnect request).
                    stream.ReadTimeout = 15000;
                    byte[] buf = new byte[256];
                    while (stream.Read(buf, 0, buf.Length) > 0) { }
                }
            }
        }
    }
}
