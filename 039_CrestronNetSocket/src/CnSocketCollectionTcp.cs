/*
 * Passes connect and disconnect notifications unchanged to RaiseSocketEvent, so a TCP collection
 * exposes both through one socket event; CnTcpServer updates its own list around these calls.
 */
using Crestron.Net.Socket;

namespace Crestron.Net.Socket
{
	public class CnSocketCollectionTcp<T> : CnSocketCollection<T>
    {
        //==================================================================================
        protected override void OnConnected(object sender, SocketEventArgs args)
        {
            RaiseSocketEvent(sender, args);
        }
        //==================================================================================
        protected override void OnDisconnected(object sender, SocketEventArgs args)
        {
            RaiseSocketEvent(sender, args);
        }
	}
}
