using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Crestron.Net.Socket;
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
    }
}
