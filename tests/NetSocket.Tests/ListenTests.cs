using System.Net;
using System.Net.Sockets;
using Crestron.Net.Socket;
using Xunit;

namespace NetSocket.Tests
{
    public class ListenTests
    {
        [Fact]
        public void UdpServerOnATakenPortTellsTheCaller()
        {
            using (Socket other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            using (CnUdpCipServer server = new CnUdpCipServer())
            {
                // Mono marks sockets reusable, which would let the server share the port
                other.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                other.Bind(new IPEndPoint(IPAddress.Any, 0));
                int port = ((IPEndPoint)other.LocalEndPoint).Port;
                Assert.Throws<SocketException>(() => server.Initialize(port));
            }
        }

        [Fact]
        public void TcpServerOnATakenPortTellsTheCaller()
        {
            TcpListener other = new TcpListener(IPAddress.Any, 0);
            other.Start();
            try
            {
                using (CnTcpConsoleServer server = new CnTcpConsoleServer())
                {
                    int port = ((IPEndPoint)other.LocalEndpoint).Port;
                    Assert.Throws<SocketException>(() => server.Initialize(port));
                }
            }
            finally
            {
                other.Stop();
            }
        }
    }
}
