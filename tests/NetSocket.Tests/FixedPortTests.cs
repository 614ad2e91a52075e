using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Crestron.Net.Socket;
using Crestron.Net.Utils.SystemInput;
using UtsSlaveMgr.Tests;
using Xunit;

namespace NetSocket.Tests
{
    /// <summary>
    /// Servers that the library binds to fixed ports (UDP CIP 41794, console 41795, HID 42872,
    /// CIP client default 41794); kept in one class so they never run at the same time.
    /// </summary>
    public class FixedPortTests
    {
        [Fact]
        public void UdpServerAnswersDiscoveryQueryAndRaisesResponses()
        {
            var queries = new BlockingCollection<AutoDiscoveryQueryEventArgs>();
            var responses = new BlockingCollection<AutoDiscoveryQueryResponseEventArgs>();
            using (CnUdpCipServer server = new CnUdpCipServer())
            using (UdpClient panel = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                server.AutoDiscoveryQueryEvent += (s, e) =>
                {
                    queries.Add(e);
                    server.SendAutoDiscoveryQueryResponse(e.HostName, AutoDiscoveryQueryResponseFlag.FoundMatchedHostName, 7, "2.5.1");
                };
                server.AutoDiscoveryQueryResponseEvent += (s, e) => responses.Add(e);
                server.Initialize();

                // a panel's query: the library's own packet under another host name, since
                // queries naming this machine are dropped
                int len = 0;
                byte[] query = CnsPacker.PackAutoDiscoveryQuery(ref len);
                Array.Clear(query, 10, 256);
                Encoding.ASCII.GetBytes("TSW-PANEL").CopyTo(query, 10);
                IPEndPoint to = new IPEndPoint(IPAddress.Loopback, (int)UdpPort.Default);
                panel.Send(query, len, to);

                AutoDiscoveryQueryEventArgs q = Wait.Take(queries, e => true);
                Assert.Equal(UdpCipPacketType.AutoDiscoveryQuery, q.PacketType);
                Assert.Equal("TSW-PANEL", q.HostName);

                panel.Client.ReceiveTimeout = 10000;
                IPEndPoint from = null;
                byte[] reply = panel.Receive(ref from);
                Assert.Equal((byte)UdpCipPacketType.AutoDiscoveryQueryResponse, reply[0]);

                // the reply, sent back as a device's answer, comes out as a response event
                panel.Send(reply, reply.Length, to);
                AutoDiscoveryQueryResponseEventArgs r = Wait.Take(responses, e => true);
                Assert.Equal(Dns.GetHostName(), r.HostName);
                Assert.Equal("2.5.1", r.FirmwareName);
                Assert.Equal(7, r.IpId);
                Assert.Equal(AutoDiscoveryQueryResponseFlag.FoundMatchedHostName, (AutoDiscoveryQueryResponseFlag)(int)r.QueryFlag);
                Assert.Equal(IPAddress.Loopback, r.Address);
            }
        }

        [Fact]
        public void UdpClientMouseReachesUdpServer()
        {
            var mouse = new BlockingCollection<MouseEventArgs>();
            using (CnUdpCipServer server = new CnUdpCipServer())
            using (CnUdpCipClient client = new CnUdpCipClient())
            {
                server.MouseEvent += (s, e) => mouse.Add(e);
                server.Initialize();
                client.Initialize("127.0.0.1", (int)TcpPort.Cip);

                client.SendLBtnPress(3, 4, true);
                MouseEventArgs press = Wait.Take(mouse, e => true);
                Assert.Equal(MouseMsgType.LButton, press.MsgType);
                Assert.Equal(MouseBtnState.Pressed, press.ButtonState);
                Assert.Equal(4, press.Y);
            }
        }

        [Fact]
        public void HidClientSendsMouseAndKeysToServer()
        {
            var mouse = new BlockingCollection<MouseEventArgs>();
            var keys = new BlockingCollection<Tuple<ushort, ushort, bool>>();
            using (CnTcpHidServer server = new CnTcpHidServer())
            using (CnTcpClientHID client = new CnTcpClientHID())
            {
                server.MouseEvent += (s, e) => mouse.Add(e);
                server.KeyStateChanged += (k, m, p) => keys.Add(Tuple.Create(k, m, p));
                server.Initialize();
                client.Initialize("127.0.0.1", (int)TcpPort.MK);
                Assert.True(Wait.Until(() => server.Count == 1 && client[0].Connected));

                client.SendLBtnPress(10, 20, true);
                client.SendLBtnRelease(1, 2, true);
                client.SendMouseMove(-5, 3, false);
                client.SendKeyDown(0x04, 0x02);
                client.SendKeyUp(0x04, 0x02);

                MouseEventArgs press = Wait.Take(mouse, e => true);
                Assert.Equal(MouseMsgType.LButton, press.MsgType);
                Assert.Equal(MouseBtnState.Pressed, press.ButtonState);
                Assert.Equal(10, press.X);
                Assert.Equal(20, press.Y);
                MouseEventArgs release = Wait.Take(mouse, e => true);
                Assert.Equal(MouseMsgType.LButton, release.MsgType);
                Assert.Equal(MouseBtnState.Released, release.ButtonState);
                MouseEventArgs move = Wait.Take(mouse, e => true);
                Assert.Equal(MouseMsgType.MouseMove, move.MsgType);
                Assert.Equal(-5, move.X);
                Assert.Equal(3, move.Y);
                Assert.Equal(Tuple.Create((ushort)0x04, (ushort)0x02, true), Wait.Take(keys, k => true));
                Assert.False(Wait.Take(keys, k => true).Item3);
            }
        }

        [Fact]
        public void ConsoleServerReceivesRepliesAndDropsClient()
        {
            var received = new BlockingCollection<Tuple<CnTcpServerSocket, string>>();
            using (CnTcpConsoleServer server = new CnTcpConsoleServer())
            using (TcpClient console = new TcpClient())
            {
                server.SocketEvent += (s, e) =>
                {
                    if (e.SocketEventType == SocketEventType.Data)
                        received.Add(Tuple.Create((CnTcpServerSocket)e.CustParam, Encoding.ASCII.GetString(e.Data, 0, e.IntValue)));
                };
                server.Initialize();
                console.Connect(IPAddress.Loopback, (int)TcpPort.Console);
                NetworkStream ns = console.GetStream();
                ns.ReadTimeout = 10000;
                byte[] cmd = Encoding.ASCII.GetBytes("ver\r\n");
                ns.Write(cmd, 0, cmd.Length);

                var got = Wait.Take(received, e => true);
                Assert.Equal("ver\r\n", got.Item2);
                byte[] answer = Encoding.ASCII.GetBytes("1.0\r\n");
                server.Send(got.Item1, answer, answer.Length);
                byte[] buf = new byte[64];
                int n = ns.Read(buf, 0, buf.Length);
                Assert.Equal("1.0\r\n", Encoding.ASCII.GetString(buf, 0, n));

                server.Dispose(got.Item1);
                Assert.Equal(0, ns.Read(buf, 0, buf.Length));
                Assert.Empty(server);
            }
        }

        [Fact]
        public void ConsoleServerKeepsAPartLineForTheNextRead()
        {
            var lines = new BlockingCollection<string>();
            using (CnTcpConsoleServer server = new CnTcpConsoleServer())
            using (TcpClient console = new TcpClient())
            {
                server.SocketEvent += (s, e) =>
                {
                    if (e.SocketEventType != SocketEventType.Data)
                        return;
                    // whole lines are taken, the rest is left for later bytes
                    string text = Encoding.ASCII.GetString(e.Data, 0, e.IntValue);
                    int used = text.LastIndexOf('\n') + 1;
                    if (used > 0)
                        lines.Add(text.Substring(0, used));
                    e.IntValue = used;
                };
                server.Initialize();
                console.Connect(IPAddress.Loopback, (int)TcpPort.Console);
                NetworkStream ns = console.GetStream();
                byte[] first = Encoding.ASCII.GetBytes("ver\r\nsta");
                ns.Write(first, 0, first.Length);
                Assert.Equal("ver\r\n", Wait.Take(lines, l => true));

                byte[] rest = Encoding.ASCII.GetBytes("tus\r\n");
                ns.Write(rest, 0, rest.Length);
                Assert.Equal("status\r\n", Wait.Take(lines, l => true));
            }
        }

        [Fact]
        public void CipClientReconnectsAfterServerGoesAway()
        {
            var toClient = new BlockingCollection<TcpCipEventArgs>();
            using (CnTcpCipClient client = new CnTcpCipClient())
            {
                client.CipEvent += (s, e) => toClient.Add(e);
                CnTcpCipServer server = new CnTcpCipServer();
                server.Initialize((int)TcpPort.Cip);
                client.Initialize("127.0.0.1", 0x05, 2, Encoding.ASCII);
                Wait.Take(toClient, e => e.CipEventType == TcpCipEventType.Connect);

                server.Dispose();
                Wait.Take(toClient, e => e.CipEventType == TcpCipEventType.Disconnect);

                var toServer = new BlockingCollection<TcpCipEventArgs>();
                using (server = new CnTcpCipServer())
                {
                    server.CipEvent += (s, e) => toServer.Add(e);
                    server.Initialize((int)TcpPort.Cip);
                    Assert.Equal(0x05, Wait.Take(toServer, e => e.CipEventType == TcpCipEventType.Connect, 40000).DeviceId);
                    Wait.Take(toClient, e => e.CipEventType == TcpCipEventType.Connect, 10000);
                    client.SendDigital(2, 9, 1, null);
                    Assert.Equal(9, Wait.Take(toServer, e => e.CnsMsg != null && e.CnsMsg.MsgType == CnsMsgType.Digital).CnsMsg.MsgId);
                }
            }
        }
    }
}
