using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Crestron.Net.Socket;
using UtsSlaveMgr.Tests;
using Xunit;

namespace NetSocket.Tests
{
    public class CipTests
    {
        [Fact]
        public void ClientAndServerExchangeJoins()
        {
            int port = Wait.FreePort();
            var toServer = new BlockingCollection<TcpCipEventArgs>();
            var toClient = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipServer server = new CnTcpCipServer())
            using (CnTcpCipClient client = new CnTcpCipClient())
            {
                server.CipEvent += (s, e) => toServer.Add(e);
                server.Initialize(port);
                client.CipEvent += (s, e) => toClient.Add(e);
                client.Initialize("127.0.0.1", port, 0x21, 7, Encoding.ASCII);

                TcpCipEventArgs connect = Wait.Take(toServer, e => e.CipEventType == TcpCipEventType.Connect);
                Assert.Equal(0x21, connect.DeviceId);
                Wait.Take(toClient, e => e.CipEventType == TcpCipEventType.Connect);

                client.SendDigital(7, 12, 1, null);
                client.SendAnalog(7, 300, 4321, null);
                client.SendSerial(7, 5, "hello", null);
                CnsMsg d = Wait.Take(toServer, e => e.CnsMsg != null && e.CnsMsg.MsgType == CnsMsgType.Digital).CnsMsg;
                Assert.Equal(12, d.MsgId);
                Assert.Equal(1, d.IntValue);
                CnsMsg a = Wait.Take(toServer, e => e.CnsMsg != null && e.CnsMsg.MsgType == CnsMsgType.Analog).CnsMsg;
                Assert.Equal(300, a.MsgId);
                Assert.Equal(4321, a.IntValue);
                CnsMsg sr = Wait.Take(toServer, e => e.CnsMsg != null && e.CnsMsg.MsgType == CnsMsgType.Serial).CnsMsg;
                Assert.Equal(5, sr.MsgId);
                Assert.Equal("hello", sr.StringValue);

                server.SendDigital(0x21, 3, 1, null);
                server.SendAnalog(0x21, 4, 65000, null);
                server.SendSerial(0x21, 9, "back", new List<byte> { 2 });
                Assert.Equal(3, Wait.Take(toClient, e => e.CnsMsg != null && e.CnsMsg.MsgType == CnsMsgType.Digital).CnsMsg.MsgId);
                Assert.Equal(65000, Wait.Take(toClient, e => e.CnsMsg != null && e.CnsMsg.MsgType == CnsMsgType.Analog).CnsMsg.IntValue);
                CnsMsg back = Wait.Take(toClient, e => e.CnsMsg != null && e.CnsMsg.MsgType == CnsMsgType.Serial).CnsMsg;
                Assert.Equal("back", back.StringValue);
                Assert.Equal(new List<byte> { 2 }, back.Slots);
            }
        }

        [Fact]
        public void ServerRaisesClientHeartbeatWithItsDeviceId()
        {
            int port = Wait.FreePort();
            var toServer = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipServer server = new CnTcpCipServer())
            using (CnTcpCipClient client = new CnTcpCipClient())
            {
                server.CipEvent += (s, e) => toServer.Add(e);
                server.Initialize(port);
                client.Initialize("127.0.0.1", port, 0x21, 7, Encoding.ASCII);

                // the client sends heartbeats by itself once connected
                TcpCipEventArgs hb = Wait.Take(toServer, e => e.CipEventType == TcpCipEventType.Heartbeat);
                Assert.Equal(0x21, hb.DeviceId);
                Assert.Equal("127.0.0.1", hb.DeviceAddr);
            }
        }

        [Fact]
        public void PseudoServerSendsSlottedJoins()
        {
            int port = Wait.FreePort();
            var got = new BlockingCollection<Tuple<int, byte, List<byte>, int, string>>();
            using (Firmware fw = new Firmware(port))
            using (CnTcpCipClientSocketPseudo client = new CnTcpCipClientSocketPseudo())
            {
                client.SocketEvent += (s, a) =>
                {
                    if (a.SocketEventType != SocketEventType.Data)
                        return;
                    int len = (int)a.CustParam;
                    int i = a.IntValue;
                    int type = DH.ReadUInt16(a.Data, ref i);
                    byte src = DH.ReadByte(a.Data, ref i);
                    DH.ReadByte(a.Data, ref i);
                    int end = DH.ReadInt32(a.Data, ref i) + i;
                    var slots = new List<byte>();
                    for (int n = DH.ReadByte(a.Data, ref i); n > 0; n--)
                        slots.Add(DH.ReadByte(a.Data, ref i));
                    int join = DH.ReadInt32(a.Data, ref i);
                    string value = type == (int)TcpCipPacketTypePseudo.Slotted_Serial
                        ? DH.ReadString(a.Data, ref i, DH.ReadInt16(a.Data, ref i)).TrimEnd((char)0)
                        : DH.ReadInt16(a.Data, ref i).ToString();
                    // the pseudo header's length must end where the body does
                    Assert.Equal(end, i);
                    got.Add(Tuple.Create(type, src, slots, join, value));
                    a.IntValue = i;
                    a.ParseResult = ParseResult.Ok;
                };
                client.Initialize("127.0.0.1", port);
                Assert.True(Wait.Until(() => fw.Client != null && client.Connected));

                fw.Client.SendDigital(new List<byte> { 1, 3 }, 40, 1, 5);
                fw.Client.SendAnalog(new List<byte>(), 41, -2, 5);
                fw.Client.SendSerial(new List<byte> { 7 }, 42, "slot text", 5);
                var d = Wait.Take(got, t => t.Item1 == (int)TcpCipPacketTypePseudo.Slotted_Digital);
                Assert.Equal(5, d.Item2);
                Assert.Equal(new List<byte> { 1, 3 }, d.Item3);
                Assert.Equal(40, d.Item4);
                Assert.Equal("1", d.Item5);
                var an = Wait.Take(got, t => t.Item1 == (int)TcpCipPacketTypePseudo.Slotted_Analog);
                Assert.Empty(an.Item3);
                Assert.Equal(41, an.Item4);
                Assert.Equal("-2", an.Item5);
                var sr = Wait.Take(got, t => t.Item1 == (int)TcpCipPacketTypePseudo.Slotted_Serial);
                Assert.Equal(new List<byte> { 7 }, sr.Item3);
                Assert.Equal(42, sr.Item4);
                Assert.Equal("slot text", sr.Item5);
            }
        }

        [Fact]
        public void ServerSetsClientCalendar()
        {
            int port = Wait.FreePort();
            var toServer = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipServer server = new CnTcpCipServer())
            using (TcpClient device = new TcpClient())
            {
                NetworkStream ns = ConnectDevice(server, device, port, toServer);
                Wait.Take(toServer, e => e.CipEventType == TcpCipEventType.Connect);

                server.SendCalendarSetTimeAndDate(0x33, "127.0.0.1", 13, 45, 30, 6, 15, 25);
                while (true)
                {
                    byte[] body = NextDataBody(ns);
                    if (body.Length > 3 && body[3] == (byte)CntPacketType.Calendar)
                    {
                        Assert.Equal(new byte[] { 8, 8, 0x0E, 13, 45, 30, 6, 15, 25 }, body.Skip(2).ToArray());
                        break;
                    }
                }
            }
        }

        [Fact]
        public void ServerQueriesReservedJoinsOfTheAskedKind()
        {
            int port = Wait.FreePort();
            var toServer = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipServer server = new CnTcpCipServer())
            using (TcpClient device = new TcpClient())
            {
                NetworkStream ns = ConnectDevice(server, device, port, toServer);
                int len = 0;
                byte[] hb = CnsPacker.PackHeartbeat(0, ref len);
                ns.Write(hb, 0, len);
                Wait.Take(toServer, e => e.CipEventType == TcpCipEventType.Heartbeat);

                server.SendReservedAnalogQuery(0x33, "127.0.0.1", null);
                server.SendReservedSerialQuery(0x33, "127.0.0.1", null);
                var kinds = new List<int>();
                while (kinds.Count < 2)
                {
                    byte[] body = NextDataBody(ns);
                    if (body.Length > 4 && body[3] == (byte)CntPacketType.Command
                        && body[4] >= (int)CntCmdType.MultiDigitalJoinQuery && body[4] <= (int)CntCmdType.MultiSerialJoinQuery)
                        kinds.Add(body[4]);
                }
                Assert.Equal(new List<int> { (int)CntCmdType.MultiAnalogJoinQuery, (int)CntCmdType.MultiSerialJoinQuery }, kinds);
            }
        }

        [Fact]
        public void ServerReleasesAHeldJoinWhoseRepeatsStop()
        {
            int port = Wait.FreePort();
            var toServer = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipServer server = new CnTcpCipServer())
            using (TcpClient device = new TcpClient())
            {
                NetworkStream ns = ConnectDevice(server, device, port, toServer);
                Wait.Take(toServer, e => e.CipEventType == TcpCipEventType.Connect);

                // one held press, then the device goes quiet without its release
                int len = 0;
                byte[] press = CnsPacker.PackDigital(0, 12, 1, null, ref len, CntPacketType.RepeatDigital);
                ns.Write(press, 0, len);
                Assert.Equal(1, Wait.Take(toServer, e => e.CnsMsg != null && e.CnsMsg.MsgId == 12).CnsMsg.IntValue);
                CnsMsg release = Wait.Take(toServer, e => e.CnsMsg != null && e.CnsMsg.MsgId == 12).CnsMsg;
                Assert.Equal(CnsMsgType.Digital, release.MsgType);
                Assert.Equal(0, release.IntValue);
            }
        }

        [Fact]
        public void PseudoClientHeartbeatsAreAnsweredUntilServerStops()
        {
            int port = Wait.FreePort();
            var missed = new BlockingCollection<HeartbeatEventArgs>();
            using (Firmware fw = new Firmware(port))
            using (CnTcpCipClientSocketPseudo client = new CnTcpCipClientSocketPseudo())
            {
                client.HeartbeatInterval = 100;
                client.HeartbeatEvent += (s, e) => missed.Add(e);
                client.Initialize("127.0.0.1", port);
                Assert.True(Wait.Until(() => fw.Client != null && client.Connected));

                System.Threading.Thread.Sleep(1000);
                Assert.Empty(missed);
                Assert.InRange(client.MissedHeartbeat, 0, 1);
                Assert.True(client.Connected);

                // the server goes quiet: the next heartbeat reports the missing answer
                fw.Client.HeartbeatRequestEvent += s => { };
                Assert.Equal(HeartbeatEventType.MissedResponse, Wait.Take(missed, e => true).Type);
            }
        }

        [Fact]
        public void PseudoClientStopsReportingAMissedHeartbeatOnceAnswered()
        {
            int port = Wait.FreePort();
            var missed = new BlockingCollection<HeartbeatEventArgs>();
            using (Firmware fw = new Firmware(port))
            using (CnTcpCipClientSocketPseudo client = new CnTcpCipClientSocketPseudo())
            {
                client.HeartbeatInterval = 100;
                client.HeartbeatEvent += (s, e) => missed.Add(e);
                client.Initialize("127.0.0.1", port);
                Assert.True(Wait.Until(() => fw.Client != null && client.Connected));

                // one heartbeat goes unanswered, the later ones are answered again
                int n = 0;
                fw.Client.HeartbeatRequestEvent += s => { if (n++ > 0) fw.Client.SendHeartbeatResponse(); };
                Wait.Take(missed, e => true);
                System.Threading.Thread.Sleep(1000);
                Assert.InRange(missed.Count, 0, 1);
            }
        }

        /// <summary>A device on the loopback connects to the server with IP id 0x33; the server's events go to toServer.</summary>
        static NetworkStream ConnectDevice(CnTcpCipServer server, TcpClient device, int port, BlockingCollection<TcpCipEventArgs> toServer)
        {
            server.CipEvent += (s, e) => toServer.Add(e);
            server.Initialize(port);
            device.Connect(IPAddress.Loopback, port);
            NetworkStream ns = device.GetStream();
            ns.ReadTimeout = 10000;
            int len = 0;
            byte[] req = CnsPacker.PackCipConnect(0x33, (byte)TcpCipPacketModeFlag.HbDrptRequest, ref len);
            ns.Write(req, 0, len);
            return ns;
        }

        /// <summary>The body of the next data packet the server sends; other packets are skipped.</summary>
        static byte[] NextDataBody(NetworkStream ns)
        {
            while (true)
            {
                byte[] head = ReadExactly(ns, 3);
                int i = 1;
                byte[] body = ReadExactly(ns, DH.ReadUInt16(head, ref i));
                if (head[0] == (byte)TcpCipPacketType.Data)
                    return body;
            }
        }

        static byte[] ReadExactly(NetworkStream ns, int n)
        {
            byte[] buf = new byte[n];
            for (int o = 0; o < n; )
            {
                int r = ns.Read(buf, o, n - o);
                if (r <= 0) throw new System.IO.EndOfStreamException();
                o += r;
            }
            return buf;
        }
    }
}
